using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.DragDrop
{
    /// <summary>
    /// Asked on every drag feedback: listeners say whether the pointer is over a drop target and at
    /// which zoom the preview is shown there.
    /// </summary>
    public class DraggingEventArgs : EventArgs
    {
        public DraggingEventArgs(DragDropEffects dragDropEffect)
        {
            DragDropEffect = dragDropEffect;
            Zoom = 1f;
        }

        public DragDropEffects DragDropEffect { get; private set; }
        public bool CanDrop { get; set; }
        public float Zoom { get; set; }
    }

    internal class DropEventArgs : EventArgs
    {
        private readonly TrialShapeControl shapeControl;
        private readonly Point dropPosition;

        public DropEventArgs(TrialShapeControl shapeControl, Point dropPosition)
        {
            this.shapeControl = shapeControl;
            this.dropPosition = dropPosition;
        }

        public TrialShapeControl GetShapeControl()
        {
            return shapeControl;
        }

        /// <summary>
        /// The drop point in screen coordinates.
        /// </summary>
        public Point GetDropPosition()
        {
            return dropPosition;
        }
    }

    internal static class DragDropFix
    {
        public static DragDropEffects DoDragDrop(Control control, DataObject data, DragDropEffects allowedEffects)
        {
            return control.DoDragDrop(data, allowedEffects);
        }
    }
}
