/*
 * Keeps the task pane's view in step with one shape library and runs the library's requests.
 * SetLibrary builds one control per root category and subscribes to the library's events while
 * holding its SyncRoot. The event handlers pass their work to ControlUtils.ExecuteThreadSafeAsync,
 * and that work rebuilds controls and calls PerformLayout. ShouldRelayout then stacks the visible
 * root controls from the top and reads the same lock. SetWork sets the busy flag and shows the
 * status text, starts a request, and clears both in the request's callbacks. Mouse handlers turn
 * presses into drag, double-click or menu requests, and the category menu and the rename box both
 * start requests through SetWork.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls
{
    /// <summary>
    /// The library viewer: one CategoryControl per root category, stacked vertically, with shape
    /// tiles inside. It owns the shape and category menus and the rename box, asks for drags and
    /// double-clicks, and while a request runs shows its status and counts as busy.
    /// </summary>
    internal sealed class BusyIndicator : ItemPanel
    {
        /// <summary>
        /// Left and right are 2, top and bottom are 7; at a client width of 200, the empty-library
        /// label starts at (2, 7) and is 196 wide.
        /// </summary>
        private static readonly Padding emptyMargin = new Padding(2, 7, 2, 7);

        private readonly IShapeCanvas canvas;
        private readonly ShapeContextMenu shapeMenu;
        private readonly ContextMenuStrip categoryMenu = new ContextMenuStrip();
        private readonly ToolStripMenuItem addCategoryItem = new ToolStripMenuItem(Strings.AddRootCategoryMenu);
        private readonly ToolStripMenuItem addSubCategoryItem = new ToolStripMenuItem(Strings.AddSubCategoryMenu);
        private readonly ToolStripMenuItem pasteCategoryItem = new ToolStripMenuItem(Strings.PasteCategoryMenu) { ToolTipText = Strings.PasteCategoryMenuTooltip };
        private readonly ToolStripMenuItem removeCategoryItem = new ToolStripMenuItem(Strings.RemoveCategoryMenu);
        private readonly CommitTextBox renameBox = new CommitTextBox();
        private readonly ShapeLabelElement emptyLabel;
        /// <summary>
        /// Holds root categories only; a subcategory's control is reached through its parent's
        /// control, as GetCategoryControl shows.
        /// </summary>
        private readonly Dictionary<ICategory, CategoryControl> categories = new Dictionary<ICategory, CategoryControl>();

        private IShapeLibrary library;
        /// <summary>
        /// Set when the category menu opens and read by CategoryMenuItemClicked; it is null when
        /// the menu opened over empty space, where only the root-level add entry can act.
        /// </summary>
        private ICategory menuCategory;
        /// <summary>
        /// A root category that SelectCategory could not find yet; LibraryCategoryAdded selects it
        /// once its control exists.
        /// </summary>
        private ICategory pendingSelection;
        /// <summary>
        /// The tile whose name the rename box is editing; it is null while the box is hidden.
        /// </summary>
        private TrialShapeControl renamedShape;
        /// <summary>
        /// The tile under the last left press; cleared on release or once a drag is requested, so
        /// each press asks for at most one drag.
        /// </summary>
        private TrialShapeControl dragCandidate;
        private Point dragStart;
        private bool loading;
        private string statusText = string.Empty;
        /// <summary>
        /// Starts at -1, which no client width can equal, so the first layout always raises
        /// layoutChanged.
        /// </summary>
        private int layoutWidth = -1;

        private EventHandler layoutChanged;
        private EventHandler<ItemEventArgs<TrialShapeControl>> shapeDragRequested;
        private EventHandler<ItemEventArgs<TrialShapeControl>> shapeDoubleClick;
        private CancelEventHandler pasteCategoryCancelling;
        private EventHandler<ItemEventArgs<ICategory>> pasteCategoryClicked;

        public BusyIndicator(IShapeCanvas canvas)
        {
            if (canvas == null)
            {
                throw new ArgumentNullException("canvas");
            }

            this.canvas = canvas;
            TabStop = true;
            shapeMenu = new ShapeContextMenu(this);
            // The shape menu's rename entry opens the rename box over the shape that the menu was
            // shown for.
            shapeMenu.SubscribeRenameShapeClicked((s, e) => BeginRename(shapeMenu.GetSelectedShape()));

            categoryMenu.Items.AddRange(new ToolStripItem[] { addCategoryItem, addSubCategoryItem, pasteCategoryItem, removeCategoryItem });
            categoryMenu.ItemClicked += CategoryMenuItemClicked;

            emptyLabel = new ShapeLabelElement(this, canvas.GetSelector().GetTextRenderer());
            OwnedItems.Add(emptyLabel);

            renameBox.Visible = false;
            renameBox.AddTextCommitted(RenameCommitted);
            renameBox.AddCancelled((s, e) => EndRename());
            Controls.Add(renameBox);
        }

        public void AddLayoutChanged(EventHandler handler) { layoutChanged += handler; }
        public void RemoveLayoutChanged(EventHandler handler) { layoutChanged -= handler; }
        public void AddShapeDragRequested(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { shapeDragRequested += handler; }
        public void RemoveShapeDragRequested(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { shapeDragRequested -= handler; }
        public void AddShapeDoubleClick(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { shapeDoubleClick += handler; }
        public void RemoveShapeDoubleClick(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { shapeDoubleClick -= handler; }
        public void AddPasteCategoryCancelling(CancelEventHandler handler) { pasteCategoryCancelling += handler; }
        public void AddPasteCategoryClicked(EventHandler<ItemEventArgs<ICategory>> handler) { pasteCategoryClicked += handler; }

        public ShapeContextMenu GetShapeMenu()
        {
            return shapeMenu;
        }

        public IShapeLibrary GetLibrary()
        {
            return library;
        }

        /// <summary>
        /// Replaces the category controls with those of the new library, under its lock so that
        /// category events cannot interleave.
        /// </summary>
        public void SetLibrary(IShapeLibrary value)
        {
            // Returning here keeps the same library from being unsubscribed and having its
            // controls rebuilt for no reason.
            if (library == value)
            {
                return;
            }

            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    library.CategoryAdded -= LibraryCategoryAdded;
                    library.CategoryRemoved -= LibraryCategoryRemoved;
                    library.CategoryOrderChanged -= LibraryChanged;
                    library.PropertiesChanged -= LibraryChanged;
                    // Iterates a copy of the keys, because RemoveCategoryControl removes entries
                    // from the dictionary, and changing a Dictionary while enumerating it throws.
                    foreach (ICategory category in new List<ICategory>(categories.Keys))
                    {
                        RemoveCategoryControl(category);
                    }
                }
            }

            library = value;

            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    foreach (ICategory category in library.Categories)
                    {
                        AddCategoryControl(category);
                    }
                    // Subscribes only after the existing categories have controls and while still
                    // holding the lock; the added handler also checks ContainsKey, so a category
                    // cannot get two controls.
                    library.CategoryAdded += LibraryCategoryAdded;
                    library.CategoryRemoved += LibraryCategoryRemoved;
                    library.CategoryOrderChanged += LibraryChanged;
                    library.PropertiesChanged += LibraryChanged;
                }
            }

            PerformLayout();
            Invalidate();
        }

        public CategoryControl GetCategoryControl(ICategory category)
        {
            // Recursion walks up to the root and then back down; for a grandchild, the root
            // control is found first, then the child's control, then the grandchild's. The result
            // is null if any level has no control.
            if (category.ParentCategory == null)
            {
                CategoryControl control;
                return categories.TryGetValue(category, out control) ? control : null;
            }

            CategoryControl parent = GetCategoryControl(category.ParentCategory);
            return parent != null ? parent.GetCategoryControl(category) : null;
        }

        /// <summary>
        /// Expands the category and focuses its first shape. A root category whose control is not
        /// made yet is selected once its CategoryAdded event arrives.
        /// </summary>
        public void SelectCategory(ICategory category)
        {
            CategoryControl control = GetCategoryControl(category);
            // Cleared whenever the control exists, so an older pending selection is dropped as
            // soon as another category is selected.
            pendingSelection = control == null ? category : null;
            if (control != null)
            {
                control.SetExpanded(true);
                // Runs layout before focusing and scrolling, so the expanded control's new height
                // is already applied.
                PerformLayout();
                control.FocusFirstShape();
                EnsureBottomVisible(control);
                Invalidate();
            }
        }

        public bool IsBusy()
        {
            return loading;
        }

        /// <summary>
        /// Lays the viewer out again: the trial locks, and with them the page's order link, count
        /// only while it is idle.
        /// </summary>
        public void ShowLoading(bool value)
        {
            loading = value;
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Runs the request with the status shown; a failure other than an abort is reported with
        /// the failure text. A null request only ends the busy state. With wait set the call pumps
        /// messages until the request ends and returns whether it succeeded.
        /// </summary>
        public bool SetWork(IRequest request, string status, string failure, Action onSuccess, bool wait)
        {
            // The delegate starts the request with the success and failure callbacks that the
            // private overload builds.
            return SetWork(request, (ok, error) => request.ExecuteAsync(ok, error), status, failure, onSuccess, wait);
        }

        public bool SetWork<T>(IRequest<T> request, string status, string failure, Action<T> onSuccess, bool wait)
        {
            // The closure keeps the result, and the success callback stores it before calling ok,
            // so onSuccess receives the request's value.
            T result = default(T);
            return SetWork(request, (ok, error) => request.ExecuteAsync(r => { result = r; ok(); }, error), status, failure,
                () => { if (onSuccess != null) onSuccess(result); }, wait);
        }

        private bool SetWork(IRequestBase request, Action<Action, Action<Exception>> start, string status, string failure, Action onSuccess, bool wait)
        {
            statusText = status;
            // A null request clears the busy state and the wait cursor and returns true at once,
            // without starting any work.
            ShowLoading(request != null);
            UseWaitCursor = request != null;
            if (request == null)
            {
                return true;
            }

            // Shared between the waiting loop below and EndWork in the callbacks, which sets it
            // when the request ends either way.
            SynchronizedValue<bool> completed = new SynchronizedValue<bool>(false);
            bool succeeded = false;
            start(
                () => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    EndWork(completed);
                    succeeded = true;
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }),
                ex => ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    EndWork(completed);
                    if (!(ex is RequestAbortedException))
                    {
                        Dialogs.ShowErrorMessageBox(this, ex, failure);
                    }
                }));

            // Application.DoEvents processes pending messages so the queued callbacks can run;
            // other input events are also handled during the wait, so code can re-enter this
            // control.
            while (wait && !completed.Value)
            {
                Application.DoEvents();
            }
            // Without wait, the method returns true right away, before the request's outcome is
            // known.
            return !wait || succeeded;
        }

        private void EndWork(SynchronizedValue<bool> completed)
        {
            ShowLoading(false);
            UseWaitCursor = false;
            completed.Value = true;
        }

        /// <summary>
        /// Shows the shape menu over a tile, otherwise the category menu for the category under the
        /// point (or for the library alone). Nothing opens while the viewer is busy.
        /// </summary>
        private void ShowMenuAt(ContentItem item, Point location)
        {
            // A null library or a running request shows no menu at all.
            if (library == null || IsBusy())
            {
                return;
            }

            if (item is TrialShapeControl)
            {
                shapeMenu.ShowAt((TrialShapeControl)item, location);
                return;
            }

            // Climbs from the hit item to the nearest enclosing CategoryControl; a shape inside a
            // subcategory gives that subcategory.
            while (item != null && !(item is CategoryControl))
            {
                item = item.GetParent();
            }
            menuCategory = item != null ? ((CategoryControl)item).GetCategory() : null;
            addCategoryItem.Enabled = !library.IsReadOnly;
            addSubCategoryItem.Visible = removeCategoryItem.Visible = menuCategory != null;
            // Adding, removing and pasting under a category all require that the category is
            // writable, while adding a root requires that the library is.
            addSubCategoryItem.Enabled = removeCategoryItem.Enabled = pasteCategoryItem.Enabled = menuCategory != null && !menuCategory.IsReadOnly;
            // Paste shows over a category while the listeners let it (the clipboard holds a shape).
            CancelEventArgs paste = new CancelEventArgs(menuCategory == null || pasteCategoryCancelling == null);
            if (!paste.Cancel)
            {
                pasteCategoryCancelling(this, paste);
            }
            pasteCategoryItem.Visible = !paste.Cancel;
            categoryMenu.Show(this, location);
        }

        /// <summary>
        /// Puts the rename box over the tile's text and focuses it.
        /// </summary>
        private void BeginRename(TrialShapeControl control)
        {
            if (control == null)
            {
                return;
            }

            renamedShape = control;
            // Uses the canvas's shape bounds inside the tile, so the box covers the shape's text
            // rather than the whole tile.
            Rectangle bounds = canvas.ComputeShapeBounds(control.GetDisplayBounds(), control.GetShape());
            renameBox.Text = control.GetShape().Name;
            // Keeps the box at least 60 pixels wide; a 40-pixel label still gets a 60-pixel box.
            renameBox.SetBounds(bounds.X, bounds.Y, Math.Max(bounds.Width, 60), renameBox.Height);
            renameBox.Visible = true;
            renameBox.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SetLibrary(null) unsubscribes from the library and disposes every category
                // control before the menus go.
                SetLibrary(null);
                shapeMenu.Dispose();
                categoryMenu.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the visible root categories at the client width. A width change is announced
        /// first, so every category lays itself out again.
        /// </summary>
        protected override bool ShouldRelayout(Size currentClientSize, Size autoScrollMinSize)
        {
            int width = ClientSize.Width;
            if (width != layoutWidth)
            {
                // The width is recorded and announced before the controls are placed, so the
                // listeners act on the new width before this layout pass places the controls.
                layoutWidth = width;
                if (layoutChanged != null)
                {
                    layoutChanged(this, EventArgs.Empty);
                }
            }

            // Items is rebuilt on every pass, so only what is added below takes part in hit tests
            // and painting.
            Items.Clear();
            emptyLabel.SetVisible(false);
            if (library == null)
            {
                return true;
            }

            int top = 0;
            lock (library.SyncRoot)
            {
                if (library.Categories.Count == 0)
                {
                    emptyLabel.SetLabelText(library.IsReadOnly ? Strings.EmptyShapeLibraryDefault : Strings.EmptyShapeLibraryAddRootCategory);
                    emptyLabel.SetBounds(new Rectangle(emptyMargin.Left, emptyMargin.Top, width - emptyMargin.Horizontal, 0));
                    emptyLabel.SetVisible(true);
                    emptyLabel.Update();
                    Items.Add(emptyLabel);
                }

                // Follows the library's order; a category whose added event has not yet been
                // handled has no control and is skipped.
                foreach (ICategory category in library.Categories)
                {
                    CategoryControl control;
                    if (categories.TryGetValue(category, out control))
                    {
                        control.SetBounds(new Rectangle(0, top, width, control.GetHeight()));
                        control.Update();
                        if (control.IsEffectivelyVisible())
                        {
                            Items.Add(control);
                            // Each visible control starts at the bottom of the previous one;
                            // heights 40 and 60 give tops 0 and 40, and the next control starts at
                            // 100.
                            top = control.Bounds.Bottom;
                        }
                    }
                }
            }
            return true;
        }

        public override void PaintItems(PaintEventArgs e)
        {
            // The overlay is painted first, then the empty label, then the category controls over
            // both.
            canvas.GetPainter().PaintOverlay(e.ClipRectangle, e);
            emptyLabel.Paint(e);
            base.PaintItems(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The status text is drawn after the base painting, centred at the bottom, and only
            // while a request runs.
            if (loading && !string.IsNullOrEmpty(statusText))
            {
                TextRenderer.DrawText(e.Graphics, statusText, Font, ClientRectangle, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.WordBreak);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragCandidate = e.Button == MouseButtons.Left ? ItemAt(e.Location) as TrialShapeControl : null;
            dragStart = e.Location;
        }

        /// <summary>
        /// A left drag that leaves the system drag rectangle around the press asks for a shape drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The threshold is half the system drag size in each direction; with a 4 by 4 drag
            // size, a move of 3 pixels starts the drag.
            if (dragCandidate != null && e.Button == MouseButtons.Left &&
                (Math.Abs(e.X - dragStart.X) > SystemInformation.DragSize.Width / 2 || Math.Abs(e.Y - dragStart.Y) > SystemInformation.DragSize.Height / 2))
            {
                TrialShapeControl control = dragCandidate;
                // Cleared before raising the event, so further moves during the same press do not
                // ask again.
                dragCandidate = null;
                Raise(shapeDragRequested, control);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragCandidate = null;
            if (e.Button == MouseButtons.Right)
            {
                ShowMenuAt(ItemAt(e.Location), e.Location);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TrialShapeControl control = ItemAt(e.Location) as TrialShapeControl;
            if (control != null && e.Button == MouseButtons.Left)
            {
                Raise(shapeDoubleClick, control);
            }
        }

        /// <summary>
        /// Asks for the tile's shape to be put on the slide, as a double-click does; false without a
        /// tile.
        /// </summary>
        public bool RaiseShapeDoubleClick(TrialShapeControl control)
        {
            if (control != null)
            {
                Raise(shapeDoubleClick, control);
            }
            return control != null;
        }

        /// <summary>
        /// Whether any shape of the library lies beyond the trial limits.
        /// </summary>
        public bool HasLockedShapes()
        {
            return library != null && categories.Values.Any(HasLockedShapes);
        }

        private static bool HasLockedShapes(CategoryControl control)
        {
            ICategory category = control.GetCategory();
            lock (category.SyncRoot)
            {
                // A shape counts as locked only if its tile exists and is not available;
                // subcategories are checked recursively through their own controls.
                return category.Shapes.Any(shape => control.GetShapeControl(shape) != null && !control.GetShapeControl(shape).IsAvailable()) ||
                    category.Categories.Any(child => control.GetCategoryControl(child) != null && HasLockedShapes(control.GetCategoryControl(child)));
            }
        }

        private void Raise(EventHandler<ItemEventArgs<TrialShapeControl>> handler, TrialShapeControl control)
        {
            if (handler != null)
            {
                handler(this, new ItemEventArgs<TrialShapeControl>(control));
            }
        }

        private ContentItem ItemAt(Point location)
        {
            // AutoScrollPosition is negative when the view is scrolled, so subtracting it converts
            // to content coordinates; scrolled down by 100, a click at y 20 tests y 120.
            return GetChildAt(new Point(location.X - AutoScrollPosition.X, location.Y - AutoScrollPosition.Y));
        }

        private void AddCategoryControl(ICategory category)
        {
            CategoryControl control = new CategoryControl(this, category, canvas.GetSelector());
            // Dictionary.Add throws on a duplicate key, which is why the added handler checks
            // ContainsKey first.
            categories.Add(category, control);
            OwnedItems.Add(control);
            RaiseItemActivated(control);
        }

        private void RemoveCategoryControl(ICategory category)
        {
            CategoryControl control;
            if (categories.TryGetValue(category, out control))
            {
                // The control is announced as left, taken out of both collections, announced as
                // removed, and only then disposed.
                RaiseItemLeft(control);
                categories.Remove(category);
                OwnedItems.Remove(control);
                RaiseItemRemoved(control);
                control.Dispose();
            }
        }

        private void LibraryCategoryAdded(object sender, ItemEventArgs<ICategory> e)
        {
            // The work runs inside ControlUtils.ExecuteThreadSafeAsync rather than directly in the
            // library's event, and a category that already has a control is not added again.
            ControlUtils.ExecuteThreadSafeAsync(this, () =>
            {
                if (!categories.ContainsKey(e.Item))
                {
                    AddCategoryControl(e.Item);
                }
                PerformLayout();
                Invalidate();
                // Completes a SelectCategory call that came before the category's control existed.
                if (pendingSelection == e.Item)
                {
                    SelectCategory(e.Item);
                }
            });
        }

        private void LibraryCategoryRemoved(object sender, ItemEventArgs<ICategory> e)
        {
            ControlUtils.ExecuteThreadSafeAsync(this, () =>
            {
                RemoveCategoryControl(e.Item);
                PerformLayout();
                Invalidate();
            });
        }

        private void LibraryChanged(object sender, EventArgs e)
        {
            ControlUtils.ExecuteThreadSafeAsync(this, () =>
            {
                PerformLayout();
                Invalidate();
            });
        }

        /// <summary>
        /// Adds a root or a sub category with the default name, asks for a paste into the category, or
        /// removes the category after the user confirms.
        /// </summary>
        private void CategoryMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Closes the menu before any confirmation dialog or request starts.
            categoryMenu.Close();
            if (e.ClickedItem == addCategoryItem)
            {
                // SetWork does not wait here; the new category's control appears when the library
                // raises CategoryAdded.
                SetWork(library.AddCategory(Strings.CategoryDefaultName), Strings.AddCategoryStatus, Strings.AddCategoryFailure, null, false);
            }
            else if (e.ClickedItem == addSubCategoryItem)
            {
                SetWork(menuCategory.AddCategory(Strings.SubCategoryDefaultName), Strings.AddCategoryStatus, Strings.AddCategoryFailure, null, false);
            }
            else if (e.ClickedItem == pasteCategoryItem && pasteCategoryClicked != null)
            {
                pasteCategoryClicked(this, new ItemEventArgs<ICategory>(menuCategory));
            }
            else if (e.ClickedItem == removeCategoryItem &&
                Dialogs.ShowQuestionMessageBox(this, Strings.RemoveCategoryConfirmation, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // A subcategory is removed through its parent, and a root category through the
                // library.
                IRequest<bool> request = menuCategory.ParentCategory != null ?
                    menuCategory.ParentCategory.RemoveCategory(menuCategory) :
                    library.RemoveCategory(menuCategory);
                SetWork(request, Strings.RemoveCategoryStatus, Strings.RemoveCategoryFailure, null, false);
            }
        }

        private void RenameCommitted(object sender, MessageEventArgs e)
        {
            TrialShapeControl control = renamedShape;
            // EndRename clears renamedShape, so the tile is copied to a local variable first.
            EndRename();
            // An unchanged name sends no request.
            if (control != null && e.GetMessage() != control.GetShape().Name)
            {
                SetWork(control.GetShape().SetProperty(ShapeProperty.Name, e.GetMessage()), Strings.UpdateShapeStatus, Strings.UpdateShapeFailure, null, false);
            }
        }

        private void EndRename()
        {
            renamedShape = null;
            renameBox.Visible = false;
            // Focus returns to the viewer so keyboard input continues there after the box hides.
            Focus();
        }
    }
}
