/*
 * Per-edge anchor settings for a shape, with one ShapeAnchor for each of top, bottom, left and
 * right. Relative is the enum's first member, so a new instance is all Relative and IsDefault is
 * true; IsDefault turns false once any edge is Absolute or None.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.SmartResize
{
    public enum ShapeAnchor
    {
        Relative, Absolute, None
    }

    public class ShapeAnchors
    {
        public ShapeAnchor Top
        {
            get;
            set;
        }

        public ShapeAnchor Bottom
        {
            get;
            set;
        }

        public ShapeAnchor Left
        {
            get;
            set;
        }

        public ShapeAnchor Right
        {
            get;
            set;
        }

        public bool IsDefault
        {
            get
            {
                return Top == ShapeAnchor.Relative &&
                       Bottom == ShapeAnchor.Relative &&
                       Left == ShapeAnchor.Relative &&
                       Right == ShapeAnchor.Relative;
            }
        }
    }
}
