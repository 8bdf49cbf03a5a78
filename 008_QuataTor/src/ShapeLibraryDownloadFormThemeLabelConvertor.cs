/*
 * Holds a palette that gives short content text its own colour in one override state, and a helper
 * that turns library access rights into localized display text.
 */
using System.Drawing;
using System.Runtime.InteropServices;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Model.ShapeLibrary;

using Resx = Lantevex.QuataTor.Common.Localization.Strings;

[ComVisible(false)]
sealed class ShortTextPalette : PaletteBase
{
  /// <summary>
  /// Only a state equal to this exact value gets the custom colour.
  /// </summary>
  private const PaletteState HighlightedOverrideState = (PaletteState)0x100008;

  public ShortTextPalette()
  {
  }

  public override Color GetContentShortTextColor1(PaletteContentStyle style, PaletteState state)
  {
    // Non-override states, and override states other than the one above, fall through to the base
    // palette colour.
    if (CommonHelper.IsOverrideState(state))
    {
      switch (state)
      {
        case HighlightedOverrideState:
          return Color.FromArgb(77, 130, 184);
      }
    }

    return base.GetContentShortTextColor1(style, state);
  }
}

static class AccessRightsText
{
  /// <summary>
  /// Any value other than the three listed yields an empty string.
  /// </summary>
  static public string ToDisplayText(ShapeLibraryAccessRights value)
  {
    switch (value)
    {
      case ShapeLibraryAccessRights.ReadOnly:
        return Resx.AccessRightsReadOnly;

      case ShapeLibraryAccessRights.Write:
        return Resx.AccessRightsReadWrite;

      case ShapeLibraryAccessRights.Administer:
        return Resx.AccessRightsAdmin;

      default:
        return string.Empty;
    }
  }
}
