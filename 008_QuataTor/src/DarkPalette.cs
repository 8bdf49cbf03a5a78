/*
 * Builds a dark Krypton colour scheme by subclassing OrangeButtonPalette and overriding selected
 * colours in the constructor: button states, shared disabled and other states, control, header,
 * input-control and client-panel colours. It then assigns a ShortTextPalette as the base palette.
 * The two colour getters return the same dark grey as the client panel, so the reported background
 * and border match it.
 */
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;

/// <summary>
/// Dark palette for the Krypton Toolkit controls
/// </summary>
class DarkPalette : OrangeButtonPalette
{
    /// <summary>
    /// Create instance
    /// </summary>
    public DarkPalette()
    {
        // The default-override and normal button backgrounds reuse the same grey as the
        // control-common and input-control backgrounds set further down, so idle buttons blend
        // with the controls around them.
        this.ButtonStyles.ButtonCommon.OverrideDefault.Back.Color1 = Color.FromArgb(54, 54, 54);
        this.ButtonStyles.ButtonCommon.StateCheckedNormal.Back.Color1 = Color.FromArgb(106, 106, 106);
        this.ButtonStyles.ButtonCommon.StateCheckedPressed.Back.Color1 = Color.FromArgb(106, 106, 106);
        // The hover colour 210,71,38 is shared by checked tracking, plain tracking, ButtonCustom1
        // and the active dock header, so these accents change together only if each of these lines
        // is edited.
        this.ButtonStyles.ButtonCommon.StateCheckedTracking.Back.Color1 = Color.FromArgb(210, 71, 38);
        this.ButtonStyles.ButtonCommon.StateCheckedTracking.Border.Color1 = Color.FromArgb(106, 106, 106);
        this.ButtonStyles.ButtonCommon.StateNormal.Back.Color1 = Color.FromArgb(54, 54, 54);
        // The pressed background is the darker 184,59,29, which ButtonCustom1 also uses for its
        // tracking state.
        this.ButtonStyles.ButtonCommon.StatePressed.Back.Color1 = Color.FromArgb(184, 59, 29);
        this.ButtonStyles.ButtonCommon.StatePressed.Border.Color1 = Color.FromArgb(52, 17, 9);
        this.ButtonStyles.ButtonCommon.StateTracking.Back.Color1 = Color.FromArgb(210, 71, 38);
        this.ButtonStyles.ButtonCommon.StateTracking.Border.Color1 = Color.FromArgb(255, 86, 48);
        this.ButtonStyles.ButtonCustom1.StateCommon.Back.Color1 = Color.FromArgb(210, 71, 38);
        this.ButtonStyles.ButtonCustom1.StateCommon.Border.Color1 = Color.FromArgb(210, 71, 38);
        this.ButtonStyles.ButtonCustom1.StateTracking.Back.Color1 = Color.FromArgb(184, 59, 29);
        this.ButtonStyles.ButtonAlternate.StateCommon.Content.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        this.ButtonStyles.ButtonAlternate.StateTracking.Back.Color1 = Color.FromArgb(249, 201, 185);
        this.ButtonStyles.ButtonAlternate.StatePressed.Back.Color1 = Color.FromArgb(235, 117, 59);
        // A disabled control keeps the normal grey background, so only the lighter border and the
        // 136-grey text mark it as disabled.
        this.Common.StateDisabled.Back.Color1 = Color.FromArgb(54, 54, 54);
        this.Common.StateDisabled.Border.Color1 = Color.FromArgb(75, 75, 75);
        this.Common.StateDisabled.Content.LongText.Color1 = Color.FromArgb(136, 136, 136);
        this.Common.StateDisabled.Content.ShortText.Color1 = Color.FromArgb(136, 136, 136);
        this.Common.StateOthers.Border.Color1 = Color.FromArgb(104, 104, 104);
        this.Common.StateOthers.Content.LongText.Color1 = Color.FromArgb(218, 218, 218);
        this.Common.StateOthers.Content.ShortText.Color1 = Color.FromArgb(218, 218, 218);
        this.ControlStyles.ControlCommon.StateCommon.Back.Color1 = Color.FromArgb(54, 54, 54);
        this.ControlStyles.ControlCustom1.StateCommon.Border.Color1 = Color.FromArgb(104, 104, 104);
        this.HeaderStyles.HeaderCommon.StateNormal.Back.Color1 = Color.FromArgb(74, 74, 74);
        this.HeaderStyles.HeaderDockActive.StateNormal.Back.Color1 = Color.FromArgb(210, 71, 38);
        this.InputControlStyles.InputControlCommon.StateCommon.Back.Color1 = Color.FromArgb(54, 54, 54);
        this.InputControlStyles.InputControlCommon.StateCommon.Border.Color1 = Color.FromArgb(104, 104, 104);
        this.InputControlStyles.InputControlCommon.StateDisabled.Back.Color1 = Color.FromArgb(54, 54, 54);
        this.InputControlStyles.InputControlCommon.StateDisabled.Border.Color1 = Color.FromArgb(104, 104, 104);
        this.PanelStyles.PanelClient.StateCommon.Color1 = Color.FromArgb(38, 38, 38);
        // This assignment runs after all the overrides above.
        this.BasePalette = new ShortTextPalette();
    }

    /// <summary>Gets the background colour.</summary>
    /// <returns>A colour value.</returns>
    public override Color GetBackgroundColor()
    {
        // This is the same 38,38,38 value as the client panel colour set in the constructor.
        return Color.FromArgb(38, 38, 38);
    }

    /// <summary>Gets the border colour.</summary>
    /// <returns>A colour value.</returns>
    public override Color GetBorderColor()
    {
        // The border returns the background colour, so a border drawn with it does not stand out
        // from the background.
        return Color.FromArgb(38, 38, 38);
    }
}
