/*
 * Exposes a logger, a PowerPoint Shapes collection and a selected ShapeRange, shape helpers, and a
 * read-write SmartResizeEnabled switch.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface IApp
    {
        ILogger Logger
        {
            get;
        }

        Shapes Shapes
        {
            get;
        }

        ShapeRange SelectedShapes
        {
            get;
        }

        IShapeUtils ShapeUtils
        {
            get;
        }

        bool SmartResizeEnabled
        {
            get;
            set;
        }
    }
}
