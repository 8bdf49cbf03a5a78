using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.DragDrop;

/// <summary>
/// Drives dragging of shapes out of the shape library with a floating preview window.
/// </summary>
internal sealed class DragController {

    /// <summary>
    /// Occurs when drag is started.
    /// </summary>
    private event EventHandler<DragStartEventArgs> DragStart;

    /// <summary>
    /// Occurs when mouse cursor is dragging.
    /// </summary>
    private event EventHandler<DraggingEventArgs> Dragging;

    /// <summary>
    /// Occurs when drag has been dropped and left the bounds of our ShapeLibrary control.
    /// </summary>
    private event EventHandler<DropEventArgs> Dropped;

    /// <summary>
    /// Occurs when drag operation has ended.
    /// </summary>
    private event EventHandler DragEnd;

    /// <summary>
    /// The floating windows which is displayed while the drag is occuring.
    /// </summary>
    DragForm dragForm;

    /// <summary>
    /// Flag representing whether the dragging process is ongoing.
    /// </summary>
    bool dragging = false;

    /// <summary>
    /// Flags whether the shape can be dropped at the current cursor position.
    /// </summary>
    bool canDrop;

    /// <summary>
    /// Flags that the drag has been dropped off our control.
    /// </summary>
    bool dropping;

    /// <summary>
    /// Stores a point where drop occurs.
    /// </summary>
    Point dropLocation;

    /// <summary>
    /// The shape control which is being dragged.
    /// </summary>
    TrialShapeControl draggedControl;

    /// <summary>
    /// Default zoom level for dragged image.
    /// </summary>
    private float defaultZoom = 1f;

    /// <summary>
    /// Initializes the DragController class.
    /// </summary>
    public DragController() {

    }

    /// <summary>
    /// Subscribes a handler to the drag start notification.
    /// </summary>
    public void AddDragStartedHandler(EventHandler<DragStartEventArgs> handler) {
        DragStart += handler;
    }

    /// <summary>
    /// Unsubscribes a handler from the drag start notification.
    /// </summary>
    public void RemoveDragStartedHandler(EventHandler<DragStartEventArgs> handler) {
        DragStart -= handler;
    }

    /// <summary>
    /// Subscribes a handler to the dragging notification.
    /// </summary>
    public void AddDraggingHandler(EventHandler<DraggingEventArgs> handler) {
        Dragging += handler;
    }

    /// <summary>
    /// Unsubscribes a handler from the dragging notification.
    /// </summary>
    public void RemoveDraggingHandler(EventHandler<DraggingEventArgs> handler) {
        Dragging -= handler;
    }

    /// <summary>
    /// Subscribes a handler to the drop notification.
    /// </summary>
    public void AddDroppedHandler(EventHandler<DropEventArgs> handler) {
        Dropped += handler;
    }

    /// <summary>
    /// Unsubscribes a handler from the drop notification.
    /// </summary>
    public void RemoveDroppedHandler(EventHandler<DropEventArgs> handler) {
        Dropped -= handler;
    }

    /// <summary>
    /// Subscribes a handler to the drag end notification.
    /// </summary>
    public void AddDragEndedHandler(EventHandler handler) {
        DragEnd += handler;
    }

    /// <summary>
    /// Unsubscribes a handler from the drag end notification.
    /// </summary>
    public void RemoveDragEndedHandler(EventHandler handler) {
        DragEnd -= handler;
    }

    /// <summary>
    /// Starts dragging the shape of the given control and returns when the drag operation is over.
    /// </summary>
    /// <param name="control">The shape control to drag.</param>
    public void BeginDrag(TrialShapeControl control) {
        if (control == null) {
            throw new ArgumentNullException(nameof(control));
        }

        // Re-entrant calls are ignored while a drag is running, since the DoDragDrop below blocks
        // until the drag finishes.
        if (this.dragging) {
            return;
        }

        this.draggedControl = control;
        this.dragging = true;
        this.canDrop = false;

        // Handlers may replace the 1.0 default zoom; the value they leave is used whenever the
        // pointer is not over a valid drop target.
        DragStartEventArgs startArgs = new DragStartEventArgs(1f);
        RaiseDragStarted(startArgs);
        this.defaultZoom = startArgs.DefaultZoom;
        this.dropping = false;

        try {
            using (DragForm form = new DragForm()) {
                this.dragForm = form;
                control.GetShape().PropertiesChanged += OnPropertiesChanged;
                try {
                    // Image, zoom and opacity are applied as one update so the preview is not
                    // redrawn three times.
                    this.dragForm.SuspendUpdateForm();
                    try {
                        this.dragForm.Image = control.GetShape().PreviewImage;
                        this.dragForm.Zoom = this.defaultZoom;
                        // 0.23 opacity marks "cannot drop here"; OnGiveFeedback switches to 0.8
                        // over a valid target.
                        this.dragForm.ImageOpacity = 0.23f;
                    }
                    finally {
                        this.dragForm.ResumeUpdateForm();
                    }

                    Logger.Verbose("Drag of shape '{0}' started.", ((Lantevex.QuataTor.Common.Utilities.INamed)control.GetShape()).Name);

                    // These handlers are attached only for the duration of the blocking DoDragDrop
                    // call and removed in the finally, even if it throws.
                    control.GetParentControl().GiveFeedback += OnGiveFeedback;
                    control.GetParentControl().QueryContinueDrag += OnQueryContinueDrag;
                    try {
                        // The data object carries only a format name; the shape itself is handed
                        // over through the Dropped event instead.
                        DragDropFix.DoDragDrop(control.GetParentControl(), new DataObject("QuataTorShape", null), DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move);
                    }
                    finally {
                        control.GetParentControl().GiveFeedback -= OnGiveFeedback;
                        control.GetParentControl().QueryContinueDrag -= OnQueryContinueDrag;
                    }

                    Logger.Verbose("Drag of shape '{0}' ended{1}.", ((Lantevex.QuataTor.Common.Utilities.INamed)control.GetShape()).Name, this.dropping ? string.Empty : " without drop");
                }
                finally {
                    // Cleanup runs before the form's using block disposes it, and DragEnd is
                    // raised before Dropped below.
                    control.GetShape().PropertiesChanged -= OnPropertiesChanged;
                    this.dragging = false;
                    this.dragForm.Hide();
                    RaiseDragEnded();
                    this.draggedControl = null;
                }
            }
        }
        catch (Exception ex) {
            // Failures are logged rather than rethrown, so a recorded drop is still reported
            // afterwards.
            Logger.Error("Exception occured while dragging shape '{0}'.", ex, ((Lantevex.QuataTor.Common.Utilities.INamed)control.GetShape()).Name);
        }

        // The drop is reported only after the drag has fully ended and the preview is hidden.
        if (this.dropping) {
            RaiseDropped(control, this.dropLocation);
        }

        // Cleared so a late OnPropertiesChanged callback sees no form and does nothing.
        this.dragForm = null;
    }

