/*
 * Three anchoring modes: absolute, relative, or no anchor at all.
 */
namespace Lantevex.QuataTor.App.StencilManager.SmartResize
{
    internal enum AnchorType {
        Absolute,
        Relative,
        None,
    }
}
