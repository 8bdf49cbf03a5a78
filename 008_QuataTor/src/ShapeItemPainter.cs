/*
 * Paints one shape-library entry inside a list control. It draws a palette background and border
 * for hot or selected items, a right-aligned price for paid items, the name, the description below
 * it, the icon on the left and a focus rectangle. GetPreferredSize works out a DPI-scaled item
 * size once and caches it. GetIconRectangle and GetTextRectangle split the item bounds into the
 * icon area and the text area, and the price width then narrows the title. DrawItem returns early
 * when there is no palette, and errors from the text and image drawing calls are swallowed,
 * leaving that part blank.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;

internal sealed class ShapeItemPainter : PaletteRenderBase, ClockSource, IRenderable, IDisposable
{
    #region Constructors

    public ShapeItemPainter()
    {
    }

    #endregion //Constructors

    #region Measuring

    /// <summary>
    /// Size.Empty marks the cached size as not yet measured. The DPI is taken from the first owner
    /// only, and later calls return the same size.
    /// </summary>
    private Size _itemSize = Size.Empty;

    public Size GetPreferredSize(Control owner)
    {
        if (_itemSize == Size.Empty)
        {
            using (Graphics g = owner.CreateGraphics())
            {
                // At 96 DPI the width is two item margins plus the 32-pixel icon, the 4-pixel
                // margin and 40 more pixels. For example, a 4x4 item margin gives 84x42.
                _itemSize = new Size(2 * CategoryPanel.ItemMargin.Width
                    + IconSize.Width + IconMargin
                    + 40, 2 * CategoryPanel.ItemMargin.Height + 34);

                // The size is scaled by DPI/96 and cut off to whole pixels, so 84x42 becomes
                // 126x63 at 144 DPI.
                _itemSize.Width = (int)(g.DpiX / 96.0f * _itemSize.Width);
                _itemSize.Height = (int)(g.DpiY / 96.0f * _itemSize.Height);
            }
        }

        return _itemSize;
    }

    #endregion //Measuring

    #region Rendering

    public void DrawItem(
        Control owner, // The instance of the control rendering the list
        Rectangle itemBounds, // The bounds of the item being rendered
        PaintEventArgs e, // PaintEventArgs being raised in OnCellDraw
        ICategory shape,
        Image hotImage,
        float iconOpacity,
        bool isHotItem, // Is the item the 'hot' item, determined by the mouse hovering over it
        bool isSelected, // Is the item the 'selected' item, determined by having been clicked
        bool isKey, // Is the item the 'Key' item, determined by having been targeted via the keyboard
        bool isFocused) // Does the ListBox have KeyboardFocus, determined by GotFocus/LostFocus events
    {
        if (this.Palette == null)
            return;

        // Hover and keyboard targeting both count as the hot state.
        PaletteState state = GetPaletteState(true, isSelected, isHotItem || isKey);
        IRenderer renderer = this.Palette.GetRenderer();

        // Background and border are drawn only for hot or selected states. Normal and disabled
        // items keep the list's own background.
        if (state != PaletteState.Normal && state != PaletteState.Disabled)
        {
            // Draw Back and border
            using (RenderContext context = new RenderContext(owner, e.Graphics, e.ClipRectangle, renderer))
            {

                // Dark palettes use the alternate button style for the background so it contrasts
                // with the list.
                BackRedirect.Style = (this.Palette is DarkPalette)
                    ? PaletteBackStyle.ButtonAlternate
                    : PaletteBackStyle.ButtonStandalone;

                BorderRedirect.Style = PaletteBorderStyle.ButtonStandalone;
                ContentRedirect.Style = PaletteContentStyle.ButtonStandalone;

                // Ask for the background path and draw the background
                if (BackRedirect.GetBackDraw(state) == InheritBool.True)
                {
                    // The background is filled inside the border's path. The cache returned by
                    // DrawBack is stored and passed back on the next paint.
                    using (GraphicsPath bgPath = renderer.RenderStandardBorder.GetBackPath(
                                                            context, itemBounds, BorderRedirect, VisualOrientation.Top, state))
                        backDrawCache = renderer.RenderStandardBack.DrawBack(context, itemBounds, bgPath,
                                                                          BackRedirect, VisualOrientation.Top, state, backDrawCache);
                }

                // Ask for the border path and draw the border
                if (BorderRedirect.GetBorderDraw(state) == InheritBool.True)
                {
                    renderer.RenderStandardBorder.DrawBorder(
                        context, itemBounds, BorderRedirect, VisualOrientation.Top, state);
                }
            }
        }

        Color colorText = this.Palette.GetContentShortTextColor1((this.Palette is DarkPalette)
                                                       ? PaletteContentStyle.ButtonAlternate
                                                       : PaletteContentStyle.ButtonStandalone,
                                                   state);

        Font categoryFont = this.Palette.GetContentShortTextFont(PaletteContentStyle.ButtonStandalone, state);
        TextRenderingHint textHint = CommonHelper.PaletteTextHintToRenderingHint(this.Palette.GetContentShortTextHint(
            PaletteContentStyle.ButtonStandalone, state));

        Rectangle descRect = GetTextRectangle(itemBounds);

        Rectangle costRect;
        // The price is drawn only for paid items, as dollars with two decimals, so a cost of 4.5
        // shows as "$4.50".
        if (shape.IsPaid)
        {
            string cost = shape.IsPaid
                              ? string.Format("${0:0.00}", shape.Cost)
                              : Strings.DownloadFree.ToUpperInvariant();

            var costFormat = new StringFormat
                                 {
                                     Trimming = StringTrimming.EllipsisCharacter,
                                     Alignment = StringAlignment.Center,
                                     LineAlignment = StringAlignment.Center,
                                     FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit
                                 };

            SizeF stringSIze = e.Graphics.MeasureString(cost, categoryFont, descRect.Size, costFormat);

            // The price box is measured inside the text area and placed flush with its right edge
            // at the top. Floor and ceiling make sure it covers the whole measured text.
            costRect = new Rectangle(
                (int)Math.Floor(descRect.Right - stringSIze.Width), descRect.Top, 
                (int)Math.Ceiling(stringSIze.Width), (int)Math.Ceiling(stringSIze.Height));

            using (var textBrush = new SolidBrush(colorText))
            using (var textHintOverride = new GraphicsTextHint(e.Graphics, textHint))
            {
                try
                {
                    e.Graphics.DrawString(cost, categoryFont, textBrush, costRect, costFormat);
                }
                catch
                {
                }
            }
        }
        else
        {
            // An empty rectangle has zero width, so an item without a price gives the title the
            // full text width.
            costRect = Rectangle.Empty;
        }

        var format = new StringFormat();
        format.Trimming = StringTrimming.EllipsisCharacter;
        format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
        var titleFont = this.Palette.GetContentShortTextFont(PaletteContentStyle.LabelTitleControl, state);
        // The title is narrowed by the price width. For example, a 200-pixel text area with a
        // 40-pixel price leaves 160 pixels for the name, trimmed with an ellipsis.
        var titleRectangle = new Rectangle(descRect.X, descRect.Y, descRect.Width - costRect.Width, 
            descRect.Height);

        // The title's measured height is used below to start the description just under it.
        SizeF titleSize = e.Graphics.MeasureString(shape.Name, titleFont, titleRectangle.Size, format);

        using (var textBrush = new SolidBrush(colorText))
        using (var textHintOverride = new GraphicsTextHint(e.Graphics, textHint))
        {
            try
            {
                e.Graphics.DrawString(shape.Name, titleFont, textBrush, titleRectangle, format);
            }
            catch
            {
            }
        }

        // The description format omits NoWrap, so it wraps over several lines. LineLimit shows
        // only lines that fit whole.
        var descFormat = new StringFormat
                             {
                                 Trimming = StringTrimming.EllipsisCharacter,
                                 FormatFlags = StringFormatFlags.LineLimit
                             };

        var descRectangle = new Rectangle(descRect.X, titleRectangle.Top + (int)Math.Ceiling(titleSize.Height),
             descRect.Width, descRect.Height - (int)Math.Ceiling(titleSize.Height));

        // In non-dark palettes the description takes the normal label colour, which differs from
        // the title's button colour.
        colorText = this.Palette.GetContentShortTextColor1((this.Palette is DarkPalette)
                                                       ? PaletteContentStyle.ButtonAlternate
                                                       : PaletteContentStyle.LabelNormalPanel,
                                                   state);
        string descText = !string.IsNullOrEmpty(shape.Description) ? shape.Description :
            string.Format("{0:Missing Download Description}", Strings.MissingDownloadDescription);

        using (var textBrush = new SolidBrush(colorText))
        using (var gr = new GraphicsTextHint(e.Graphics, textHint))
        {
            try
            {
                e.Graphics.DrawString(descText, categoryFont, textBrush, descRectangle, descFormat);
            }
            catch
            {
            }
        }

        if (shape.Icon != null)
        {
            Rectangle iconRect = GetIconRectangle(itemBounds);

            // While the item is hovered and fading, the hover image is drawn first at the opposite
            // opacity. At an icon opacity of 0.25 it is drawn at 0.75 and the icon goes on top at
            // 0.25.
            if (isHotItem && hotImage != null && iconOpacity < 1.0f)
            {
                RenderImage(e.Graphics, hotImage, iconRect, 1.0f - iconOpacity, isHotItem);
            }

            RenderImage(e.Graphics, shape.Icon, iconRect, iconOpacity, isHotItem);
        }

        if (isFocused)
        {
            // Draw focus rectangle
            Rectangle focusRect = new Rectangle(itemBounds.Left + 2,
                                                itemBounds.Top + 2,
                                                itemBounds.Width - 4,
                                                itemBounds.Height - 4);

            ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
        }
    }

    private static Rectangle GetTextRectangle(Rectangle rect)
    {
        // The text area starts one item margin to the right of the icon. Its width takes away the
        // icon width, IconMargin and two item margins, so a 300-pixel item with a 4-pixel margin
        // gives 300-32-4-8=256.
        Rectangle iconRect = GetIconRectangle(rect);

        return new Rectangle(iconRect.Right + CategoryPanel.ItemMargin.Width, rect.Top + CategoryPanel.ItemMargin.Height, 
            rect.Width - iconRect.Width - IconMargin - 2 * CategoryPanel.ItemMargin.Width,
            rect.Height - 2 * CategoryPanel.ItemMargin.Height);
    }

    private static Rectangle GetIconRectangle(Rectangle rect)
    {
        // The icon is at most 32x32 but shrinks to fit inside the margins, and it is centred
        // vertically. In a 60-pixel item with a 4-pixel margin its top is 4+(52-32)/2=14.
        Size iconArea = new Size(
            Math.Min(IconSize.Width, rect.Width - 2 * CategoryPanel.ItemMargin.Width),
            Math.Min(IconSize.Height, rect.Height - 2 * CategoryPanel.ItemMargin.Height));

        return new Rectangle(rect.Left + CategoryPanel.ItemMargin.Width,
                             (int)(rect.Top + CategoryPanel.ItemMargin.Height + ((rect.Height - 2 * CategoryPanel.ItemMargin.Height - iconArea.Height) / 2.0f)),
                             iconArea.Width, iconArea.Height);
    }

    private static void RenderImage(Graphics g, Image image, RectangleF bounds, float opacity, bool enabled)
    { 
        // Work out largest size we can draw the image within
        RectangleF r = new RectangleF(new PointF(0f,0f), image.Size);
        SizeF size = (SizeF)image.Size;

        // Images are only ever scaled down, keeping their aspect ratio. A 64x48 image in a 32x32
        // area uses a ratio of min(0.5, 0.667), giving 32x24, which is centred 4 pixels down.
        if ((image.Width > bounds.Width) || (image.Height > bounds.Height))
        {
            float useRatio = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
            size.Width *= useRatio;
            size.Height *= useRatio;
        }

        // Create destination array for where to draw the image
        PointF[] destPoint = { new PointF(bounds.Left + ((bounds.Width - size.Width) / 2.0f),
                                          bounds.Top + ((bounds.Height - size.Height) / 2.0f)) };

        // DrawImage reads these three points as the upper-left, upper-right and lower-left corners
        // of the target.
        PointF[] destPoints = new PointF[3] {
                                                destPoint[0],
                                                new PointF(destPoint[0].X + size.Width, destPoint[0].Y),
                                                new PointF(destPoint[0].X, destPoint[0].Y + size.Height)
                                            };
        // Create color matrix based on request opacity
        var colorMatrix = enabled ? new ColorMatrix { Matrix33 = opacity } 
            : CommonHelper.MatrixDisabled;

        using (ImageAttributes attributes = new ImageAttributes())
        {
            attributes.SetColorMatrix(colorMatrix);
            // TileFlipXY keeps the edges of a scaled image from blending with empty pixels outside
            // it.
            attributes.SetWrapMode(WrapMode.TileFlipXY);
            try
            {
                // An ArgumentException from drawing skips the image, and the rest of the item
                // stays painted.
                g.DrawImage(image, destPoints, r, GraphicsUnit.Pixel, attributes);
            }
            catch (ArgumentException)
            {
            }
        }
    }

    #endregion //Rendering

    #region Static Fields

    /// <summary>
    /// The size is in logical pixels and is used both in measuring and to cap the icon rectangle.
    /// </summary>
    private static readonly Size IconSize = new Size(32, 32);

    private static readonly int IconMargin = 4;

    #endregion
}
