/*
 * Restyles a Krypton link label and its companion button for an enabled or disabled look, tinting
 * their icons with the palette's gallery button text color. ApplyLinkState picks label style,
 * underline, icons, padding and gap per state, builds fresh recolored bitmaps through GetBgImage,
 * and disposes the images the controls held before, so each call owns its bitmaps until the next
 * call replaces them.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class LinkLabelStyler : PaletteRenderBase, IRenderable, IStyleApplier, IDisposable
{
    #region Public
    public void ApplyLinkState(KryptonLinkLabel buttonView, KryptonButton buttonHide, bool enabled)
    {
        // With no palette there is no color to tint with, so both controls are left untouched,
        // images included.
        if (Palette == null)
        {
            return;
        }

        Color baseColoredImageLabel = Palette.GetContentShortTextColor1(PaletteContentStyle.ButtonGallery, PaletteState.Normal);
        // The previous images are captured first and disposed only after the replacements are
        // assigned, so neither control is left pointing at a disposed image.
        var oldImgeLabel = buttonView.Values.Image;
        var oldImgeButton = buttonHide.Values.Image;


        buttonView.OverrideNotVisited.ShortText.Color1 = baseColoredImageLabel;
        buttonView.OverridePressed.ShortText.Color1 = baseColoredImageLabel;
        if (enabled)
        {
            buttonView.LabelStyle = LabelStyle.BoldControl;
            buttonView.LinkBehavior = KryptonLinkBehavior.NeverUnderline;
            buttonView.Values.Image = GetBgImage(Lantevex.QuataTor.UI.Resources.Resources.panel_visible_on, baseColoredImageLabel);
            buttonHide.Values.Image = GetBgImage(Lantevex.QuataTor.UI.Resources.Resources.panel_visible_off, baseColoredImageLabel);
            buttonView.StateCommon.Padding = new Padding(8);
            buttonView.StateCommon.AdjacentGap = 6;
        }
        else
        {
            buttonView.LabelStyle = LabelStyle.NormalControl;
            buttonView.LinkBehavior = KryptonLinkBehavior.AlwaysUnderline;
            // The disabled look shows no icon on the label; its old image is still disposed below.
            buttonView.Values.Image = null;
            buttonHide.Values.Image = GetBgImage(Lantevex.QuataTor.UI.Resources.Resources.panel_arrow, baseColoredImageLabel);
            buttonView.StateCommon.Padding = new Padding(4, 0, 4, 0);
            buttonView.StateCommon.AdjacentGap = 2;
        }

        if (oldImgeLabel != null)
        {
            oldImgeLabel.Dispose();
        }
        if (oldImgeButton != null)
        {
            oldImgeButton.Dispose();
        }
    }
    #endregion

    #region Private
    private static System.Drawing.Image GetBgImage(Image source, Color col)
    {
        // Zeroes every input color channel, keeps alpha, and adds the target color as an offset,
        // so each pixel becomes col with its own transparency; for col (51, 51, 51) every pixel
        // turns 0.2, 0.2, 0.2.
        var recolorMatrix = new System.Drawing.Imaging.ColorMatrix(new[]
        {
            new[] { 0f, 0f, 0f, 0f, 0f },
            new[] { 0f, 0f, 0f, 0f, 0f },
            new[] { 0f, 0f, 0f, 0f, 0f },
            new[] { 0f, 0f, 0f, 1f, 0f },
            new[] { col.R / 255f, col.G / 255f, col.B / 255f, 0f, 1f }
        });
        using (var attributes = new System.Drawing.Imaging.ImageAttributes())
        {
            attributes.SetColorMatrix(recolorMatrix);
            // The returned bitmap is new and belongs to the caller.
            var newPic = new Bitmap(source.Width, source.Height);
            using (var gr = Graphics.FromImage(newPic))
            {
                System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(0, 0, source.Width, source.Height);
                gr.DrawImage(source, rectangle, 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }

            return newPic;
        }
    }
    #endregion

}
