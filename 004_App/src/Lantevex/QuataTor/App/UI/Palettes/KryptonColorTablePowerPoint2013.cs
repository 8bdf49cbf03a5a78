/*
 * Krypton colour table that overrides three menu colours with fixed values and inherits every
 * other colour from the base table, which is given the palette.
 */
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;

namespace Lantevex.QuataTor.App.UI.Palettes
{
    public class KryptonColorTablePowerPoint2013 : KryptonColorTable
    {
        /// <summary>
        /// These fields are set once and never reassigned, so each getter always returns the same
        /// colour.
        /// </summary>
        private Color menuItemBorder = Color.Transparent;
        private Color menuItemSelected = Color.FromArgb(252, 228, 220);
        private Color separatorDark = Color.FromArgb(224, 227, 230);

        public KryptonColorTablePowerPoint2013(IPalette palette) : base(palette)
        {
        }

        public override Color MenuItemBorder
        {
            get { return menuItemBorder; }
        }

        public override Color MenuItemSelected
        {
            get { return menuItemSelected; }
        }

        public override Color SeparatorDark
        {
            get { return separatorDark; }
        }
    }
}
