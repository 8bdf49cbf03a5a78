/*
 * Defines a Krypton palette built on the ProfessionalSystem mode. It overrides a fixed set of
 * colours, borders and fonts for buttons, common states, context menus, controls, headers, input
 * controls, labels, panels and the tool menu. It also exposes two virtual colour getters that
 * derived palettes can change. AlternatePalette overrides both getters with darker greys. Its
 * direct base is LightGrayPalette rather than this class.
 */
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;

internal class CustomPalette : KryptonPalette
{          
    public CustomPalette()
    {
        // Form chrome is turned off, so forms using this palette do not get the palette's custom
        // window frame.
        base.AllowFormChrome = InheritBool.False;
        base.BasePaletteMode = PaletteMode.ProfessionalSystem;            
        // OverrideDefault and StateNormal share the same near-white back colour, so the default
        // button looks like any other normal button.
        base.ButtonStyles.ButtonCommon.OverrideDefault.Back.Color1 = Color.FromArgb(253, 253, 253);
        // Checked-normal uses the lightest of the button tints and the darkest border, (210, 71,
        // 38). That border colour is reused as ButtonCustom1's tracking back colour.
        base.ButtonStyles.ButtonCommon.StateCheckedNormal.Back.Color1 = Color.FromArgb(252, 205, 182);
        base.ButtonStyles.ButtonCommon.StateCheckedNormal.Border.Color1 = Color.FromArgb(210, 71, 38);            
        base.ButtonStyles.ButtonCommon.StateCheckedNormal.Border.DrawBorders = PaletteDrawBorders.All;
        // Checked-pressed and plain pressed share back (245, 186, 157) and border (240, 98, 62),
        // so pressing looks the same whether or not the button is checked.
        base.ButtonStyles.ButtonCommon.StateCheckedPressed.Back.Color1 = Color.FromArgb(245, 186, 157);
        base.ButtonStyles.ButtonCommon.StateCheckedPressed.Border.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCommon.StateCheckedPressed.Border.DrawBorders = PaletteDrawBorders.All;
        // Both tracking states share back (252, 228, 220). The border differs: checked tracking
        // uses (240, 98, 62), while plain tracking at 341 uses the softer (245, 186, 157).
        base.ButtonStyles.ButtonCommon.StateCheckedTracking.Back.Color1 = Color.FromArgb(252, 228, 220);
        base.ButtonStyles.ButtonCommon.StateCheckedTracking.Border.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCommon.StateCheckedTracking.Border.DrawBorders = PaletteDrawBorders.All;
        // A solid colour style means only Color1 is used for button backgrounds, with no gradient.
        base.ButtonStyles.ButtonCommon.StateCommon.Back.ColorStyle = PaletteColorStyle.Solid;
        base.ButtonStyles.ButtonCommon.StateNormal.Back.Color1 = Color.FromArgb(253, 253, 253);
        base.ButtonStyles.ButtonCommon.StatePressed.Back.Color1 = Color.FromArgb(245, 186, 157);
        base.ButtonStyles.ButtonCommon.StatePressed.Border.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCommon.StatePressed.Border.DrawBorders = PaletteDrawBorders.All;
        base.ButtonStyles.ButtonCommon.StateTracking.Back.Color1 = Color.FromArgb(252, 228, 220);
        base.ButtonStyles.ButtonCommon.StateTracking.Border.Color1 = Color.FromArgb(245, 186, 157);
        base.ButtonStyles.ButtonCommon.StateTracking.Border.DrawBorders = PaletteDrawBorders.All;
        // Input-control buttons draw no back or border at rest. The pressed and tracking states
        // below switch both on, so they only appear on interaction.
        base.ButtonStyles.ButtonInputControl.StateCommon.Back.Draw = InheritBool.False;
        base.ButtonStyles.ButtonInputControl.StateCommon.Border.Draw = InheritBool.False;
        base.ButtonStyles.ButtonInputControl.StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
        base.ButtonStyles.ButtonInputControl.StatePressed.Back.Draw = InheritBool.True;
        base.ButtonStyles.ButtonInputControl.StatePressed.Border.Draw = InheritBool.True;
        base.ButtonStyles.ButtonInputControl.StatePressed.Border.DrawBorders = PaletteDrawBorders.All;
        base.ButtonStyles.ButtonInputControl.StateTracking.Back.Draw = InheritBool.True;
        base.ButtonStyles.ButtonInputControl.StateTracking.Border.Draw = InheritBool.True;
        base.ButtonStyles.ButtonInputControl.StateTracking.Border.DrawBorders = PaletteDrawBorders.All;
        // ButtonCustom1 is a filled button: back and border share one colour, the border is not
        // drawn, and the text is white. Tracking darkens the back.
        base.ButtonStyles.ButtonCustom1.OverrideDefault.Back.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCustom1.StateCommon.Back.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCustom1.StateCommon.Back.ColorStyle = PaletteColorStyle.Solid;
        base.ButtonStyles.ButtonCustom1.StateCommon.Border.Color1 = Color.FromArgb(240, 98, 62);
        base.ButtonStyles.ButtonCustom1.StateCommon.Border.Draw = InheritBool.False;
        base.ButtonStyles.ButtonCustom1.StateCommon.Content.ShortText.Color1 = Color.White;
        base.ButtonStyles.ButtonCustom1.StateTracking.Back.Color1 = Color.FromArgb(210, 71, 38);
        // These common settings apply to every style that does not override them. Rounding 0 gives
        // square corners throughout.
        base.Common.StateCommon.Back.ColorStyle = PaletteColorStyle.Solid;
        base.Common.StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
        base.Common.StateCommon.Border.Rounding = 0;
        // Disabled controls and disabled input controls at 387 use the same near-white back and
        // light-grey border. The disabled text grey (160, 160, 160) keeps them readable but muted.
        base.Common.StateDisabled.Back.Color1 = Color.FromArgb(253, 253, 253);
        base.Common.StateDisabled.Border.Color1 = Color.FromArgb(225, 225, 225);
        base.Common.StateDisabled.Border.DrawBorders = PaletteDrawBorders.All;
        base.Common.StateDisabled.Content.LongText.Color1 = Color.FromArgb(160, 160, 160);
        base.Common.StateDisabled.Content.ShortText.Color1 = Color.FromArgb(160, 160, 160);
        // StateOthers gives every non-disabled state a mid-grey border and dark grey (51, 51, 51)
        // text.
        base.Common.StateOthers.Border.Color1 = Color.FromArgb(171, 171, 171);            
        base.Common.StateOthers.Border.DrawBorders = PaletteDrawBorders.All;
        base.Common.StateOthers.Content.LongText.Color1 = Color.FromArgb(51, 51, 51);
        base.Common.StateOthers.Content.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        base.ContextMenu.StateCommon.ControlOuter.Border.Color1 = Color.FromArgb(198, 198, 198);
        base.ContextMenu.StateCommon.ControlOuter.Border.DrawBorders = PaletteDrawBorders.All;
        // The item image column has no border. A painter that checks whether this style draws its
        // border before drawing a line will skip that line.
        base.ContextMenu.StateCommon.ItemImageColumn.Border.Draw = InheritBool.False;
        base.ContextMenu.StateCommon.ItemImageColumn.Border.DrawBorders = PaletteDrawBorders.All;
        // Separators are drawn as a single one-pixel top border line with no background.
        base.ContextMenu.StateCommon.Separator.Back.Draw = InheritBool.False;
        base.ContextMenu.StateCommon.Separator.Border.Color1 = Color.FromArgb(224, 227, 230);
        base.ContextMenu.StateCommon.Separator.Border.Draw = InheritBool.True;
        base.ContextMenu.StateCommon.Separator.Border.DrawBorders = PaletteDrawBorders.Top;
        base.ContextMenu.StateCommon.Separator.Border.Width = 1;
        base.ControlStyles.ControlCommon.StateCommon.Back.Color1 = Color.White;
        // ControlCustom1's border is white. When CheckBoxPainter runs on this palette with a
        // non-Office base, its bottom line uses this colour.
        base.ControlStyles.ControlCustom1.StateCommon.Border.Color1 = Color.White;
        base.HeaderStyles.HeaderCommon.StateNormal.Back.Color1 = Color.FromArgb(240, 240, 240);
        base.HeaderStyles.HeaderDockActive.StateNormal.Back.Color1 = Color.FromArgb(252, 228, 220);
        base.InputControlStyles.InputControlCommon.StateCommon.Back.Color1 = Color.White;
        base.InputControlStyles.InputControlCommon.StateCommon.Border.Color1 = Color.FromArgb(171, 171, 171);
        base.InputControlStyles.InputControlCommon.StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
        base.InputControlStyles.InputControlCommon.StateDisabled.Back.Color1 = Color.FromArgb(253, 253, 253);
        base.InputControlStyles.InputControlCommon.StateDisabled.Border.Color1 = Color.FromArgb(225, 225, 225);
        base.InputControlStyles.InputControlCommon.StateDisabled.Border.DrawBorders = PaletteDrawBorders.All;
        base.LabelStyles.LabelTitleControl.StateCommon.ShortText.Font = new Font("Segoe UI", 13.5F);
        base.LabelStyles.LabelSuperTip.OverrideNotVisited.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        base.LabelStyles.LabelSuperTip.OverridePressed.ShortText.Color1 = Color.FromArgb(51, 51, 51);
        base.PanelStyles.PanelClient.StateCommon.Color1 = Color.WhiteSmoke;
        // All three image-margin gradient stops are white, so the menu image margin is plain
        // white.
        base.ToolMenuStatus.Menu.ImageMarginGradientBegin = Color.White;
        base.ToolMenuStatus.Menu.ImageMarginGradientEnd = Color.White;
        base.ToolMenuStatus.Menu.ImageMarginGradientMiddle = Color.White;
        base.ToolMenuStatus.Menu.MenuBorder = Color.FromArgb(198, 198, 198);
        base.ToolMenuStatus.Menu.MenuItemText = Color.FromArgb(51, 51, 51);
        // Clearing BasePalette and then setting the mode again leaves ProfessionalSystem as the
        // base that supplies every value not overridden above.
        base.BasePalette = null;
        base.BasePaletteMode = PaletteMode.ProfessionalSystem;
    }

    /// <summary>
    /// Virtual so derived palettes can supply their own colours, as AlternatePalette does with
    /// (229, 229, 229).
    /// </summary>
    public virtual Color GetBackgroundColor()
    {
        return Color.White;
    }

    /// <summary>
    /// The default border colour (240, 240, 240) matches the HeaderCommon normal back colour set at
    /// 382.
    /// </summary>
    public virtual Color GetBorderColor()
    {
        return Color.FromArgb(240, 240, 240);
    }
}

internal sealed class AlternatePalette : LightGrayPalette
{
    public AlternatePalette()
    {
    }

    public override Color GetBackgroundColor()
    {
        return Color.FromArgb(229, 229, 229);
    }

    public override Color GetBorderColor()
    {
        return Color.FromArgb(191, 191, 191);
    }
}
