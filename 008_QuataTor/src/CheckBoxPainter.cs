/*
 * Paints one checkbox-style row for a Krypton palette. It draws a state-dependent background, then
 * a one-pixel bottom line, then the text, then a checked or unchecked bullet image, an optional
 * focus rectangle and an optional rounded edge drawn by the owning session. The background and
 * line styles are picked by palette family: Office 2007, Office 2010, or anything else. The four
 * bullet images are loaded lazily and cached in fields. GetCheckSize gives callers the scaled row
 * height for the same families.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.UI.Resources;

[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
internal sealed class CheckBoxPainter : PaletteRenderBase, IRenderContext, IRenderable, IDisposable
{
    private readonly SessionBase owner;
    private Image bulletEnabledDark;
    private Image bulletDisabledDark;
    private Image bulletEnabledLight;
    private Image bulletDisabledLight;
    public CheckBoxPainter(SessionBase owner)
    {
        if (owner == null)
            throw new System.ArgumentNullException("owner");

        this.owner = owner;
    }

    /// <summary>
    /// Returns 20 units for Office 2007/2010 palettes and 24 for others, multiplied by ScaleValue
    /// and rounded. At ScaleValue 1.5 that is 30 or 36.
    /// </summary>
    public int GetCheckSize()
    {
        if (Palette is PaletteOffice2007Base || Palette is PaletteOffice2010Base)
            return System.Convert.ToInt32(20 * ScaleValue);

        return System.Convert.ToInt32(24 * ScaleValue);
    }

    /// <summary>
    /// Each bullet property reads its resource on first use and then returns the cached image. The
    /// fields stay null until then.
    /// </summary>
    private Image BulletEnable
    {
        get
        {
            if (bulletEnabledDark == null)
            {
                bulletEnabledDark = Resources.Bullet_Enabled_Dark;
            }
            return bulletEnabledDark;
        }
    }

    private Image BulletDisable
    {
        get
        {
            if (bulletDisabledDark == null)
            {
                bulletDisabledDark = Resources.Bullet_Disabled_Dark;
            }
            return bulletDisabledDark;
        }
    }

    private Image BulletLightEnable
    {
        get
        {
            if (bulletEnabledLight == null)
            {
                bulletEnabledLight = Resources.Bullet_Enabled_Light;
            }
            return bulletEnabledLight;
        }
    }

    private Image BulletLightDisable
    {
        get
        {
            if (bulletDisabledLight == null)
            {
                bulletDisabledLight = Resources.Bullet_Disabled_Light;
            }
            return bulletDisabledLight;
        }
    }

    public void PaintCheckBox(Control control, Rectangle bounds, PaintEventArgs e, string text, bool menuStrip, bool isTracking, bool isChecked, bool hasFocus, bool showCheck, bool roundedEdge, int columnWidth)
    {
        // Do nothing if no palette is defined
        if (Palette == null)
            return;

        bool expandColumn = false;
        // Change appearance depending on tracking state
        PaletteState state = showCheck ? GetPaletteState(true, isTracking, isChecked) : PaletteState.Normal;

        IRenderer renderer = Palette.GetRenderer();
        using (RenderContext context = new RenderContext(control, e.Graphics, e.ClipRectangle, renderer))
        {
            if (Palette is PaletteOffice2007Base)
            {
                // Office 2007 has only two looks: a pressed style, and one header style for every
                // other state.
                BackRedirect.Style = (state == PaletteState.Pressed) ? PaletteBackStyle.GridBackgroundList : PaletteBackStyle.GridHeaderColumnSheet;
            }
            else if (Palette is PaletteOffice2010Base)
            {
                if (state == PaletteState.Pressed)
                    BackRedirect.Style = PaletteBackStyle.GridBackgroundList;
                else if (state == PaletteState.Tracking)
                    BackRedirect.Style = PaletteBackStyle.GridHeaderColumnSheet;
                else
                    BackRedirect.Style = PaletteBackStyle.ButtonStandalone;
            }
            else
            {
                // For other palettes, expandColumn later switches the bottom line to
                // ControlCustom1 and the menu-strip column segment to back Color1.
                BackRedirect.Style = (state == PaletteState.Normal) ? PaletteBackStyle.GridDataCellCustom1 : PaletteBackStyle.ButtonNavigatorMini;
                expandColumn = true;
            }

            // This border style only shapes the background path here. The border itself is not
            // drawn from it.
            BorderRedirect.Style = (state == PaletteState.Normal) ? PaletteBorderStyle.ContextMenuItemImageColumn : PaletteBorderStyle.ButtonNavigatorMini;

            // Can we render a background for the margin column?
            if (BackRedirect.GetBackDraw(state) == InheritBool.True)
            {
                // The height is one pixel shorter so the bottom row stays free for the separator
                // line. Max keeps a zero-height bounds from producing a negative height.
                Rectangle marginRect = new Rectangle(bounds.Left, bounds.Top, bounds.Width, System.Math.Max(bounds.Height - 1, 0));
                using (GraphicsPath borderPath = renderer.RenderStandardBorder.GetBackPath(context, marginRect, BorderRedirect, VisualOrientation.Top, state))
                {
                    // Ask the renderer to draw the background using the border path
                    backDrawCache = renderer.RenderStandardBack.DrawBack(context, marginRect, borderPath, BackRedirect, VisualOrientation.Top, state, backDrawCache);
                }
            }


            BorderRedirect.Style = (expandColumn) ? PaletteBorderStyle.ControlCustom1 : PaletteBorderStyle.ContextMenuItemImageColumn;

            if (BorderRedirect.GetBorderDraw(PaletteState.Normal) == InheritBool.True)
            {
                using (Pen p = new Pen(BorderRedirect.GetBorderColor1(PaletteState.Normal)))
                {
                    // In a menu strip the line starts after the column, because that column's
                    // segment is drawn separately below. With Left 0 and columnWidth 24, this line
                    // runs from x=24 and the column segment from 0 to 23.
                    e.Graphics.DrawLine(p, bounds.Left + ((menuStrip) ? columnWidth : 0), bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
                }
            }
            if (menuStrip)
            {
                if (Palette is PaletteOffice2007Base)
                {
                    BackRedirect.Style = PaletteBackStyle.GridHeaderColumnSheet;
                }
                else if (Palette is PaletteOffice2010Base)
                {
                    BackRedirect.Style = PaletteBackStyle.ButtonStandalone;
                }
                else
                {
                    BackRedirect.Style = PaletteBackStyle.GridDataCellCustom1;
                }
                // The column segment takes the background colour of the style chosen just above
                // rather than a border colour, so it blends with the column.
                using (Pen p = new Pen((expandColumn) ? BackRedirect.GetBackColor1(PaletteState.Normal) : BackRedirect.GetBackColor2(PaletteState.Normal)))
                {
                    e.Graphics.DrawLine(p, bounds.Left, bounds.Bottom - 1, bounds.Left + columnWidth - 1, bounds.Bottom - 1);
                }
            }
        }
        // Draw the actual text string
        Color tc = Palette.GetContentShortTextColor1(PaletteContentStyle.ButtonStandalone, PaletteState.Normal);
        // Text colour, font and hint always come from ButtonStandalone in the Normal state,
        // whatever the row's state.
        Font tf = Palette.GetContentShortTextFont(PaletteContentStyle.ButtonStandalone, PaletteState.Normal);
        System.Drawing.Text.TextRenderingHint th = CommonHelper.PaletteTextHintToRenderingHint(Palette.GetContentShortTextHint(PaletteContentStyle.ButtonStandalone, PaletteState.Normal));

        using (SolidBrush stextBrush = new SolidBrush(tc))
        using (Font bulletFont = new Font(tf.FontFamily, tf.Size - 1, FontStyle.Italic))
        {
            StringFormat stextFormat = new StringFormat();
            stextFormat.Trimming = StringTrimming.EllipsisCharacter;
            stextFormat.LineAlignment = StringAlignment.Center;
            stextFormat.FormatFlags = StringFormatFlags.LineLimit;
            using (GraphicsTextHint gth = new GraphicsTextHint(e.Graphics, th))
            {
                try
                {
                    // A check adds 13·ScaleValue on the left, plus 2 pixels of padding on each
                    // side. At ScaleValue 1 with bounds 0,0,100,24 the text box is x=15, width 83.
                    RectangleF textRect = new RectangleF(bounds.Left + ((showCheck) ? System.Convert.ToInt32(13 * ScaleValue) : 0) + 2,
                        bounds.Top, bounds.Width - ((showCheck) ? System.Convert.ToInt32(13 * ScaleValue) : 0) - 4, bounds.Height);

                    stextFormat.Alignment = StringAlignment.Near;
                    // Any exception from text drawing is discarded by the empty catch, so the
                    // bullet and focus rectangle are still painted.
                    e.Graphics.DrawString(text, tf, stextBrush, textRect, stextFormat);
                }
                catch { }
            }
        }

        if (showCheck)
        {
            Image marginImage;
            // Menu-strip rows use the dark bullet pair, and all other rows use the light pair.
            if (menuStrip)
            {
                if (isChecked)
                    marginImage = BulletEnable;
                else
                    marginImage = BulletDisable;

            }
            else
            {
                if (isChecked)
                    marginImage = BulletLightEnable;
                else
                    marginImage = BulletLightDisable;
            }
            // The bullet is centred in a 6·ScaleValue-wide slot starting 5·ScaleValue in. For a
            // 6×6 image in 24-high bounds at origin and scale 1, it lands at (5, 9). An image
            // wider than the slot shifts left of the slot start.
            RectangleF marginImageRect = new RectangleF(bounds.Left + System.Convert.ToInt32(5 * ScaleValue), bounds.Top, System.Convert.ToInt32(6 * ScaleValue), bounds.Height);
            //Bullet width = 6px
            Point ptImage = new Point((int)(marginImageRect.Left + (marginImageRect.Width - marginImage.Width) / 2), (int)(marginImageRect.Top + (marginImageRect.Height - marginImage.Height) / 2));
            try
            {
                e.Graphics.DrawImage(marginImage, ptImage.X, ptImage.Y, marginImage.Width, marginImage.Height);
            }
            catch (System.ArgumentException)
            {
                //To prevent crash if the image height is larger than the graphic height (currently 24px)
            }
        }

        // If we should display the focus rectangle, then...
        if (hasFocus)
        {

            // The rectangle is inset one pixel on three sides and shortened by 3. For bounds
            // 0,0,100,24 it covers y 1 to 21 and stays clear of the line at y 23.
            Rectangle rectInner = new Rectangle(bounds.Left + 1, bounds.Top + 1, bounds.Width - 2, bounds.Height - (3));
            // Draw the focus rectangle
            System.Windows.Forms.ControlPaint.DrawFocusRectangle(e.Graphics, rectInner);
        }

        // The rounded edge is painted last, on top of everything drawn above.
        if (roundedEdge)
            owner.DrawRoundedEdge(bounds, e);
    }
}
