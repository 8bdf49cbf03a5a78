/*
 * Builds an orange-accented Krypton palette on top of the light gray one, setting colors for
 * buttons in normal, hot, pressed and checked states, a custom red-orange button, disabled
 * controls, inputs, headers, context menus and tool menus. Its constructor runs after the base
 * constructor, so shared settings such as the common header background are overwritten here.
 */
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;

class OrangeButtonPalette : LightGrayPalette
{
	public OrangeButtonPalette()
	{
        ButtonStyles.ButtonCommon.OverrideDefault.Back.Color1 = Color.FromArgb(212, 212, 212);

        // Checked buttons use the same orange whether idle or pressed and the pale orange when
        // hovered, the same colors the unchecked pressed and hovered states get below.
        ButtonStyles.ButtonCommon.StateCheckedNormal.Back.Color1 = Color.FromArgb(235, 117, 59);
        ButtonStyles.ButtonCommon.StateCheckedPressed.Back.Color1 = Color.FromArgb(235, 117, 59);
        ButtonStyles.ButtonCommon.StateCheckedTracking.Back.Color1 = Color.FromArgb(249, 201, 185);

        ButtonStyles.ButtonCommon.StateCheckedNormal.Border.Color1 = Color.FromArgb(240, 98, 62);
        ButtonStyles.ButtonCommon.StateCheckedPressed.Border.Color1 = Color.FromArgb(240, 98, 62);
        ButtonStyles.ButtonCommon.StateCheckedTracking.Border.Color1 = Color.FromArgb(235, 117, 59);

        ButtonStyles.ButtonCommon.StateNormal.Back.Color1 = Color.FromArgb(212, 212, 212);

        ButtonStyles.ButtonCommon.StatePressed.Back.Color1 = Color.FromArgb(235, 117, 59);

        ButtonStyles.ButtonCommon.StateTracking.Back.Color1 = Color.FromArgb(249, 201, 185);

        ButtonStyles.ButtonCommon.StatePressed.Border.Color1 = Color.FromArgb(240, 98, 62);

        ButtonStyles.ButtonCommon.StateTracking.Border.Color1 = Color.FromArgb(235, 117, 59);
        // ButtonCustom1 is the accent style: red-orange fill and border with white text, darkening
        // to (210, 71, 38) under the mouse.
        ButtonStyles.ButtonCustom1.OverrideDefault.Back.Color1 = Color.FromArgb(240, 98, 62);
        ButtonStyles.ButtonCustom1.StateCommon.Back.Color1 = Color.FromArgb(240, 98, 62);
        ButtonStyles.ButtonCustom1.StateCommon.Border.Color1 = Color.FromArgb(240, 98, 62);
        ButtonStyles.ButtonCustom1.StateCommon.Content.ShortText.Color1 = Color.White;
        ButtonStyles.ButtonCustom1.StateTracking.Back.Color1 = Color.FromArgb(210, 71, 38);
        // Disabled controls get a gray fill, darker gray border and muted text, while other states
        // keep that darker border with near-black text.
        Common.StateDisabled.Back.Color1 = Color.FromArgb(212, 212, 212);
        Common.StateDisabled.Border.Color1 = Color.FromArgb(171, 171, 171);
        Common.StateDisabled.Content.LongText.Color1 = Color.FromArgb(152, 152, 152);
        Common.StateDisabled.Content.ShortText.Color1 = Color.FromArgb(152, 152, 152);
        Common.StateOthers.Border.Color1 = Color.FromArgb(171, 171, 171);
        Common.StateOthers.Content.LongText.Color1 = Color.FromArgb(51, 51, 51);
        Common.StateOthers.Content.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        ContextMenu.StateCommon.ControlOuter.Border.Color1 = Color.FromArgb(172, 172, 172);
        ContextMenu.StateCommon.Separator.Border.Color1 = Color.FromArgb(224, 227, 230);
        ControlStyles.ControlCommon.StateCommon.Back.Color1 = Color.FromArgb(240, 240, 240);

        // Replaces the (234, 234, 234) header set by LightGrayPalette with a darker gray; active
        // dock headers reuse the pale orange hover color.
        HeaderStyles.HeaderCommon.StateNormal.Back.Color1 = Color.FromArgb(178, 178, 178);
        HeaderStyles.HeaderDockActive.StateNormal.Back.Color1 = Color.FromArgb(249, 201, 185);

        InputControlStyles.InputControlCommon.StateCommon.Back.Color1 = Color.FromArgb(212, 212, 212);
        InputControlStyles.InputControlCommon.StateCommon.Border.Color1 = Color.FromArgb(171, 171, 171);
        InputControlStyles.InputControlCommon.StateDisabled.Back.Color1 = Color.FromArgb(212, 212, 212);
        InputControlStyles.InputControlCommon.StateDisabled.Border.Color1 = Color.FromArgb(171, 171, 171);
        LabelStyles.LabelSuperTip.OverrideNotVisited.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        LabelStyles.LabelSuperTip.OverridePressed.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        PanelStyles.PanelClient.StateCommon.Color1 = Color.WhiteSmoke;

        // All three gradient stops are white, so the menu image margin shows as plain white with
        // no gradient.
        ToolMenuStatus.Menu.ImageMarginGradientBegin = Color.White;
        ToolMenuStatus.Menu.ImageMarginGradientEnd = Color.White;
        ToolMenuStatus.Menu.ImageMarginGradientMiddle = Color.White;

        ToolMenuStatus.Menu.MenuBorder = Color.FromArgb(198, 198, 198);
        ToolMenuStatus.Menu.MenuItemText = Color.FromArgb(51,51,51);
    }

    #region Public
    /// <summary>
    /// Overrides the base's near-white values with one dark gray used for both background and
    /// border.
    /// </summary>
    public override Color GetBackgroundColor()
    {
        return Color.FromArgb(106, 106, 106);
    }

    public override Color GetBorderColor()
    {
        return Color.FromArgb(106, 106, 106);
    }
    #endregion
}
