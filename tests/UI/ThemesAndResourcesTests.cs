/*
 * Switches themes through a ThemeManager and checks that the global Krypton palette and the task
 * pane root's back colour follow each theme. It then checks the palette left after the manager is
 * disposed, and the size of the large add icon.
 */
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.UI.Themes;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    [Collection("UI")]
    public class ThemesAndResourcesTests
    {
        [Fact]
        public void ThemeSetsThePaletteThatTheTaskPaneRendererAndIconsFollow()
        {
            using (var root = new ShapeLibraryRoot())
            {
                using (var themes = new ThemeManager())
                {
                    themes.SetTheme(UiTheme.Black2016);
                    Assert.IsType<DarkPalette>(KryptonManager.CurrentGlobalPalette);
                    Assert.Equal(Color.FromArgb(38, 38, 38).ToArgb(), root.GetBackColor().ToArgb());

                    themes.SetTheme(UiTheme.LightGray2013);
                    Assert.Equal(Color.FromArgb(246, 246, 246).ToArgb(), root.GetBackColor().ToArgb());
                }
                // Disposing the manager replaces the dark palette. The check is on the exact type
                // only.
                Assert.IsType<PaletteBase>(KryptonManager.CurrentGlobalPalette);
            }
            Image icon = Lantevex.QuataTor.UI.Resources.Resources.IconAddLarge;
            Assert.Equal(new Size(24, 24), icon.Size);
        }
    }
}
