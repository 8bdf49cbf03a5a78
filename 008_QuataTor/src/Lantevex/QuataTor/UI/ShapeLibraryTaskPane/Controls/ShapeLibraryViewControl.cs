/*
 * Wraps a BusyIndicator viewer that fills the control, with an order link docked below it. The
 * constructor wires the viewer's shape context menu. Each Cancelling hook asks the host through a
 * stored CancelEventHandler via Cancelled, and each Clicked hook turns the selected tile's shape
 * into a model request. Every model change runs through viewer.SetWork with a status text and a
 * failure text. Slide shape data comes from the host through the data-requested handlers, and the
 * clipboard is found by walking up to the hosting ShapeLibraryTaskPane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls
{
    /// <summary>
    /// A task pane page's content: the library viewer and, while shapes are trial-locked, the order
    /// link. It turns the viewer's menu commands into model calls and asks the pane, through its
    /// events, for slide shapes and for vetoes.
    /// </summary>
    internal sealed class ShapeLibraryViewControl : UserControl
    {
        private readonly BusyIndicator viewer;
        private readonly KryptonLinkLabel orderLink = new KryptonLinkLabel();
        /// <summary>
        /// Set by the host; while false, Add to slide is cancelled without asking
        /// enablingAddShapeToSlide.
        /// </summary>
        private bool canAddShapeToSlide;

        /// <summary>
        /// The handler fields are multicast lists edited by the Add and Remove methods. They are
        /// null while empty, which Cancelled treats as no veto and the data requests treat as no
        /// data.
        /// </summary>
        private CancelEventHandler enablingAddOrUpdateShape;
        private CancelEventHandler showingAddShapes;
        private CancelEventHandler enablingAddShapeToSlide;
        private CancelEventHandler pasteShapeRequesting;
        private EventHandler<ShapeDataRequestedEventArgs> shapeDataRequested;
        private EventHandler<ShapesDataRequestedEventArgs> shapesDataRequested;
        private EventHandler<PasteShapeLibraryItemEventArgs> pasteStarting;
        private EventHandler<PasteShapeLibraryItemEventArgs> pasteCompleted;
        private EventHandler<ItemRequestedEventArgs<string>> pasteShapeDataRequested;
        private EventHandler orderLinkClick;

        public ShapeLibraryViewControl(IShapeCanvas canvas)
        {
            viewer = new BusyIndicator(canvas);
            viewer.Dock = DockStyle.Fill;
            orderLink.Dock = DockStyle.Bottom;
            orderLink.Values.Text = Strings.BuyButtonTooltip;
            orderLink.Visible = false;
            orderLink.LinkClicked += (s, e) => { if (orderLinkClick != null) orderLinkClick(this, EventArgs.Empty); };
            Controls.Add(viewer);
            Controls.Add(orderLink);
            // Re-evaluated on every viewer layout, so the link follows locked shapes only when the
            // viewer lays out again.
            viewer.Layout += (s, e) => orderLink.Visible = viewer.HasLockedShapes();

            ShapeContextMenu menu = viewer.GetShapeMenu();
            // Adding and updating a shape share the same host veto.
            menu.SubscribeAddShapeCancelling((s, e) => e.Cancel = Cancelled(enablingAddOrUpdateShape));
            menu.SubscribeUpdateShapeCancelling((s, e) => e.Cancel = Cancelled(enablingAddOrUpdateShape));
            menu.SubscribeAddShapesCancelling((s, e) => e.Cancel = Cancelled(showingAddShapes));
            // Short-circuits: when canAddShapeToSlide is false, the host handlers are not called.
            menu.SubscribeAddToSlideCancelling((s, e) => e.Cancel = !canAddShapeToSlide || Cancelled(enablingAddShapeToSlide));
            // Cancels when the control is not yet inside a pane, where GetClipboard returns null,
            // or when the clipboard holds no shape.
            menu.SubscribePasteShapeCancelling((s, e) => e.Cancel = GetClipboard() == null || !GetClipboard().ContainsShape());
            menu.SubscribePasteTargetCancelling((s, e) => e.Cancel = Cancelled(pasteShapeRequesting));
            // false adds only the slide's selected shape; the Add shapes item below passes true to
            // add each selected one.
            menu.SubscribeAddShapeClicked((s, e) => AddShapes(menu.GetSelectedShape().GetShape().Category, false));
            menu.SubscribeAddShapesClicked((s, e) => AddShapes(menu.GetSelectedShape().GetShape().Category, true));
            menu.SubscribeUpdateShapeClicked((s, e) => UpdateShape(menu.GetSelectedShape().GetShape()));
            // Add to slide reuses the double-click path for the selected tile.
            menu.SubscribeAddToSlideClicked((s, e) => viewer.RaiseShapeDoubleClick(menu.GetSelectedShape()));
            // true marks the entry as a cut, so Paste later moves the shape and clears the
            // clipboard.
            menu.SubscribeCutShapeClicked((s, e) => GetClipboard().SetShape(menu.GetSelectedShape().GetShape(), true));
            menu.SubscribeCopyShapeClicked((s, e) => GetClipboard().SetShape(menu.GetSelectedShape().GetShape(), false));
            menu.SubscribePasteShapeClicked((s, e) => Paste(menu.GetSelectedShape().GetShape().Category));
            menu.SubscribeRemoveShapeClicked((s, e) => RemoveShape(menu.GetSelectedShape().GetShape()));
            menu.SubscribeShapeSettingsClicked((s, e) => ShowShapeSettings(menu.GetSelectedShape().GetShape()));
            // Pasting onto a category needs a shape on the clipboard and no host veto; the target
            // is the event's category.
            viewer.AddPasteCategoryCancelling((s, e) => e.Cancel = GetClipboard() == null || !GetClipboard().ContainsShape() || Cancelled(pasteShapeRequesting));
            viewer.AddPasteCategoryClicked((s, e) => Paste(e.Item));
        }

        public IShapeLibrary GetShapeLibrary() { return viewer.GetLibrary(); }
        public void SetShapeLibrary(IShapeLibrary library) { viewer.SetLibrary(library); }
        public void SetCanAddShapeToSlide(bool value) { canAddShapeToSlide = value; }
        public BusyIndicator GetViewer() { return viewer; }
        public void SetSearchText(string text) { viewer.SetFilter(text); }
        public void SelectCategory(ICategory category) { viewer.SelectCategory(category); }

        public void AddEnablingAddOrUpdateShapeHandler(CancelEventHandler handler) { enablingAddOrUpdateShape += handler; }
        public void RemoveEnablingAddOrUpdateShapeHandler(CancelEventHandler handler) { enablingAddOrUpdateShape -= handler; }
        public void AddShowingAddShapesHandler(CancelEventHandler handler) { showingAddShapes += handler; }
        public void RemoveShowingAddShapesHandler(CancelEventHandler handler) { showingAddShapes -= handler; }
        public void AddEnablingAddShapeToSlideHandler(CancelEventHandler handler) { enablingAddShapeToSlide += handler; }
        public void RemoveEnablingAddShapeToSlideHandler(CancelEventHandler handler) { enablingAddShapeToSlide -= handler; }
        public void AddPasteShapeRequestingHandler(CancelEventHandler handler) { pasteShapeRequesting += handler; }
        public void RemovePasteShapeRequestingHandler(CancelEventHandler handler) { pasteShapeRequesting -= handler; }
        public void AddShapeDataRequestedHandler(EventHandler<ShapeDataRequestedEventArgs> handler) { shapeDataRequested += handler; }
        public void RemoveShapeDataRequestedHandler(EventHandler<ShapeDataRequestedEventArgs> handler) { shapeDataRequested -= handler; }
        public void AddShapesDataRequestedHandler(EventHandler<ShapesDataRequestedEventArgs> handler) { shapesDataRequested += handler; }
        public void RemoveShapesDataRequestedHandler(EventHandler<ShapesDataRequestedEventArgs> handler) { shapesDataRequested -= handler; }
        public void AddShapeDragRequestedHandler(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { viewer.AddShapeDragRequested(handler); }
        public void RemoveShapeDragRequestedHandler(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { viewer.RemoveShapeDragRequested(handler); }
        public void AddShapeDoubleClickHandler(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { viewer.AddShapeDoubleClick(handler); }
        public void RemoveShapeDoubleClickHandler(EventHandler<ItemEventArgs<TrialShapeControl>> handler) { viewer.RemoveShapeDoubleClick(handler); }
        public void AddOrderLinkClickHandler(EventHandler handler) { orderLinkClick += handler; }
        public void RemoveOrderLinkClickHandler(EventHandler handler) { orderLinkClick -= handler; }
        public void AddPasteStartingHandler(EventHandler<PasteShapeLibraryItemEventArgs> handler) { pasteStarting += handler; }
        public void AddPasteCompletedHandler(EventHandler<PasteShapeLibraryItemEventArgs> handler) { pasteCompleted += handler; }
        public void AddPasteShapeDataRequestedHandler(EventHandler<ItemRequestedEventArgs<string>> handler) { pasteShapeDataRequested += handler; }
        public void RemovePasteShapeDataRequestedHandler(EventHandler<ItemRequestedEventArgs<string>> handler) { pasteShapeDataRequested -= handler; }

        /// <summary>
        /// Adds the selected slide shape into the focused category, or each selected shape when the
        /// pane lets several be added (Shift with several shapes selected).
        /// </summary>
        public void AddShape()
        {
            // A host veto here means there is nothing to add, so the user is told to select a
            // shape.
            if (Cancelled(enablingAddOrUpdateShape))
            {
                Dialogs.ShowInfoMessageBox(this, Strings.ShapeSelectionRequired);
                return;
            }
            // With no showingAddShapes handler, Cancelled returns false, so each selected shape is
            // requested; a veto narrows this to the single selected shape.
            AddShapes(SelectedCategory(), !Cancelled(showingAddShapes));
        }

        public bool AddSelectedShape()
        {
            // The cast yields null when the last active child is not a tile; the result is
            // whatever RaiseShapeDoubleClick reports.
            return viewer.RaiseShapeDoubleClick(viewer.GetLastActiveChild() as TrialShapeControl);
        }

        public void Run(string status, string failure, IRequest request, bool wait)
        {
            viewer.SetWork(request, status, failure, null, wait);
        }

        public bool UpdateProperties(Dictionary<ShapeLibraryProperty, object> properties)
        {
            // Requires a library to be set. The request runs with wait set to true, and SetWork's
            // result is returned.
            return viewer.SetWork(GetShapeLibrary().SetProperties(properties), Strings.UpdateShapeLibraryStatus, Strings.UpdateShapeLibraryFailure, null, true);
        }

        /// <summary>
        /// Imports what the user picks: shape library archives through the library, a PMST file
        /// through the presentation reader, and pictures through the picture reader into the focused
        /// category.
        /// </summary>
        public void ImportShapes(Func<string, IImportReader> storyboardPptFileReaderFactory, Func<IEnumerable<string>, IImportReader> imageFileReaderFactory)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Strings.ImportShapesDialogTitle;
                dialog.Multiselect = true;
                // Each string must already be a description|pattern pair. The first entry, all
                // supported files, is the one preselected.
                dialog.Filter = string.Join("|", Strings.DialogFilterAllSupportedFiles, Strings.DialogFilterShapeFiles, Strings.DialogFilterGraphicFiles, Strings.DialogFilterAllFiles);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                List<string> pictures = new List<string>();
                foreach (string file in dialog.FileNames)
                {
                    // Lowercased so that ".SBSX" and ".sbsx" take the same branch.
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension == ".sbsx")
                    {
                        // Copied to a local so each queued request keeps its own file path.
                        string path = file;
                        // Each archive gets its own waiting SetWork. The file is opened inside the
                        // request and closed once the import returns.
                        viewer.SetWork(new Request<ICategory>(() =>
                        {
                            using (Stream stream = File.OpenRead(path))
                            {
                                return GetShapeLibrary().ImportShapesFile(stream, null, null, false).Execute();
                            }
                        }, null), Strings.ImportShapesStatus, Strings.ImportFileFailure, null, true);
                    }
                    else if (extension == ".pmst")
                    {
                        // Each presentation file is imported on its own, with a fresh reader.
                        Import(storyboardPptFileReaderFactory(file), Strings.ImportShapesStatus, Strings.ImportFileFailure);
                    }
                    else
                    {
                        // Any other extension, including unknown ones, is treated as a picture.
                        // All pictures then go to one reader in a single import.
                        pictures.Add(file);
                    }
                }

                if (pictures.Count > 0)
                {
                    Import(imageFileReaderFactory(pictures), Strings.ImportImagesStatus, Strings.ImportImagesFailure);
                }
            }
        }

        /// <summary>
        /// Reads shapes into the focused category (a new one in an empty library); a category read
        /// from the file starts a new root category that takes the shapes after it.
        /// </summary>
        private void Import(IImportReader reader, string status, string failure)
        {
            // Captured and reassigned by both handlers. For a read order of shape A, category X,
            // shape B: A goes into the focused category, X creates a new category, and B goes into
            // X.
            ICategory target = SelectedCategory();
            reader.CategoryRead += (s, e) =>
            {
                target = GetShapeLibrary().AddCategory(e.Item.Name).Execute();
                // The new category keeps the file's setting for showing shape names.
                target.ShowShapeNames = e.Item.ShowShapeNames;
            };
            reader.ShapeRead += (s, e) =>
            {
                ImportShape shape = e.Item;
                // Only the first shape that finds no target creates the default category; later
                // shapes reuse it through the reassigned target.
                target = target ?? GetShapeLibrary().AddCategory(Strings.CategoryDefaultName).Execute();
                // Missing tags are stored as an empty string; icon and preview are decoded from
                // their streams, or null.
                target.AddShape(ReadImage(shape.Icon), ReadImage(shape.Preview), shape.Data, shape.DataFormat, null, shape.Position, shape.Name, shape.Tags ?? string.Empty).Execute();
            };
            // The handlers are attached above before Read runs; Abort is passed for cancelling.
            viewer.SetWork(new Request(reader.Read, reader.Abort), status, failure, null, true);
        }

        /// <summary>
        /// The tile icon: the screenshot scaled down to fit 96 by 96 pixels.
        /// </summary>
        private static Image Icon(Image screenshot)
        {
            return screenshot == null ? null : Utils.ScaleDownImage(screenshot, new Size(96, 96));
        }

        private static Image ReadImage(Stream stream)
        {
            // Copying into a new Bitmap means the result no longer depends on the stream staying
            // open.
            return stream == null ? null : new Bitmap(Image.FromStream(stream));
        }

        /// <summary>
        /// Adds the selected slide shape, or each selected one, into the category; an empty library
        /// gets a new category first.
        /// </summary>
        private void AddShapes(ICategory category, bool each)
        {
            List<ShapeDataRequestedEventArgs> items = new List<ShapeDataRequestedEventArgs>();
            // In the each mode the host fills the list; with no handler the list stays empty and
            // nothing is added.
            if (each)
            {
                ShapesDataRequestedEventArgs e = new ShapesDataRequestedEventArgs();
                if (shapesDataRequested != null)
                {
                    shapesDataRequested(this, e);
                }
                items.AddRange(e.Items);
            }
            else
            {
                ShapeDataRequestedEventArgs e = RequestShapeData();
                // A shape is added only when the host supplied its data.
                if (e.Data != null)
                {
                    items.Add(e);
                }
            }

            // With nothing to add, no work starts and no message is shown.
            if (items.Count > 0)
            {
                viewer.SetWork(new Request(() =>
                {
                    // A null category, from an empty library, becomes one new default category per
                    // request, shared by all items.
                    ICategory target = category ?? GetShapeLibrary().AddCategory(Strings.CategoryDefaultName).Execute();
                    foreach (ShapeDataRequestedEventArgs item in items)
                    {
                        // Icon and preview both come from the screenshot; both are null when there
                        // is none.
                        target.AddShape(Icon(item.Screenshot), item.Screenshot, item.Data, item.DataFormat, null, item.Position, item.Name).Execute();
                    }
                }, null), Strings.AddShapeStatus, each ? Strings.AddShapesFailure : Strings.AddShapeFailure, null, false);
            }
        }

        private void UpdateShape(IShape shape)
        {
            ShapeDataRequestedEventArgs e = RequestShapeData();
            // Without data from the host the shape is left unchanged.
            if (e.Data != null)
            {
                // Replaces data, format, icon, preview and position together; name and tags are
                // untouched.
                Dictionary<ShapeProperty, object> properties = new Dictionary<ShapeProperty, object>
                {
                    { ShapeProperty.Data, e.Data },
                    { ShapeProperty.DataFormat, e.DataFormat },
                    { ShapeProperty.Icon, Icon(e.Screenshot) },
                    { ShapeProperty.Preview, e.Screenshot },
                    { ShapeProperty.Position, e.Position }
                };
                viewer.SetWork(shape.SetProperties(properties), Strings.UpdateShapeStatus, Strings.UpdateShapeFailure, null, false);
            }
        }

        /// <summary>
        /// Moves a cut shape or copies a copied one into the category; a cut is pasted once.
        /// </summary>
        private void Paste(ICategory category)
        {
            IShapeLibraryClipboard clipboard = GetClipboard();
            bool isCut;
            IShape shape = clipboard.GetShape(out isCut);
            // An empty clipboard or a missing category pastes nothing and raises no events.
            if (shape == null || category == null)
            {
                return;
            }

            // The same args object goes to both pasteStarting and pasteCompleted, so listeners can
            // pair them.
            PasteShapeLibraryItemEventArgs args = new PasteShapeLibraryItemEventArgs(shape, category);
            if (pasteStarting != null)
            {
                pasteStarting(this, args);
            }
            // Runs from SetWork's completion callback; the request result passed in is ignored.
            Action completed = () => { if (pasteCompleted != null) pasteCompleted(this, args); };
            if (isCut)
            {
                // Cleared before the move runs, so a second paste finds nothing while the first is
                // still in progress.
                clipboard.Clear();
                viewer.SetWork(shape.MoveTo(category), Strings.PasteShapeStatus, Strings.PasteShapeFailure, r => completed(), false);
            }
            else
            {
                // A copy leaves the clipboard as it is, so the same shape can be pasted again.
                viewer.SetWork(shape.CopyTo(category), Strings.PasteShapeStatus, Strings.PasteShapeFailure, r => completed(), false);
            }
        }

        private void RemoveShape(IShape shape)
        {
            if (Dialogs.ShowQuestionMessageBox(this, Strings.RemoveShapeConfirmation, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Only after the user confirms, the clipboard is cleared if it holds this shape,
                // so a later paste cannot refer to the removed shape.
                GetClipboard().ClearIfDataBelongsTo(shape);
                viewer.SetWork(shape.Category.RemoveShape(shape), Strings.RemoveShapeStatus, Strings.RemoveShapeFailure, null, false);
            }
        }

        /// <summary>
        /// Saves the name and tags the user changed; an emptied name is kept as it was.
        /// </summary>
        private void ShowShapeSettings(IShape shape)
        {
            using (ShapeSettingsForm form = new ShapeSettingsForm(shape.Name, shape.Tags))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // Tags are always written, even if empty or unchanged; the name only when it
                    // is not empty.
                    Dictionary<ShapeProperty, object> properties = new Dictionary<ShapeProperty, object> { { ShapeProperty.Tags, form.GetTags() } };
                    if (form.GetShapeName().Length > 0)
                    {
                        properties.Add(ShapeProperty.Name, form.GetShapeName());
                    }
                    viewer.SetWork(shape.SetProperties(properties), Strings.UpdateShapeStatus, Strings.UpdateShapeFailure, null, false);
                }
            }
        }

        private ShapeDataRequestedEventArgs RequestShapeData()
        {
            // A fresh args object; with no handler, Data stays null, which callers treat as
            // nothing to add.
            ShapeDataRequestedEventArgs e = new ShapeDataRequestedEventArgs();
            if (shapeDataRequested != null)
            {
                shapeDataRequested(this, e);
            }
            return e;
        }

        /// <summary>
        /// The category of the focused tile, else the library's first category.
        /// </summary>
        private ICategory SelectedCategory()
        {
            // Null when there is no library or the library has no categories; AddShapes then
            // creates a default category.
            TrialShapeControl shape = viewer.GetLastActiveChild() as TrialShapeControl;
            if (shape != null)
            {
                return shape.GetShape().Category;
            }
            IShapeLibrary library = GetShapeLibrary();
            return library == null ? null : library.Categories.FirstOrDefault();
        }

        /// <summary>
        /// Every collection shares one clipboard; the pane that hosts this panel holds them.
        /// </summary>
        private IShapeLibraryClipboard GetClipboard()
        {
            // Starts at the direct parent; a control that is not yet placed in a pane gets null.
            for (Control control = Parent; control != null; control = control.Parent)
            {
                ShapeLibraryTaskPane pane = control as ShapeLibraryTaskPane;
                if (pane != null)
                {
                    // Prefers the local collection and falls back to the online one; a pane with
                    // neither gives null.
                    IShapeLibraryCollection collection = (IShapeLibraryCollection)pane.LocalShapeLibraries ?? pane.OnlineShapeLibraries;
                    return collection != null ? collection.Clipboard : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Every handler gets the same args object and may set or reset Cancel, so the last one to
        /// set it decides; with no handler the result is false.
        /// </summary>
        private bool Cancelled(CancelEventHandler handler)
        {
            CancelEventArgs e = new CancelEventArgs();
            if (handler != null)
            {
                handler(this, e);
            }
            return e.Cancel;
        }
    }
}
