/*
 * Maps a UiTheme to a Krypton palette, installs it as the global palette through a single
 * KryptonManager and disposes each palette it replaces. The static helpers report the background
 * colour of any palette and whether that colour is light or dark.
 */
using System;
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;

namespace Lantevex.QuataTor.UI.Themes
{
    public enum UiTheme
    {
        Blue2007,
        Silver2007,
        Black2007,
        Blue2010,
        Silver2010,
        Black2010,
        Black2016,
        White2013,
        LightGray2013,
        DarkGray2013,
        DarkGray2016,
        Colorful2016
    }

    /// <summary>
    /// Sets the global Krypton palette that matches the Office colour scheme.
    /// </summary>
    public sealed class ThemeManager : IDisposable
    {
        private readonly KryptonManager manager = new KryptonManager();
        private IPalette palette;

        /// <summary>
        /// The new palette is installed before the old one is released, so the global palette never
        /// refers to a disposed object.
        /// </summary>
        public void SetTheme(UiTheme theme)
        {
            IPalette old = palette;
            palette = CreatePalette(theme);
            manager.GlobalPalette = palette;
            Release(old);
        }

        public void Dispose()
        {
            // Clears the global palette before disposing the palette, and only then disposes the
            // manager.
            manager.GlobalPalette = null;
            Release(palette);
            palette = null;
            manager.Dispose();
        }

        /// <summary>
        /// The Office palettes have no background colour of their own and count as light.
        /// </summary>
        internal static Color GetBackgroundColor(IPalette palette)
        {
            CustomPalette custom = palette as CustomPalette;
            // Any palette that is not a CustomPalette falls back to SystemColors.Control.
            return custom == null ? SystemColors.Control : custom.GetBackgroundColor();
        }

        internal static bool IsLight(IPalette palette)
        {
            // Brightness runs from 0 to 1. A white background gives 1 and counts as light, and a
            // black one gives 0 and counts as dark.
            return GetBackgroundColor(palette).GetBrightness() >= 0.5f;
        }

        private static IPalette CreatePalette(UiTheme theme)
        {
            switch (theme)
            {
                // The three 2007 colours share one base palette, and so do the three 2010 colours,
                // so the colour choice does not change the palette here.
                case UiTheme.Blue2007:
                case UiTheme.Silver2007:
                case UiTheme.Black2007:
                    return new PaletteOffice2007Base();
                case UiTheme.Blue2010:
                case UiTheme.Silver2010:
                case UiTheme.Black2010:
                    return new PaletteOffice2010Base();
                case UiTheme.LightGray2013:
                    return new LightGrayPalette();
                case UiTheme.DarkGray2013:
                    return new AlternatePalette();
                case UiTheme.DarkGray2016:
                    return new OrangeButtonPalette();
                case UiTheme.Black2016:
                    return new DarkPalette();
                // White2013 and Colorful2016 have no case of their own and get a CustomPalette.
                default:
                    return new CustomPalette();
            }
        }

        private static void Release(IPalette palette)
        {
            // Only palettes that implement IDisposable are disposed. A null palette or any other
            // palette is left alone.
            IDisposable disposable = palette as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
    }
}
