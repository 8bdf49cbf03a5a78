using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls
{
    /// <summary>
    /// Filled by the host with the selected slide shape: its clipboard data, screenshot, position and name.
    /// </summary>
    public class ShapeDataRequestedEventArgs : EventArgs
    {
        public Stream Data { get; set; }
        public string DataFormat { get; set; }
        public Image Screenshot { get; set; }
        public PointF? Position { get; set; }
        public string Name { get; set; }
    }

    public class ShapesDataRequestedEventArgs : EventArgs
    {
        private readonly List<ShapeDataRequestedEventArgs> items = new List<ShapeDataRequestedEventArgs>();

        public List<ShapeDataRequestedEventArgs> Items { get { return items; } }
    }

    public class ShapeDoubleClickEventArgs : EventArgs
    {
        public ShapeDoubleClickEventArgs(IShape shape, bool isAvailable)
        {
            Shape = shape;
            IsAvailable = isAvailable;
        }

        public IShape Shape { get; private set; }
        public bool IsAvailable { get; private set; }
    }

    public class ShapeDropEventArgs : ShapeDoubleClickEventArgs
    {
        public ShapeDropEventArgs(IShape shape, Point dropPosition, bool isAvailable)
            : base(shape, isAvailable)
        {
            DropPosition = dropPosition;
        }

        public Point DropPosition { get; private set; }
    }

    /// <summary>
    /// Source and destination of a paste: a library, a category or a shape.
    /// </summary>
    public class PasteShapeLibraryItemEventArgs : EventArgs
    {
        public PasteShapeLibraryItemEventArgs(object source, object destination)
        {
            Source = source;
            Destination = destination;
        }

        public object Source { get; private set; }
        public object Destination { get; private set; }
    }

    /// <summary>
    /// Lets listeners replace the zoom of the drag preview.
    /// </summary>
    public class DragStartEventArgs : EventArgs
    {
        public DragStartEventArgs(float defaultZoom)
        {
            DefaultZoom = defaultZoom;
        }

        public float DefaultZoom { get; set; }
    }
}
