/*
 * Captions for the anchor dialog. The four edge labels end with a colon, while the mode names
 * Absolute, Proportional and Keep and the control caption do not.
 */
namespace Lantevex.QuataTor.App.Properties
{
    /// <summary>Texts of the anchor dialog.</summary>
    internal static class Resources
    {
        internal const string Left = "Left:";
        internal const string Top = "Top:";
        internal const string Right = "Right:";
        internal const string Bottom = "Bottom:";
        internal const string Absolute = "Absolute";
        internal const string Proportional = "Proportional";
        internal const string Keep = "Keep";
        internal const string CornerControl = "Anchors";
    }
}