    /// <summary>
    /// Raises DragStart event.
    /// </summary>
    /// <param name="e"></param>
    protected void RaiseDragStarted(DragStartEventArgs e) {
        if (DragStart != null) {
            DragStart(this, e);
        }
    }

    /// <summary>
    /// Raises the Dragging event.
    /// </summary>
    /// <param name="e"></param>
    protected void RaiseDragging(DraggingEventArgs e) {
        if (Dragging != null) {
            Dragging(this, e);
        }
    }

    /// <summary>
    /// Raises the DragEnd event.
    /// </summary>
    protected void RaiseDragEnded() {
        if (DragEnd != null) {
            DragEnd(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raises the Dropped event.
    /// </summary>
    /// <param name="control"></param>
    /// <param name="position"></param>
    protected void RaiseDropped(TrialShapeControl control, Point position) {
        if (Dropped != null) {
            Dropped(this, new DropEventArgs(control, position));
        }
    }

    /// <summary>
    /// Moves the floating window with the cursor position.
    /// </summary>
    private void UpdateFloatingWindowPosition() {

        if (dragForm != null) {

            Point cursorPos = Cursor.Position;
            // Centres the preview on the cursor, e.g. a 100x60 form at cursor (500,300) sits at
            // (450,270).
            dragForm.Location = new Point(cursorPos.X - (dragForm.Width / 2), cursorPos.Y - (dragForm.Height / 2));
        }
    }

    /// <summary>
    /// Event occurs repeatedly while the drag is in progress and updates the floating window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e) {

        // If we are in the middle of dragging.
        if (this.dragging == true) {
            // Exceptions here are logged because they would otherwise surface inside the system
            // drag loop.
            try {
                DraggingEventArgs dragArgs = new DraggingEventArgs(e.Effect);
                RaiseDragging(dragArgs);
                // The handler's CanDrop decides whether the next Drop is intercepted in
                // OnQueryContinueDrag.
                this.canDrop = dragArgs.CanDrop;

                dragForm.SuspendUpdateForm();
                try {
                    if (dragArgs.CanDrop) {
                        // Over a valid target the handler's zoom is shown, so the preview can
                        // match the size the shape would have there.
                        dragForm.Zoom = dragArgs.Zoom;
                        dragForm.ImageOpacity = 0.8f;
                    }
                    else {
                        dragForm.Zoom = this.defaultZoom;
                        dragForm.ImageOpacity = 0.23f;
                    }
                }
                finally {
                    dragForm.ResumeUpdateForm();
                }
                UpdateFloatingWindowPosition();
                // The form first becomes visible here, on the first feedback call, after it has
                // been positioned.
                dragForm.Show();
            }
            catch (Exception ex) {
                Logger.Error("Exception occured while updating drag state.", ex);
            }
        }
    }

    /// <summary>
    /// Event occurs each time drag moves the cursor.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {

        // A drop over a valid target cancels the system drop; the drop is reported by this class instead.
        if (e.Action == DragAction.Drop && this.canDrop) {
            // Cancelling stops the system from completing its own drop; BeginDrag reports the drop
            // through Dropped after DoDragDrop returns.
            e.Action = DragAction.Cancel;
            this.dropping = true;
            // Captured in screen coordinates at the moment of release.
            this.dropLocation = Cursor.Position;
        }
        else {
            if (this.dragging == true) {
                try {
                    UpdateFloatingWindowPosition();
                }
                catch (Exception ex) {
                    Logger.Error("Exception occured while querying continue drag state.", ex);
                }
            }
        }
    }

    /// <summary>
    /// Event occurs when property for our filled shape is changed. Such as LineThicknessLevel for example.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPropertiesChanged(object sender, PropertiesChangedEventArgs<ShapeProperty> e) {
        if (this.dragForm != null) {
            if (e.Properties.Contains(ShapeProperty.Preview)) {
                if (sender is IShape shape) {
                    Control parent = this.draggedControl.GetParentControl();
                    if (parent != null) {
                        // The preview may change on another thread, so the update is marshalled to
                        // the parent's thread and checked again there, since the drag may have
                        // ended meanwhile.
                        ControlUtils.ExecuteThreadSafeAsync(parent, () => {
                            if (this.dragForm != null && this.dragging) {
                                this.dragForm.Image = shape.PreviewImage;
                            }
                        });
                    }
                }
            }
        }
    }
}
