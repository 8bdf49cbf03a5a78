using System;
using Lantevex.QuataTor.App.StencilManager.SmartResize;

/// <summary>
/// Anchor type parser.
/// </summary>
internal static class AnchorTypeParser
{
    /// <summary>
    /// Converts string to AnchorType.
    /// </summary>
    /// <param name="val">The value.</param>    
    /// <returns>AnchorType type.</returns>
    internal static AnchorType ParseAnchorType(string val)
    {
        // Null, empty, numeric or unknown names, and names in another letter case, all fall back
        // to Relative.
        return (!string.IsNullOrEmpty(val) && Enum.IsDefined(typeof(AnchorType), val))
             ? (AnchorType)Enum.Parse(typeof(AnchorType), val)
             : AnchorType.Relative;
    }
}
