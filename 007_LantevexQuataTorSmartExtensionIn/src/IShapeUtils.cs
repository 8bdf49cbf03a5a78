/*
 * PowerPoint shape helpers: a name for a shape range, reading and writing a shape's text, and
 * getting or setting its rotated bounds as a RectangleF.
 */
using System.Drawing;
using Microsoft.Office.Interop.PowerPoint;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface IShapeUtils
    {
        string GetName(ShapeRange shapeRange);        
        string GetText(Shape shape);
        void SetText(Shape shape, string text);
        RectangleF GetRotatedBounds(Shape shape);
        void SetRotatedBounds(Shape shape, RectangleF rotatedBounds);
    }
}
