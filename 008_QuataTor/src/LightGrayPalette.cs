/*
 * Defines a Krypton custom palette that tints header backgrounds light gray and reports fixed
 * light gray background and border colors.
 */
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;

class LightGrayPalette : CustomPalette
{
	public LightGrayPalette()
    {
		HeaderStyles.HeaderCommon.StateNormal.Back.Color1 = Color.FromArgb(234, 234, 234);
	}

	public override Color GetBackgroundColor()
	{
		return Color.FromArgb(246, 246, 246);
	}
    public override Color GetBorderColor()
    {
        return Color.FromArgb(232, 232, 232);
    }
}
