/*
 * Krypton colour table passing the palette to its base and overriding three colours from fields:
 * menu items get a transparent border and a light selected fill, separators a light grey.
 */
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;

sealed class ShapeColorTable : KryptonColorTable
{
    protected Color MenuItemBorderColor = Color.Transparent;
    protected Color MenuItemSelectedColor = Color.FromArgb(252, 228, 220);
    protected Color SeparatorDarkColor = Color.FromArgb(224, 227, 230);

    public ShapeColorTable(IPalette palette) : base(palette)
    {
    }

    public override Color MenuItemBorder => MenuItemBorderColor;
    public override Color MenuItemSelected => MenuItemSelectedColor;
    public override Color SeparatorDark => SeparatorDarkColor;
}
