/*
 * Serves UI images from a bitmap resource store, either by exact name or through a theme- and
 * DPI-aware search. The exact-name accessors go straight to GetBitmapFromResource. The icon
 * accessors go through ImageForScaling, which picks a colour-scheme suffix and a scale from the
 * current Krypton palette and the screen DPI. It then probes a fixed series of candidate names
 * through TryGetBitmapFromResource. Nothing is cached here, so every read repeats the search, and
 * a search that finds no candidate gives null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.Resources
{
    public static class Resources
    {
        /// <summary>
        /// Each name below is a base that gets scheme and scale suffixes added, not a final
        /// resource key, and every read runs a new lookup.
        /// </summary>
        public static Image IconAppLogoLarge => ImageForScaling("Icon-AppLogo_24x24");
        public static Image IconShowShapesLarge => ImageForScaling("Icon-ShowShapes_24x24");
        public static Image IconAddShapeLibraryLarge => ImageForScaling("Icon-AddShapeLibrary_24x24");
        public static Image IconAddSmall => ImageForScaling("Icon-Add_16x16");
        public static Image IconAddLarge => ImageForScaling("Icon-Add_24x24");
        public static Image IconDownloadLarge => ImageForScaling("Icon-Download_24x24");
        public static Image IconImportShapesLarge => ImageForScaling("Icon-ImportShapes_24x24");
        public static Image IconCodeEditorLarge => ImageForScaling("Icon-CodeEditor_24x24");
        public static Image IconConfigSmartResizeLarge => ImageForScaling("Icon-ConfigSmartResize_24x24");
        public static Image IconShowShapeSizeLarge => ImageForScaling("Icon-ShowShapeSize_24x24");
        public static Image IconAddUserLarge => ImageForScaling("Icon-AddUser_24x24");
        public static Image IconBuyLarge => ImageForScaling("Icon-Buy_24x24");
        public static Image IconEnterCodeLarge => ImageForScaling("Icon-EnterCode_24x24");
        public static Image IconAccountLarge => ImageForScaling("Icon-Account_24x24");
        public static Image IconCheckForUpdatesLarge => ImageForScaling("Icon-CheckForUpdates_24x24");
        public static Image IconAboutLarge => ImageForScaling("Icon-About_24x24");
        public static Image IconStressTestLarge => ImageForScaling("Icon-StressTest_24x24");

        internal static Image GetIconImage01() => ImageForScaling("IconImage01");
        internal static Image GetIconImage02() => ImageForScaling("IconImage02");
        internal static Image GetIconImage03() => ImageForScaling("IconImage03");
        internal static Image GetIconImage04() => ImageForScaling("IconImage04");
        internal static Image GetIconImage05() => ImageForScaling("IconImage05");
        internal static Image GetIconImage06() => ImageForScaling("IconImage06");
        internal static Image GetIconImage07() => ImageForScaling("IconImage07");
        internal static Image GetIconImage08() => ImageForScaling("IconImage08");
        internal static Image GetIconImage09() => ImageForScaling("IconImage09");
        internal static Image GetIconImage10() => ImageForScaling("IconImage10");
        internal static Image GetIconImage11() => ImageForScaling("IconImage11");
        internal static Image GetIconImage12() => ImageForScaling("IconImage12");
        internal static Image GetIconImage13() => ImageForScaling("IconImage13");
        internal static Image GetIconImage14() => ImageForScaling("IconImage14");
        internal static Image GetIconImage15() => ImageForScaling("IconImage15");
        internal static Image GetIconImage16() => ImageForScaling("IconImage16");
        internal static Image GetIconImage17() => ImageForScaling("IconImage17");
        internal static Image GetIconImage18() => ImageForScaling("IconImage18");
        internal static Image GetIconImage19() => ImageForScaling("IconImage19");
        internal static Image GetIconImage20() => ImageForScaling("IconImage20");
        internal static Image GetIconImage21() => ImageForScaling("IconImage21");
        internal static Image GetIconImage22() => ImageForScaling("IconImage22");

        /// <summary>
        /// These accessors use the exact resource name, with no scheme or scale variant and no
        /// fallback, so a missing entry gives null without being logged.
        /// </summary>
        internal static Image ComponentFactory_ArrowLeft16 => GetBitmapFromResource("ComponentFactory_ArrowLeft16");
        internal static Image ComponentFactory_ArrowLeft16Disabled => GetBitmapFromResource("ComponentFactory_ArrowLeft16Disabled");
        internal static Image ComponentFactory_ArrowRight16 => GetBitmapFromResource("ComponentFactory_ArrowRight16");
        internal static Image ComponentFactory_ArrowRight16Disabled => GetBitmapFromResource("ComponentFactory_ArrowRight16Disabled");
        internal static Image ComponentFactory_Add16 => GetBitmapFromResource("ComponentFactory_Add16");
        internal static Image Cross16 => GetBitmapFromResource("Cross16");
        internal static Image IconDelete16 => GetBitmapFromResource("IconDelete16");
        internal static Image SmallAbort => GetBitmapFromResource("SmallAbort");
        internal static Image redux_text_right => GetBitmapFromResource("redux_text_right");
        internal static Image panel_arrow => GetBitmapFromResource("panel_arrow");
        internal static Image panel_visible_on => GetBitmapFromResource("panel_visible_on");
        internal static Image panel_visible_off => GetBitmapFromResource("panel_visible_off");
        internal static Image Bullet_Enabled_Dark => GetBitmapFromResource("Bullet_Enabled_Dark");
        internal static Image Bullet_Disabled_Dark => GetBitmapFromResource("Bullet_Disabled_Dark");
        internal static Image Bullet_Enabled_Light => GetBitmapFromResource("Bullet_Enabled_Light");
        internal static Image Bullet_Disabled_Light => GetBitmapFromResource("Bullet_Disabled_Light");
        internal static Image SearchBoxSearchIcon() => ImageForScaling("SearchBoxSearchIcon");
        internal static Image SearchBoxCancelIcon() => ImageForScaling("SearchBoxCancelIcon");
        
        /// <summary>
        /// Follows the background colour of the palette the theme manager set.
        /// </summary>
        private static bool IsLightColorScheme()
        {
            return Themes.ThemeManager.IsLight(KryptonManager.CurrentGlobalPalette);
        }

        /// <summary>
        /// The as cast turns a missing entry, or one that is not a Bitmap, into null, which every
        /// caller here treats as a miss.
        /// </summary>
        private static Bitmap GetBitmapFromResource(string name)
        {
            return BitmapResources.GetResourceManager().GetObject(name,
                BitmapResources.GetResourceCulture()) as Bitmap;
        }

        private static Bitmap TryGetBitmapFromResource(string name, string colorScheme, float scaling)
        {
            // Scale 1 adds no suffix. Other scales add "@{n}x", formatted with the invariant
            // culture so the decimal mark is always '.', which is then replaced by '_'. For
            // example, "Icon-Add_16x16" with ".light" and 1.5 becomes "Icon-Add_16x16.light@1_5x",
            // and with 2 it becomes "Icon-Add_16x16.light@2x".
            string resourceName = string.Format("{0}{1}{2}", name,
                                  !string.IsNullOrEmpty(colorScheme) ? string.Format("{0}", colorScheme) : string.Empty,
                                  (scaling == 1 ? string.Empty : string.Format(
                                      System.Globalization.CultureInfo.InvariantCulture, "@{0}x", scaling).Replace('.', '_')));
        
            var bitmap = GetBitmapFromResource(resourceName);
            // One ImageForScaling call can log several misses before it finds a variant.
            if (bitmap == null)
                Logger.Verbose("Image not found in resource file: {0}", resourceName);

            return bitmap;
        }

        private static Bitmap ImageForScaling(string name)
        {
            // A light palette keeps ".dark" and 1x. Any other palette asks for ".light" at the
            // screen scale, so the DPI is only queried for non-light palettes.
            var colorScheme = ".dark";
        
            var scaling = 1f;
            if (!IsLightColorScheme())
            {
                colorScheme = ".light";
                scaling = ScreenScaling();
            }

            // Search order: scheme at full scale, then no scheme at full scale, then each lower
            // scale with the scheme, then each lower scale without it, then the opposite scheme at
            // full and lower scales. The first hit wins.
            var bitmap = TryGetBitmapFromResource(name, colorScheme, scaling);
            if (bitmap != null)
                return bitmap;

            bitmap = TryGetBitmapFromResource(name, string.Empty, scaling);
            if (bitmap != null)
                return bitmap;

            // With scaling 2 this loop tries 1.5 then 1. With 1.5 or 1.25 it tries only 1. At 1 it
            // does not run at all.
            var s = scaling;
            while (s > 1f)
            {
                s = FindLowerScaleInSteps(s);

                bitmap = TryGetBitmapFromResource(name, colorScheme, s);
                if (bitmap != null)
                    return bitmap;
            }

            s = scaling;
            while (s > 1f)
            {
                s = FindLowerScaleInSteps(s);

                bitmap = TryGetBitmapFromResource(name, string.Empty, s);
                if (bitmap != null)
                    return bitmap;
            }

            // Because the opposite scheme is tried last, a light palette can still end up with a
            // ".light" image rather than none.
            var fallbackScheme = colorScheme == ".light" ? ".dark" : ".light";
            bitmap = TryGetBitmapFromResource(name, fallbackScheme, scaling);
            if (bitmap != null)
                return bitmap;

            s = scaling;
            while (s > 1f)
            {
                s = FindLowerScaleInSteps(s);

                bitmap = TryGetBitmapFromResource(name, fallbackScheme, s);
                if (bitmap != null)
                    return bitmap;
            }
            // Reaching here means every candidate missed, so this returns null.
            return bitmap;
        }

        private static float ScreenScaling()
        {
            // Rounds the DPI down to a supported scale. For example, 96 gives 1, 130 gives 1.25,
            // and 168 gives 1.5, not 2.
            var dpi = GetDpiSystem();
            if (dpi >= 120)
            {
                if (dpi >= 192)  // 200% Retina
                    return 2;

                if (dpi >= 144)  // 150% Windows Medium
                    return 1.5f;

                return 1.25f;  // 125% Windows Large
            }

            return 1.00f;  // 100% Windows Normal
        }

        /// <summary>
        /// Gives 2 for anything above 2, 1.5 for (1.5, 2], and 1 otherwise, so 2 steps to 1.5 and
        /// then to 1. Since 1 ends the callers' while loops, they always terminate.
        /// </summary>
        private static float FindLowerScaleInSteps(float scaling)
        {
            if (scaling > 2)     // 200 % Retina
                return 2;

            if (scaling > 1.5f)  // 150% Windows Medium
                return 1.5f;

            return 1;            // 125% Windows Large or 100% Windows Normal
        }

        private static int GetDpiSystem()
        {
            var desktop = WindowHelper.GetDC(IntPtr.Zero);
            // A zero handle falls back to 96, which ScreenScaling maps to 1.
            if (desktop == IntPtr.Zero)
                return 96;

            try
            {
                // horizontal pixels per inch
                const int lpPixelPerInchX = 88;

                return WindowHelper.GetDeviceCaps(desktop, lpPixelPerInchX);
            }
            finally
            {
                // The release sits in finally, so the screen DC is given back even if the query
                // throws.
                WindowHelper.ReleaseDC(IntPtr.Zero, desktop);
            }
        }
    }
}
