/*
 * Draws shape entries as icon tiles in the colours of the current Krypton global palette.
 * PaletteRenderBase holds the palette and a chain of inherit redirects that read from it. When the
 * global palette changes, it points that chain at the new palette. It raises RepaintRequested
 * whenever the palette paints or is swapped. ShapeIconRenderer uses that state to size a tile,
 * place its icon and caption, and fill a highlight for tracked or pressed items. It also
 * cross-fades an old and a new icon and adds focus and drop-down overlays. Dispose unhooks the
 * static GlobalPaletteChanged event.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using ComponentFactory.Krypton.Toolkit;

abstract class PaletteRenderBase : IRenderable, IDisposable
{
    /// <summary>
    /// Current global palette; it is null when Krypton has none, and then DrawShape draws nothing.
    /// </summary>
    protected IPalette Palette;
    /// <summary>
    /// Root of the redirect chain; the three inherit redirects below read through it, so
    /// retargeting only this one in OnGlobalPaletteChanged switches all of them.
    /// </summary>
    protected PaletteRedirect BaseRedirect;
    protected PaletteBackInheritRedirect BackRedirect;
    protected PaletteBorderInheritRedirect BorderRedirect;
    protected PaletteContentInheritRedirect ContentRedirect;
    /// <summary>
    /// Cache object returned by DrawBack and handed back on the next paint; released in Dispose.
    /// </summary>
    protected IDisposable backDrawCache;

    /// <summary>
    /// Multiplier for every pixel size in layout, e.g. 1.5 turns the 4 px padding into 6 px.
    /// </summary>
    protected float ScaleValue = 1.0f;

    public event EventHandler RepaintRequested;

    public PaletteRenderBase()
    {
        // Cache the global palette
        this.Palette = KryptonManager.CurrentGlobalPalette;
        if (Palette != null)
        {
            Palette.PalettePaint += OnPalettePaint;
        }
        // Subscribed even when no palette exists yet, so a palette set later is still picked up.
        KryptonManager.GlobalPaletteChanged += OnGlobalPaletteChanged;

        // Create the redirect that is used to pull values from the gallery, so we use the correct palette
        this.BaseRedirect = new PaletteRedirect(Palette);
        this.BackRedirect = new PaletteBackInheritRedirect(BaseRedirect);
        this.BorderRedirect = new PaletteBorderInheritRedirect(BaseRedirect);
        this.ContentRedirect = new PaletteContentInheritRedirect(BaseRedirect);

        // Lets subclasses set up palette-dependent state; being virtual, an override runs before
        // the derived constructor body.
        OnPaletteChanged();
    }

    public virtual float GetScaleFactor()
    {
        return ScaleValue;
    }

    public virtual void SetScaleFactor(float value)
    {
        ScaleValue = value;
    }

    /// <summary>
    /// Unhooks both events so the static global event stops referencing this instance, then
    /// releases the back-draw cache; the fields are nulled, so a second call finds nothing more to
    /// release.
    /// </summary>
    public virtual void Dispose()
    {
        // Unhook events
        KryptonManager.GlobalPaletteChanged -= OnGlobalPaletteChanged;
        if (Palette != null)
        {
            Palette.PalettePaint -= OnPalettePaint;
            Palette = null;
        }

        if (backDrawCache != null)
        {
            backDrawCache.Dispose();
            backDrawCache = null;
        }
    }

    /// <summary>
    /// Disabled wins over checked, and checked wins over tracking; e.g. enabled, checked and
    /// tracking gives Pressed.
    /// </summary>
    protected static PaletteState GetPaletteState(bool enabled, bool checked_, bool tracking)
    {
        if (!enabled) return PaletteState.Disabled;
        if (checked_) return PaletteState.Pressed;
        if (tracking) return PaletteState.Tracking;
        return PaletteState.Normal;
    }

    protected virtual void OnPaletteChanged()
    {
    }

    /// <summary>
    /// Raised both for palette paints and for global palette swaps.
    /// </summary>
    protected void OnRepaintRequested()
    {
        if (RepaintRequested != null)
        {
            RepaintRequested(this, EventArgs.Empty);
        }
    }

    protected void OnPalettePaint(object sender, PaletteLayoutEventArgs e)
    {
        OnRepaintRequested();
    }

    protected void OnGlobalPaletteChanged(object sender, EventArgs e)
    {
        // Unhook from old palette
        if (Palette != null)
        {
            Palette.PalettePaint -= OnPalettePaint;
        }

        // Hook into new palette
        Palette = KryptonManager.CurrentGlobalPalette;
        // Retargeting the shared base redirect makes every inherit redirect read from the new
        // palette.
        BaseRedirect.Target = Palette;

        if (Palette != null)
        {
            Palette.PalettePaint += OnPalettePaint;
        }

        // Subclass state is refreshed before the repaint request, so listeners repaint with the
        // new values.
        OnPaletteChanged();
        OnRepaintRequested();
    }
}

/// <summary>
/// Layout methods share GetPaddingSize and ScaleValue, which keeps GetLayoutSize,
/// CalculateIconBounds and GetTextBounds consistent with one another.
/// </summary>
sealed class ShapeIconRenderer : PaletteRenderBase, IRenderable, IFormatter, IDisposable
{
    /// <summary>
    /// Session object used only to paint the drop-down arrow, so the constructor rejects null.
    /// </summary>
    protected SessionBase OverlayPainter;

    public ShapeIconRenderer(SessionBase downloadGallery)
    {
        if (downloadGallery == null)
        {
            throw new ArgumentNullException("downloadGallery");
        }

        this.OverlayPainter = downloadGallery;
    }

    /// <summary>
    /// Suppose an icon size whose value is 32 and a scale of 1. Unnamed, the tile is 40 by 40. With
    /// a name and a large icon, 36 px are added below for the caption. With a name and any other
    /// size, the tile is 8+32+5+100 = 145 wide and 8+32+2 = 42 high.
    /// </summary>
    public Size GetLayoutSize(bool showName, ShapeIconSize iconSize)
    {
        Size borderSize = GetPaddingSize(ScaleValue);
        // The enum's numeric value is used as the icon edge in pixels before scaling.
        int iconWidth = Convert.ToInt32((int)iconSize * ScaleValue);
        int width;
        int height;
        if (!showName)
        {
            width = 2 * borderSize.Width + iconWidth;
            height = 2 * borderSize.Height + iconWidth;
        }
        else if (iconSize == ShapeIconSize.LargeSize)
        {
            width = 2 * borderSize.Width + iconWidth;
            height = 2 * borderSize.Height + iconWidth + Convert.ToInt32(36.0f * ScaleValue);
        }
        else
        {
            width = 2 * borderSize.Width + iconWidth + 5 + Convert.ToInt32(100.0f * ScaleValue);
            height = 2 * borderSize.Height + iconWidth + 2;
        }

        return new Size(width, height);
    }

    /// <summary>
    /// Uniform 4 px padding, scaled and rounded: scale 1.25 gives 5 by 5, while 1.125 (4.5) gives
    /// 4, since Convert.ToInt32 rounds half to even.
    /// </summary>
    public Size GetPaddingSize(float scale)
    {
        return new Size(Convert.ToInt32(4.0 * scale), Convert.ToInt32(4.0 * scale));
    }

    /// <summary>
    /// With a large icon, the caption goes 3 px (scaled) below the icon, across the padded width,
    /// down to 1 px above the bottom padding. With other sizes it sits 5 px (scaled) right of the
    /// icon, across the padded height.
    /// </summary>
    public RectangleF GetTextBounds(Rectangle clientRect, IShape shape)
    {
        RectangleF bounds = CalculateIconBounds(clientRect, shape);
        Size border = GetPaddingSize(ScaleValue);
        RectangleF textBounds;
        if (shape.IconSize == ShapeIconSize.LargeSize)
        {
            textBounds = new RectangleF(clientRect.Left + border.Width, bounds.Bottom + Convert.ToInt32(3.0f * ScaleValue), clientRect.Width - 2 * border.Width, clientRect.Bottom - border.Height - bounds.Bottom - 1);
        }
        else
        {
            textBounds = new RectangleF(bounds.Right + Convert.ToInt32(5.0f * ScaleValue), clientRect.Top + border.Height, clientRect.Right - border.Width - bounds.Right - Convert.ToInt32(5.0f * ScaleValue), clientRect.Height - 2 * border.Height);
        }
        return textBounds;
    }

    /// <summary>
    /// Paints in layers so later ones sit on top: highlight back and border, caption, icons, focus
    /// rectangle, drop-down arrow. iconAlphaPercentage runs from 0 to 1 and fades previousIcon into
    /// shape.Icon.
    /// </summary>
    public void DrawShape(Control control, Rectangle clientRect, PaintEventArgs e, IShape shape, Image previousIcon, float iconAlphaPercentage, bool itemIsEnabled, bool itemIsSelected, bool itemHasMouse, bool itemHasFocus, bool showDropDown)
    {
        // Without a palette there is no renderer or colour source, so nothing is drawn.
        if (Palette == null)
        {
            return;
        }

        // Decide on which state to show it in
        PaletteState state = GetPaletteState(itemIsEnabled, itemIsSelected, itemHasMouse);

        // Placed within a container to draw the background color using the provided states
        IRenderer renderer = Palette.GetRenderer();
        // Only tracked or pressed items get a back and border; normal and disabled items keep the
        // control's own background.
        if (state != PaletteState.Normal && state != PaletteState.Disabled)
        {
            using (var context = new RenderContext(control, e.Graphics, e.ClipRectangle, renderer))
            {
                // Set color definitions
                BackRedirect.Style = Palette is DarkPalette ? PaletteBackStyle.GridHeaderColumnSheet : PaletteBackStyle.GridHeaderColumnList;
                // Border and content always use the list header style; only the back style
                // switches for DarkPalette.
                BorderRedirect.Style = PaletteBorderStyle.GridHeaderColumnList;
                ContentRedirect.Style = PaletteContentStyle.GridHeaderColumnList;

                // Ask for a back drawing graphics path
                if (BackRedirect.GetBackDraw(state) == InheritBool.True)
                {
                    // The back is filled inside the border's own path, so the fill follows the
                    // border's shape.
                    using (GraphicsPath path = renderer.RenderStandardBorder.GetBackPath(context, clientRect, BorderRedirect, VisualOrientation.Top, state))
                    {
                        // The renderer's returned cache replaces the stored one and is passed in
                        // again on the next paint.
                        backDrawCache = renderer.RenderStandardBack.DrawBack(context, clientRect, path, BackRedirect, VisualOrientation.Top, state, backDrawCache);
                    }
                }

                // Draw the border
                if (BorderRedirect.GetBorderDraw(state) == InheritBool.True)
                {
                    renderer.RenderStandardBorder.DrawBorder(context, clientRect, BorderRedirect, VisualOrientation.Top, state);
                }
            }
        }

        // Text colour follows the sheet style on a dark palette, while font and hint always come
        // from the list style.
        Color textColor = Palette.GetContentShortTextColor1(Palette is DarkPalette ? PaletteContentStyle.GridHeaderColumnSheet : PaletteContentStyle.GridHeaderColumnList, state);
        Font textFont = Palette.GetContentShortTextFont(PaletteContentStyle.GridHeaderColumnList, state);
        TextRenderingHint textHint = CommonHelper.PaletteTextHintToRenderingHint(Palette.GetContentShortTextHint(PaletteContentStyle.GridHeaderColumnList, state));

        // Draw the shape text
        if (shape.ShowName)
        {
            using (SolidBrush textBrush = new SolidBrush(textColor))
            {
                // The caption trims with an ellipsis, shows only whole lines and is vertically
                // centred; large icons also centre it horizontally under the icon.
                StringFormat format = new StringFormat();
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.LineAlignment = StringAlignment.Center;
                format.FormatFlags = StringFormatFlags.LineLimit;
                if (shape.IconSize == ShapeIconSize.LargeSize)
                {
                    format.Alignment = StringAlignment.Center;
                }
                using (GraphicsTextHint hint = new GraphicsTextHint(e.Graphics, textHint))
                {
                    try
                    {
                        // The caption comes from INamed.Name and goes in the GetTextBounds area,
                        // which keeps it clear of the icon.
                        e.Graphics.DrawString(((INamed)shape).Name, textFont, textBrush, GetTextBounds(clientRect, shape), format);
                    }
                    catch
                    {
                        // Text rendering failures are ignored
                    }
                }
            }
        }

        Image shapeIcon = shape.Icon;
        if (shapeIcon != null)
        {
            RectangleF iconBounds = CalculateIconBounds(clientRect, shape);
            // While alpha is below 1, the old icon is drawn first with the remaining opacity, e.g.
            // alpha 0.3 draws it at 0.7 with the new icon at 0.3 on top. Disabled items skip the
            // old icon.
            if (itemIsEnabled && previousIcon != null && iconAlphaPercentage < 1)
            {
                DrawEnabledImage(e.Graphics, previousIcon, iconBounds, (1 - iconAlphaPercentage), itemIsEnabled);
            }

            DrawEnabledImage(e.Graphics, shapeIcon, iconBounds, iconAlphaPercentage, itemIsEnabled);
        }

        // Do we need a focus rectangle?
        if (itemHasFocus)
        {
            // Inset 2 px on each side so the dotted rectangle sits inside the tile edge.
            Rectangle focusRect = new Rectangle(clientRect.Left + 2, clientRect.Top + 2, clientRect.Width - 4, clientRect.Height - 4);
            ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
        }

        if (showDropDown)
        {
            // Arrow drawing is handed to the session object passed to the constructor.
            OverlayPainter.DrawDownArrow(clientRect, e);
        }
    }

    /// <summary>
    /// Centres the image in bounds, shrinking it to fit but never enlarging it. Enabled images get
    /// the given alpha; disabled ones get the shared disabled matrix, and alpha is then ignored.
    /// </summary>
    private static void DrawEnabledImage(Graphics g, Image image, RectangleF bounds, float alpha, bool enabled)
    {
        // Create destination rectangle, with size adjusted for window size and actual images size
        Rectangle source = new Rectangle(Point.Empty, image.Size);

        // Make the destination rectangle no larger than the actual image size
        Size destinationSize = image.Size;

        // Image is larger and must be shrunk while keeping aspect ratio
        if ((image.Width > bounds.Width) || (image.Height > bounds.Height))
        {
            // Work out resize ratio, to ensure the entire image fits within the bounds
            float resizeRatio = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);

            // Create new size from calculated ratio and set it, we also ensure that it does
            // not exceed the actual bounds given. This is required to negate 'rounding up'
            // on float based calculations above.
            destinationSize.Width = (int)Math.Min(Math.Round(destinationSize.Width * resizeRatio), Math.Floor(bounds.Width));
            // E.g. a 64x32 image in 32x32 bounds gives ratio min(0.5, 1) = 0.5, so it is drawn at
            // 32x16.
            destinationSize.Height = (int)Math.Min(Math.Round(destinationSize.Height * resizeRatio), Math.Floor(bounds.Height));
        }

        // Calculate top left position, width and height ensuring icons widths are rounded (as DrawImage
        // method calculates pixel edges differently to Graphics.DrawRectangle. Which results in 
        // non-rounded widths.
        Point topLeft = new Point((int)Math.Max(bounds.Left, Math.Floor(bounds.Left + ((bounds.Width - destinationSize.Width) / 2f))),
                                  (int)Math.Max(bounds.Top, Math.Floor(bounds.Top + ((bounds.Height - destinationSize.Height) / 2f))));

        // Construct destination points for the draw method
        Point targetTopLeft = new Point(topLeft.X, topLeft.Y);
        // DrawImage maps these three points to the top-left, top-right and bottom-left corners,
        // and the fourth corner is implied. With bounds at x=10, width 32 and a 16 px image, the
        // left edge is floor(10 + 8) = 18, and Math.Max keeps it from starting before the bounds.
        Point targetTopRight = new Point(topLeft.X + destinationSize.Width, topLeft.Y);
        Point targetBottomLeft = new Point(topLeft.X, topLeft.Y + destinationSize.Height);
        Point[] points = new Point[] { targetTopLeft, targetTopRight, targetBottomLeft };

        ColorMatrix matrix;
        if (enabled)
        {
            // Identity matrix except Matrix33, which scales each pixel's alpha, so alpha 1 leaves
            // the image unchanged.
            matrix = new ColorMatrix();
            matrix.Matrix33 = alpha; // Source alpha
        }
        else
        {
            matrix = CommonHelper.MatrixDisabled;
        }

        PixelOffsetMode oldPixelOffset = g.PixelOffsetMode;
        // High-quality pixel offset applies to this draw only; the finally block restores the
        // caller's mode even if drawing throws.
        g.PixelOffsetMode = PixelOffsetMode.HighQuality;

        try
        {
            // This attribute stores the remap color matrix.
            using (ImageAttributes attrib = new ImageAttributes())
            {
                attrib.SetColorMatrix(matrix);
                // TileFlipXY stops edge pixels from blending with transparent surroundings when
                // the image is scaled.
                attrib.SetWrapMode(WrapMode.TileFlipXY);

                try
                {
                    g.DrawImage(image, points, source, GraphicsUnit.Pixel, attrib);
                }
                catch (ArgumentException)
                {
                    // Images that cannot be drawn are skipped
                }
            }
        }
        finally
        {
            // Restore old mode
            g.PixelOffsetMode = oldPixelOffset;
        }
    }

    /// <summary>
    /// Large named icons are centred horizontally at the top, other named icons centred vertically
    /// at the left, and unnamed icons centred both ways. E.g. in a 100x60 client at scale 1 with
    /// icon value 32, unnamed: x = left + 4 + (92-32)/2 = left + 34 and y = top + 4 + (52-32)/2 =
    /// top + 14.
    /// </summary>
    private RectangleF CalculateIconBounds(Rectangle clientRect, IShape shape)
    {
        Size border = GetPaddingSize(ScaleValue);
        int iconWidth = Convert.ToInt32((int)shape.IconSize * ScaleValue);
        // Clamping to the padded client area lets a tile smaller than the layout size still hold
        // the icon inside its padding.
        Size iconSize = new Size(Math.Min(iconWidth, clientRect.Width - 2 * border.Width), Math.Min(iconWidth, clientRect.Height - 2 * border.Height));
        RectangleF bounds;
        if (shape.ShowName)
        {
            if (shape.IconSize == ShapeIconSize.LargeSize)
            {
                bounds = new RectangleF(clientRect.Left + border.Width + (clientRect.Width - (2 * border.Width) - iconSize.Width) / 2.0f, clientRect.Top + border.Height, iconSize.Width, iconSize.Height);
            }
            else
            {
                bounds = new RectangleF(clientRect.Left + border.Width, clientRect.Top + border.Height + (clientRect.Height - (2 * border.Height) - iconSize.Height) / 2.0f, iconSize.Width, iconSize.Height);
            }
        }
        else
        {
            bounds = new RectangleF(clientRect.Left + border.Width + (clientRect.Width - (2 * border.Width) - iconSize.Width) / 2.0f, clientRect.Top + border.Height + (clientRect.Height - (2 * border.Height) - iconSize.Height) / 2.0f, iconSize.Width, iconSize.Height);
        }
        return bounds;
    }
}
