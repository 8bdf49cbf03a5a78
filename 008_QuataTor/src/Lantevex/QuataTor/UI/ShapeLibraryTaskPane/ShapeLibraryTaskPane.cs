/*
 * Hosts a tabbed shape-library pane with one tab per local or online library, plus a fixed
 * shared-shapes tab that appears only when the loaded online collection is empty. The three
 * collection properties subscribe to their collection and library events and build one page per
 * library. Each page holds a ShapeLibraryViewControl, and local pages also get a
 * DownloadLinkPanel. Viewer and drag events are forwarded as this control's public events.
 * Collection changes can arrive on other threads and are marshalled onto the UI thread through
 * ControlUtils. The Can* flags are recomputed from the selected library, and a change event is
 * raised only when a flag actually flips.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Core.Account;

using Lantevex.QuataTor.Data.Common.Archive;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;

using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.DragDrop;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane
{
    /// <summary>
    /// Every page created here is tracked in libraryPages. The shared-shapes page (kryptonPage) is
    /// never in that map, so any lookup for it yields no library and no viewer.
    /// </summary>
    public class ShapeLibraryTaskPane : UserControl
    {
        #region Fields

        /// <summary>
        /// Starts at 1 and is only replaced in ScaleControl, which never stores a value below 1.
        /// </summary>
        private float currentDpiScale = 1f;
        /// <summary>
        /// Creates and owns the renderer. It paints the navigator, supplies overlays to viewers and
        /// is disposed in Dispose.
        /// </summary>
        private IPresenter renderer = new ShapeLibraryRoot();

        private ILocalShapeLibraryCollection localShapeLibraries;
        private IOnlineShapeLibraryCollection onlineShapeLibraries;
        /// <summary>
        /// The collection behind the download form and the "download more shapes" panels. When it
        /// is null those panels are hidden and ShowDownloadShapeLibraryForm returns early.
        /// </summary>
        private IOnlineShapeLibraryCollection downloadShapeLibraries;

        /// <summary>
        /// Set on each tab change. Library event handlers that may run off the UI thread read it,
        /// which is why it is held in a SynchronizedValue.
        /// </summary>
        private SynchronizedValue<IShapeLibrary> selectedLibrary = new SynchronizedValue<IShapeLibrary>(null);
        /// <summary>
        /// Keyed by library. Each page's Controls[0] is its viewer and, for local libraries only,
        /// Controls[1] is its DownloadLinkPanel. The lookup helpers below rely on that order.
        /// </summary>
        private Dictionary<IShapeLibrary, KryptonPage> libraryPages = new Dictionary<IShapeLibrary, KryptonPage>();

        /// <summary>
        /// Created on the first request and reused for every later one; it is disposed only in
        /// Dispose.
        /// </summary>
        private Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.ShapeLibraryDownloadForm shapeLibraryDownloadForm;
        private DragController dragController = new DragController();

        private bool isActivated;
        /// <summary>
        /// Shared expanded state for every DownloadLinkPanel; new panels start with this value.
        /// </summary>
        private bool downloadPanelsExpanded = true;

        private bool canAddShape;
        private bool canDownloadShapes;
        private bool canImportShapes;
        private bool canAddUser;
        private string clientId;

        private IContainer components;
        private KryptonPanel navigatorPanel;
        private KryptonNavigator kryptonNavigatorMain;
        private KryptonPanel searchPanel;
        private SearchTextBox kryptonSearchTextBox;
        private ButtonSpecNavigator kryptonPrevButton;
        private ButtonSpecNavigator kryptonNextButton;
        private ButtonSpecNavigator addLibraryButton;
        private ContextMenuStrip _shapeLibraryContextMenu;
        private ToolStripMenuItem _removeShapeLibraryMenuItem;
        private ToolStripSeparator toolStripSeparatorSettings;
        private ToolStripMenuItem _shapeLibrarySettingsMenuItem;
        private ButtonTablePanel mainTablePanel;
        private KryptonPage kryptonPage;
        private ButtonTablePanel sharedShapesTablePanel;
        private SharedShapesView _sharedShapesView;
        private ToolStripMenuItem _addUserMenuItem;
        private ToolStripSeparator toolStripSeparatorUser;
        private KryptonWrapLabel _addLibraryLinkLabel;
        private ToolStripMenuItem _removeShapeLibraryCompletelyMenuItem;

        #endregion

        #region Constructor

        public ShapeLibraryTaskPane()
        {
            // The designer fields must exist before anything below touches them. The shared page
            // starts hidden until UpdateAddLibraryButton decides whether it should show.
            InitializeComponent();
            kryptonPage.Visible = false;

            AttachRenderer();

            //Colors
            ApplySchema();

            //Texts
            ApplyLanguage();

            kryptonPrevButton.Image = Lantevex.QuataTor.UI.Resources.Resources.ComponentFactory_ArrowLeft16;
            kryptonPrevButton.ImageStates.ImageDisabled = Lantevex.QuataTor.UI.Resources.Resources.ComponentFactory_ArrowLeft16Disabled;
            kryptonNextButton.Image = Lantevex.QuataTor.UI.Resources.Resources.ComponentFactory_ArrowRight16;
            kryptonNextButton.ImageStates.ImageDisabled = Lantevex.QuataTor.UI.Resources.Resources.ComponentFactory_ArrowRight16Disabled;

            addLibraryButton.Image = Lantevex.QuataTor.UI.Resources.Resources.ComponentFactory_Add16;

            renderer.RepaintRequested += new EventHandler(Renderer_RepaintRequested);
            _removeShapeLibraryMenuItem.Image = Lantevex.QuataTor.UI.Resources.Resources.Cross16;

            // Drag start, dragging, drop and drag end from the shared controller are all re-raised
            // as this pane's Shape* events.
            dragController.AddDragStartedHandler(OnDragControllerDragStart);
            dragController.AddDraggingHandler((s, e) => OnShapeDragging(e));
            dragController.AddDroppedHandler(OnShapePanelViewerDropRequested);
            dragController.AddDragEndedHandler(OnShapePanelViewerDragEnd);

            _sharedShapesView.AddItemAddedHandler(form_ItemAdded);
            _sharedShapesView.AddShowingMessageHandler(form_ShowingMessage);

            // Sets the initial Can* flags. With no selected library all four stay false, so no
            // change event fires here.
            UpdateTrixlets();
        }

        #endregion

        #region Events

        /// <summary>
        /// These cancelable events come from viewers through the Viewer_* handlers. Host handlers
        /// can set Cancel to veto the action.
        /// </summary>
        public event CancelEventHandler EnablingAddOrUpdateShape;
        public event CancelEventHandler ShowingAddShapes;
        public event CancelEventHandler EnablingAddShapeToSlide;

        public event EventHandler<ShapeDataRequestedEventArgs> ShapeDataRequested;
        public event EventHandler<ShapesDataRequestedEventArgs> ShapesDataRequested;

        public event EventHandler<DragStartEventArgs> ShapeDragStart;
        public event EventHandler<DraggingEventArgs> ShapeDragging;
        public event EventHandler<ShapeDropEventArgs> ShapeDrop;
        public event EventHandler ShapeDragEnd;
        public event EventHandler<ShapeDoubleClickEventArgs> ShapeDoubleClick;

        public event EventHandler OrderLinkClick;

        public event EventHandler CanAddShapeChanged;
        public event EventHandler CanDownloadShapesChanged;
        public event EventHandler CanImportShapesChanged;
        public event EventHandler CanAddUserChanged;

        public event EventHandler ShowFullVersionRequiredMessage;
        public event EventHandler EditAccountClick;
        public event EventHandler DownloadPanelsExpandedChanged;
        #endregion

        #region Properties

        public ILocalShapeLibraryCollection LocalShapeLibraries
        {
            get
            {
                return localShapeLibraries;
            }
            set
            {
                // On replacement, the old collection's pages are torn down and its events unhooked
                // while its SyncRoot is held. UpdateLocalShapeLibraryPages then builds pages and
                // subscriptions for the new value. Null is accepted and leaves no local tabs.
                if (localShapeLibraries != value)
                {
                    if (localShapeLibraries != null)
                    {
                        lock (localShapeLibraries.SyncRoot)
                        {
                            UnsubscribeLocalShapeLibraryCollection();

                            foreach (IShapeLibrary library in localShapeLibraries)
                            {
                                RemoveShapeLibraryPage(library);
                            }
                        }
                    }
                    localShapeLibraries = value;
                    UpdateLocalShapeLibraryPages();
                }
            }
        }
        public IOnlineShapeLibraryCollection OnlineShapeLibraries
        {
            get
            {
                return onlineShapeLibraries;
            }
            set
            {
                // Same swap sequence as LocalShapeLibraries. UpdateOnlineShapeLibraryPages also
                // passes the new collection to the shared-shapes view and shows the add-library
                // button only when the value is non-null.
                if (onlineShapeLibraries != value)
                {
                    if (onlineShapeLibraries != null)
                    {
                        lock (onlineShapeLibraries.SyncRoot)
                        {
                            UnsubscribeOnlineShapeLibraryCollection();

                            foreach (IShapeLibrary library in onlineShapeLibraries)
                            {
                                RemoveShapeLibraryPage(library);
                            }
                        }
                    }
                    onlineShapeLibraries = value;
                    UpdateOnlineShapeLibraryPages();
                }
            }
        }
        public IOnlineShapeLibraryCollection DownloadShapeLibraries
        {
            get
            {
                return downloadShapeLibraries;
            }
            set
            {
                // Download libraries get no tabs. Only their event hooks and UpdateInterval are
                // managed, and an open download form receives the new source.
                if (downloadShapeLibraries != value)
                {
                    if (downloadShapeLibraries != null)
                    {
                        lock (downloadShapeLibraries.SyncRoot)
                        {
                            UnsubscribeDownloadShapeLibraryCollection();
                        }
                    }
                    downloadShapeLibraries = value;
                    if (downloadShapeLibraries != null)
                    {
                        lock (downloadShapeLibraries.SyncRoot)
                        {
                            SubscribeDownloadShapeLibraryCollection();
                        }
                    }

                    if(shapeLibraryDownloadForm != null)
                    {
                        shapeLibraryDownloadForm.SourceModel = downloadShapeLibraries;
                    }

                    // Panels on local pages stay hidden while no download collection is set.
                    foreach(var panel in GetDownloadLinkPanels())
                    {
                        panel.Visible = downloadShapeLibraries != null;
                    }
                }
            }
        }
        /// <summary>
        /// Passes straight through to the shared-shapes view. AddOnlineShapeLibrary also hands it
        /// on to its form.
        /// </summary>
        public IAccountManager AccountManager
        {
            get
            {
                return _sharedShapesView.GetAccountManager();
            }
            set
            {
               _sharedShapesView.SetAccountManager(value);
            }
        }

        public bool IsActivated
        {
            get
            {
                return isActivated;
            }
            set
            {
                // Pushes the new state into every existing viewer. Pages created later pick it up
                // in AddShapeLibraryPage.
                if (value != isActivated)
                {
                    isActivated = value;

                    foreach (ShapeLibraryViewControl viewer in GetShapeLibraryViewControls())
                    {
                        viewer.SetCanAddShapeToSlide(isActivated);
                    }

                    UpdateTrixlets();
                }
            }
        }

        public bool CanAddShape
        {
            get {
                return canAddShape;
            }
        }
        /// <summary>
        /// Only stores the value. The Update* methods raise the matching change event.
        /// </summary>
        private void SetCanAddShape(bool value)
        {
            canAddShape = value;
        }
        public bool CanDownloadShapes
        {
            get
            {
                return canDownloadShapes;
            }
        }
        private void SetCanDownloadShapes(bool value)
        {
            canDownloadShapes = value;
        }
        public bool CanImportShapes
        {
            get
            {
                return canImportShapes;
            }
        }
        private void SetCanImportShapes(bool value)
        {
            canImportShapes = value;
        }
        public bool CanAddUser
        {
            get
            {
                return canAddUser;
            }
        }
        private void SetCanAddUser(bool value)
        {
            canAddUser = value;
        }

        /// <summary>
        /// Controls expand/collapse mode of download panels at bottom of tabs.
        /// </summary>
        public bool DownloadPanelsExpanded
        {
            get
            {
                return downloadPanelsExpanded;
            }
            set
            {
                // The early return on equal values ends the round trip that starts when one
                // panel's ExpandedChanged writes back into this property. Every other panel is
                // then synced to match.
                if (value != downloadPanelsExpanded)
                {
                    downloadPanelsExpanded = value;

                    foreach (KryptonPage page in kryptonNavigatorMain.Pages)
                    {
                        // Only local pages have a second control, which is the DownloadLinkPanel.
                        if (page.Controls.Count > 1)
                        {
                            DownloadLinkPanel linkPanel = page.Controls[1] as DownloadLinkPanel;

                            if (linkPanel != null)
                            {
                                linkPanel.Expanded = downloadPanelsExpanded;
                            }
                        }
                    }

                    OnDownloadPanelsExpandedChanged();
                }
            }
        }

        /// <summary>
        /// Returned to viewers when they request paste data in viewer_PasteShapeDataRequested.
        /// </summary>
        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        public float ScaleFactor
        {
            get
            {
                return currentDpiScale;
            }
        }

        #endregion

        #region Methods

        public void AddOnlineShapeLibrary()
        {
            // Without an online collection there is nowhere to add to, so the call does nothing.
            if (onlineShapeLibraries == null)
            {
                return;
            }

            // Caps online libraries at 20. With 20 or more already present, a localized info
            // message is shown instead of the add form.
            if (onlineShapeLibraries.Count() >= 20)
            {
                Dialogs.ShowInfoMessageBox(this, StringTable.GetString(1022588202));
            }
            else
            {
                using (AddOnlineLibraryForm form = new AddOnlineLibraryForm(onlineShapeLibraries))
                {
                    // A successful add selects the new library's tab. A message request from the
                    // form is forwarded as EditAccountClick.
                    form.AddItemAddedHandler(form_ItemAdded);
                    form.AddShowingMessageHandler(form_ShowingMessage);

                    form.SetAccountManager(AccountManager);

                    form.ShowDialog(this);
                }
                //Focus to Quatator window.
                this.Focus();
            }
        }
        public void AddShape()
        {
            // Adds into whichever library tab is selected. On the shared page there is no viewer,
            // so the user is told there is no library to add to.
            var viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                viewer.AddShape();
            }
            else
            {
                Dialogs.ShowInfoMessageBox(this, Strings.NoShapeLibraryAvailableToAddShapeTo);
            }
        }
        public void DownloadShapes()
        {
            // Download is only meaningful for a local library. ShowDownloadShapeLibraryForm
            // ignores online ones.
            var library = selectedLibrary.Value;

            if (library != null)
            {
                ShowDownloadShapeLibraryForm(library);
            }
        }
        /// <summary>
        /// The two reader factories are passed through unchanged to the selected viewer, which
        /// decides which one to use.
        /// </summary>
        public void ImportShapes(
            Func<string, IImportReader> storyboardPptFileReaderFactory,
            Func<IEnumerable<string>, IImportReader> imageFileReaderFactory)
        {
            var viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                viewer.ImportShapes(
                    storyboardPptFileReaderFactory,
                    imageFileReaderFactory);
            }
            else
            {
                Dialogs.ShowInfoMessageBox(this, Strings.NoShapeLibraryAvailableToImportInto);
            }
        }
        public void AddUser()
        {
            // Only an online library can have users, so a local or missing selection does nothing.
            IOnlineShapeLibrary library = selectedLibrary.Value as IOnlineShapeLibrary;

            if (library != null)
            {
                using (AddUserForm form = new AddUserForm())
                {
                    form.ShapeLibrary = library;
                    form.ShowDialog(this);
                }
                this.Focus();
            }
        }
        
        /// <summary>
        /// Derives the scale from the monitor DPI relative to the 96 DPI baseline, clamped at 1. At
        /// 144 DPI it gives 1.5, pushes that to the renderer and widens the tab maximum to 300 px.
        /// At 72 DPI it stays 1.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            float deviceScaleFactor;

            using (Graphics graphics = this.CreateGraphics())
            {
                deviceScaleFactor = Math.Max(graphics.DpiX / 96, 1F);
            }

            // Work is done only when the scale actually changes, so repeated scaling calls at the
            // same DPI are cheap.
            if (deviceScaleFactor != currentDpiScale)
            {
                Logger.Verbose("Changing UI scale in Shape Library Task Pane to '{0}'...", deviceScaleFactor);
                currentDpiScale = deviceScaleFactor;
                ((IRenderable)renderer).SetScaleFactor(currentDpiScale);

                kryptonNavigatorMain.Bar.ItemMaximumSize = new Size(
                    Convert.ToInt32(200 * currentDpiScale),
                    kryptonNavigatorMain.Bar.ItemMaximumSize.Height);
            }

            base.ScaleControl(factor, specified);
        }
        
        #endregion

        #region Protected

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // ORs one extra extended window style onto the base parameters, keeping every flag
                // the base class set.
                createParams.ExStyle |= 0x02000000;
                return createParams;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // If the renderer cannot paint the background in the optimized
            // way, call the default implementation of the OnPaintBackground
            // method.
            if (!renderer.TryDrawBackground(e.Graphics, this.ClientRectangle))
            {
                base.OnPaintBackground(e);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // when Ctrl+F is pressed, set focus to search box
            if (keyData == (Keys.Control | Keys.F))
            {
                kryptonSearchTextBox.Focus();
                // Returning true marks Ctrl+F as consumed so the base class does not process it
                // further.
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected void OnEditAccountClick()
        {
            if (EditAccountClick != null)
            {
                EditAccountClick(this, EventArgs.Empty);
            }
        }

        protected void OnDownloadPanelsExpandedChanged()
        {
            if (DownloadPanelsExpandedChanged != null)
            {
                DownloadPanelsExpandedChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Privates

        /// <summary>
        /// Copies the renderer's back color onto the control and the main table.
        /// Renderer_RepaintRequested runs this again after theme changes.
        /// </summary>
        private void ApplySchema()
        {
            BackColor = renderer.GetBackColor();
            mainTablePanel.BackColor = BackColor;
        }

        private void AttachRenderer()
        {
            renderer.AttachToNavigator(kryptonNavigatorMain, navigatorPanel);
        }

        /// <summary>
        /// Under the collection lock, existing pages are removed and events unhooked before pages
        /// are rebuilt in collection order and events hooked again. This avoids duplicate pages and
        /// double subscriptions when the method runs twice.
        /// </summary>
        private void UpdateLocalShapeLibraryPages()
        {
            if (localShapeLibraries != null)
            {
                lock (localShapeLibraries.SyncRoot)
                {
                    foreach (IShapeLibrary library in localShapeLibraries)
                    {
                        RemoveShapeLibraryPage(library);
                    }

                    UnsubscribeLocalShapeLibraryCollection();

                    foreach (IShapeLibrary library in localShapeLibraries)
                    {
                        AddShapeLibraryPage(library);
                    }

                    SubscribeLocalShapeLibraryCollection();
                }
            }

            UpdateAddLibraryButton();
        }

        private void UpdateOnlineShapeLibraryPages()
        {
            // The shared view receives the collection even when it is null.
            _sharedShapesView.SetOnlineShapeLibraries(onlineShapeLibraries);

            if (onlineShapeLibraries != null)
            {
                lock (onlineShapeLibraries.SyncRoot)
                {
                    foreach (IShapeLibrary library in onlineShapeLibraries)
                    {
                        RemoveShapeLibraryPage(library);
                    }

                    UnsubscribeOnlineShapeLibraryCollection();

                    foreach (IShapeLibrary library in onlineShapeLibraries)
                    {
                        AddShapeLibraryPage(library);
                    }

                    SubscribeOnlineShapeLibraryCollection();
                }
            }

            // The add button is visible only when an online collection exists, since
            // AddOnlineShapeLibrary needs one.
            addLibraryButton.Visible = onlineShapeLibraries != null;
            UpdateAddLibraryButton();
        }
        
        /// <summary>
        /// Hooks collection-level events first, then NameChanged on each library already present.
        /// Libraries added later are hooked from localShapeLibraries_Added.
        /// </summary>
        private void SubscribeLocalShapeLibraryCollection()
        {
            if (localShapeLibraries != null)
            {
                lock (localShapeLibraries.SyncRoot)
                {
                    localShapeLibraries.Added += localShapeLibraries_Added;
                    localShapeLibraries.Removed += localShapeLibraries_Removed;
                    localShapeLibraries.OrderChanged += localShapeLibraries_OrderChanged;
                    localShapeLibraries.Loaded += localShapeLibraries_Loaded;

                    foreach (IShapeLibrary library in localShapeLibraries)
                    {
                        SubscribeLocalShapeLibrary(library);
                    }
                }
            }
        }

        private void UnsubscribeLocalShapeLibraryCollection()
        {
            if (localShapeLibraries != null)
            {
                lock (localShapeLibraries.SyncRoot)
                {
                    localShapeLibraries.Added -= localShapeLibraries_Added;
                    localShapeLibraries.Removed -= localShapeLibraries_Removed;
                    localShapeLibraries.OrderChanged -= localShapeLibraries_OrderChanged;
                    localShapeLibraries.Loaded -= localShapeLibraries_Loaded;

                    foreach (IShapeLibrary library in localShapeLibraries)
                    {
                        UnsubscribeLocalShapeLibrary(library);
                    }
                }
            }
        }

        private void SubscribeLocalShapeLibrary(IShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    library.NameChanged += library_NameChanged;
                }
            }
        }

        private void UnsubscribeLocalShapeLibrary(IShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    library.NameChanged -= library_NameChanged;
                }
            }
        }

        /// <summary>
        /// Online collections reuse the local handlers for Added, Removed, OrderChanged and Loaded,
        /// so both kinds share one page-management path.
        /// </summary>
        private void SubscribeOnlineShapeLibraryCollection()
        {
            if (onlineShapeLibraries != null)
            {
                lock (onlineShapeLibraries.SyncRoot)
                {
                    onlineShapeLibraries.Added += localShapeLibraries_Added;
                    onlineShapeLibraries.Removed += localShapeLibraries_Removed;
                    onlineShapeLibraries.OrderChanged += localShapeLibraries_OrderChanged;
                    onlineShapeLibraries.Loaded += localShapeLibraries_Loaded;

                    foreach (IOnlineShapeLibrary library in onlineShapeLibraries.Cast<IOnlineShapeLibrary>())
                    {
                        SubscribeOnlineShapeLibrary(library);
                    }
                }
            }
        }

        private void UnsubscribeOnlineShapeLibraryCollection()
        {
            if (onlineShapeLibraries != null)
            {
                lock (onlineShapeLibraries.SyncRoot)
                {
                    onlineShapeLibraries.Added -= localShapeLibraries_Added;
                    onlineShapeLibraries.Removed -= localShapeLibraries_Removed;
                    onlineShapeLibraries.OrderChanged -= localShapeLibraries_OrderChanged;
                    onlineShapeLibraries.Loaded -= localShapeLibraries_Loaded;

                    foreach (IOnlineShapeLibrary library in onlineShapeLibraries.Cast<IOnlineShapeLibrary>())
                    {
                        UnsubscribeOnlineShapeLibrary(library);
                    }
                }
            }
        }

        /// <summary>
        /// An online library also gets the name hook, and additionally update vetoing and
        /// access-rights tracking.
        /// </summary>
        private void SubscribeOnlineShapeLibrary(IOnlineShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    SubscribeLocalShapeLibrary(library);

                    library.BeforeUpdate += library_BeforeUpdate;
                    library.PropertiesChanged += library_PropertiesChanged;
                }
            }
        }

        private void UnsubscribeOnlineShapeLibrary(IOnlineShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    UnsubscribeLocalShapeLibrary(library);

                    library.BeforeUpdate -= library_BeforeUpdate;
                    library.PropertiesChanged -= library_PropertiesChanged;
                }
            }
        }

        /// <summary>
        /// Every download library, present now or added later, gets the BeforeUpdate veto and an
        /// UpdateInterval of 1800.
        /// </summary>
        private void SubscribeDownloadShapeLibraryCollection()
        {
            if (downloadShapeLibraries != null)
            {
                lock (downloadShapeLibraries.SyncRoot)
                {
                    foreach (IOnlineShapeLibrary library in downloadShapeLibraries.Cast<IOnlineShapeLibrary>())
                    {
                        SubscribeDownloadShapeLibrary(library);
                    }

                    downloadShapeLibraries.Added += downloadShapeLibraries_Added;
                    downloadShapeLibraries.Removed += downloadShapeLibraries_Removed;
                }
            }
        }

        private void UnsubscribeDownloadShapeLibraryCollection()
        {
            if (downloadShapeLibraries != null)
            {
                lock (downloadShapeLibraries.SyncRoot)
                {
                    foreach (IOnlineShapeLibrary library in downloadShapeLibraries.Cast<IOnlineShapeLibrary>())
                    {
                        UnsubscribeDownloadShapeLibrary(library);
                    }

                    downloadShapeLibraries.Added -= downloadShapeLibraries_Added;
                    downloadShapeLibraries.Removed -= downloadShapeLibraries_Removed;
                }
            }
        }

        private void SubscribeDownloadShapeLibrary(IOnlineShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    library.BeforeUpdate += library_BeforeUpdateDownload;
                    library.UpdateInterval = 1800;
                }
            }
        }

        private void UnsubscribeDownloadShapeLibrary(IOnlineShapeLibrary library)
        {
            if (library != null)
            {
                lock (library.SyncRoot)
                {
                    library.BeforeUpdate -= library_BeforeUpdateDownload;
                }
            }
        }

        /// <summary>
        /// Registers the page before building it, so lookups by library succeed as soon as the
        /// viewer starts raising events. A duplicate library makes Dictionary.Add throw.
        /// </summary>
        private void AddShapeLibraryPage(IShapeLibrary library)
        {
            KryptonPage page = new KryptonPage();
            libraryPages.Add(library, page);
            page.Text = library.Name;
            page.Size = new Size(312, 350);

            ShapeLibraryViewControl viewer = new ShapeLibraryViewControl(renderer.GetOverlay());
            viewer.Dock = DockStyle.Fill;
            viewer.SetShapeLibrary(library);
            viewer.SetCanAddShapeToSlide(isActivated);
            viewer.AddEnablingAddOrUpdateShapeHandler(Viewer_EnablingAddOrUpdateShape);
            viewer.AddShowingAddShapesHandler(Viewer_ShowingAddShapes);
            viewer.AddEnablingAddShapeToSlideHandler(Viewer_EnablingAddShapeToSlide);
            viewer.AddShapeDataRequestedHandler(Viewer_ShapeDataRequested);
            viewer.AddShapesDataRequestedHandler(Viewer_ShapesDataRequested);
            viewer.AddShapeDragRequestedHandler(viewer_ShapeDragRequested);
            viewer.AddShapeDoubleClickHandler(OnShapeViewerDoubleClick);
            viewer.AddOrderLinkClickHandler(OnShapeViewerOrderLinkClick);
            // Pasting from another library marks that source viewer busy for the duration of the
            // paste, see SetSourceLibraryBusy.
            viewer.AddPasteStartingHandler((s, e) => SetSourceLibraryBusy(e, true));
            viewer.AddPasteCompletedHandler((s, e) => SetSourceLibraryBusy(e, false));
            viewer.AddPasteShapeRequestingHandler(viewer_PasteShapeRequesting);
            viewer.AddPasteShapeDataRequestedHandler(viewer_PasteShapeDataRequested);
            page.Controls.Add(viewer);
            viewer.CreateControl();

            // Local pages get the collapsible download panel as their second control. Online pages
            // instead get the context menu with user, remove and settings items.
            if (!(library is IOnlineShapeLibrary))
            {
                DownloadLinkPanel downloadPanel = new DownloadLinkPanel();
                downloadPanel.Dock = DockStyle.Bottom;
                downloadPanel.Padding = new Padding(0, 1, 0, 0);
                downloadPanel.Text = Strings.DownloadMoreShapes;
                downloadPanel.Expanded = downloadPanelsExpanded;
                // Each panel writes its own state into DownloadPanelsExpanded, which then syncs
                // every other panel.
                downloadPanel.ExpandedChanged += (s, e) => DownloadPanelsExpanded = downloadPanel.Expanded;
                downloadPanel.Click += (s, e) => ShowDownloadShapeLibraryForm(library);
                downloadPanel.Visible = downloadShapeLibraries != null;
                page.Controls.Add(downloadPanel);
            }
            else
            {
                page.ContextMenuStrip = _shapeLibraryContextMenu;
            }

            int index = 0;
            // When a collection is null, a fresh object is locked instead, so the same nested lock
            // path runs without holding a shared lock.
            object localShapeLibrariesSyncRoot = (localShapeLibraries != null) ? localShapeLibraries.SyncRoot : new object();
            object onlineShapeLibrariesSyncRoot = (onlineShapeLibraries != null) ? onlineShapeLibraries.SyncRoot : new object();

            lock (localShapeLibrariesSyncRoot)
            {
                lock (onlineShapeLibrariesSyncRoot)
                {
                    int localIndex =
                        (localShapeLibraries != null) ?
                        localShapeLibraries.IndexOf(library) :
                        -1;

                    int onlineIndex =
                        (localIndex == -1) && (onlineShapeLibraries != null) ?
                        onlineShapeLibraries.IndexOf(library) :
                        -1;

                    // Finds the insert position by walking the current tabs, skipping the shared
                    // page, and stopping at the first tab that must come after the new one. For a
                    // local library that is any online tab or a later local one; for an online
                    // library it is a later online tab. Example: locals [A,B], online [X], tabs
                    // A,X. Adding B stops at X, so B goes in at 1 and the order becomes A,B,X.
                    foreach (KryptonPage existingPage in kryptonNavigatorMain.Pages.Except(new[] { kryptonPage }))
                    {
                        IShapeLibrary existingLibrary = libraryPages.FirstOrDefault(pair => pair.Value == existingPage).Key;

                        if ((localIndex != -1 &&
                                (existingLibrary is IOnlineShapeLibrary || localShapeLibraries.IndexOf(existingLibrary) > localIndex)) ||
                            (onlineIndex != -1 && onlineShapeLibraries.IndexOf(existingLibrary) > onlineIndex))
                        {
                            break;
                        }

                        index++;
                    }
                }
            }

            kryptonNavigatorMain.Pages.Insert(index, page);

            // When the shared page is showing, selection moves to the first real library tab that
            // appears.
            if (kryptonNavigatorMain.SelectedPage == kryptonPage)
            {
                kryptonNavigatorMain.SelectedPage = page;
            }
        }

        private void SetSourceLibraryBusy(PasteShapeLibraryItemEventArgs e, bool busy)
        {
            IShapeLibrary sourceLibrary = GetSourceLibrary(e.Source);
            IShapeLibrary destinationLibrary = GetSourceLibrary(e.Destination);

            // Pastes within one library skip this, as that viewer presumably shows its own
            // progress. Only a different source library's viewer gets the loading state.
            if (sourceLibrary != destinationLibrary)
            {
                ShapeLibraryViewControl viewer = GetShapeLibraryViewControl(sourceLibrary);

                if (viewer != null)
                {
                    BusyIndicator shapeViewer = viewer.GetViewer();

                    if (shapeViewer != null)
                    {
                        shapeViewer.ShowLoading(busy);
                        shapeViewer.UseWaitCursor = busy;
                    }
                }
            }
        }

        private void ShowDownloadShapeLibraryForm(IShapeLibrary library)
        {
            // The download form targets local libraries only and needs a download collection.
            // Otherwise nothing happens.
            if (downloadShapeLibraries == null ||
                library is IOnlineShapeLibrary)
            {
                return;
            }

            try
            {
                if (shapeLibraryDownloadForm == null)
                {
                    shapeLibraryDownloadForm = new Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.ShapeLibraryDownloadForm();
                    shapeLibraryDownloadForm.SourceModel = downloadShapeLibraries;
                    shapeLibraryDownloadForm.CategoryDownload += DownloadFormCategoryDownload;
                }

                shapeLibraryDownloadForm.TargetModel = library;
                // Errors from opening or running the modal form are logged rather than thrown.
                // Afterwards the target viewer is reselected and focus returns to this pane.
                shapeLibraryDownloadForm.ShowDialog(this);
            }
            catch (Exception e)
            {
                Logger.Error("Error downloading a shape library.", e);
            }

            var viewer = GetShapeLibraryViewControl(library);

            if (viewer != null)
            {
                viewer.Select();
            }

            //Focus to parent Quatator window.
            this.Focus();
        }

        private void form_ItemAdded(object sender, ItemEventArgs<IOnlineShapeLibrary> e)
        {
            KryptonPage page;

            // Nothing happens when no page is registered for the added library yet.
            if (libraryPages.TryGetValue(e.Item, out page))
            {
                kryptonNavigatorMain.SelectedPage = page;
            }
        }

        private void form_ShowingMessage(object sender, EventArgs e)
        {
            OnEditAccountClick();
        }

        private void DownloadFormCategoryDownload(object sender, ItemEventArgs<ICategory> e)
        {
            DownloadCategory(e.Item);
        }

        /// <summary>
        /// Selects the category inside its viewer first, then brings that library's tab to the
        /// front. Categories without a library, or without a page, are ignored.
        /// </summary>
        private void DownloadCategory(ICategory category)
        {
            IShapeLibrary library = category.ShapeLibrary;

            KryptonPage page;
            if (library != null && libraryPages.TryGetValue(library, out page))
            {
                var viewer = GetShapeLibraryViewControl(page);
                if (viewer != null)
                {
                    viewer.SelectCategory(category);
                }
                kryptonNavigatorMain.SelectedPage = page;
            }
        }

        private void RemoveSelectedShapeLibrary()
        {
            var library = GetSelectedShapeLibrary();
            if (library != null &&
                Dialogs.ShowQuestionMessageBox(
                    this,
                    string.Format(Strings.RemoveShapeLibraryConfirmation, library.Name, Consts.AppName),
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Online removal is tried first. Local removal runs only when there is no online
                // collection or it reports that the library was not removed.
                if (onlineShapeLibraries == null || !onlineShapeLibraries.RemoveShapeLibrary(library))
                {
                    if (localShapeLibraries != null)
                    {
                        localShapeLibraries.RemoveShapeLibrary(library);
                    }
                }
            }
        }

        /// <summary>
        /// Only works through the online collection, so with no online collection a confirmed
        /// removal does nothing. The request is handed to the viewer's busy indicator to run with
        /// status texts when one exists, and is executed directly otherwise. Either way, exceptions
        /// are logged.
        /// </summary>
        private void RemoveSelectedShapeLibraryCompletely()
        {
            IShapeLibrary selectedLibrary = GetSelectedShapeLibrary();

            if (selectedLibrary != null &&
                Dialogs.ShowQuestionMessageBox(
                    this,
                    string.Format(Strings.RemoveShapeLibraryCompletelyConfirmation, selectedLibrary.Name),
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (onlineShapeLibraries != null)
                {
                    var viewer = GetShapeLibraryViewControl(selectedLibrary);

                    BusyIndicator shapeViewer = null;
                    if (viewer != null)
                    {
                        shapeViewer = viewer.GetViewer();
                    }

                    IRequest<bool> request = onlineShapeLibraries.RemoveShapeLibraryCompletely(selectedLibrary);

                    try
                    {
                        if (shapeViewer != null)
                        {
                            shapeViewer.SetWork(
                                request,
                                Strings.RemoveShapeLibraryStatus,
                                Strings.RemoveShapeLibraryFailure,
                                null,
                                false);
                        }
                        else
                        {
                            request.Execute();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error removing shape library '{0}'.", e, selectedLibrary.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes all four capability flags from the current selection and raises a change
        /// event for each flag that flipped.
        /// </summary>
        private void UpdateTrixlets()
        {
            UpdateAddShape();
            UpdateDownloadShape();
            UpdateImportShape();
            UpdateAddUser();
        }

        private void UpdateAddShape()
        {
            // Holds the previous value so a change event fires only on a real transition.
            bool visible = CanAddShape;

            IOnlineShapeLibrary onlineLibrary = selectedLibrary.Value as IOnlineShapeLibrary;

            // Any local library allows adding; an online one needs at least Write rights. Nothing
            // is allowed with no selection, such as on the shared page.
            SetCanAddShape(
                selectedLibrary.Value != null &&
                (onlineLibrary == null || onlineLibrary.AccessRights >= ShapeLibraryAccessRights.Write));

            if (CanAddShape != visible)
            {
                OnCanAddShapeChanged();
            }
        }

        private void UpdateDownloadShape()
        {
            bool visible = CanDownloadShapes;

            // Download and import are allowed only for a selected local library.
            SetCanDownloadShapes(
                selectedLibrary.Value != null &&
                !(selectedLibrary.Value is IOnlineShapeLibrary));

            if (CanDownloadShapes != visible)
            {
                OnCanDownloadShapesChanged();
            }
        }

        private void UpdateImportShape()
        {
            bool visible = CanImportShapes;

            SetCanImportShapes(
                selectedLibrary.Value != null &&
                !(selectedLibrary.Value is IOnlineShapeLibrary));

            if (CanImportShapes != visible)
            {
                OnCanImportShapesChanged();
            }
        }

        private void UpdateAddUser()
        {
            bool visible = CanAddUser;

            var viewer = selectedLibrary.Value as IOnlineShapeLibrary;

            // Adding users needs an online library with exactly Administer rights.
            SetCanAddUser(viewer != null && viewer.AccessRights == ShapeLibraryAccessRights.Administer);

            if (CanAddUser != visible)
            {
                OnCanAddUserChanged();
            }
        }

        /// <summary>
        /// Reverse-looks up the selected page in libraryPages. It returns null for the shared page
        /// or when nothing is selected.
        /// </summary>
        private IShapeLibrary GetSelectedShapeLibrary()
        {
            KryptonPage page = kryptonNavigatorMain.SelectedPage;
            if (page != null)
            {
                foreach (KeyValuePair<IShapeLibrary, KryptonPage> pair in libraryPages)
                {
                    if (pair.Value == page)
                    {
                        return pair.Key;
                    }
                }
            }

            return null;
        }

        private ShapeLibraryViewControl GetShapeLibraryViewControl(KryptonPage page)
        {
            // Relies on the viewer being the first control of every library page. Pages without
            // controls yield null.
            if (page.Controls.Count > 0)
            {
                return page.Controls[0] as ShapeLibraryViewControl;
            }

            return null;
        }

        private ShapeLibraryViewControl GetShapeLibraryViewControl(IShapeLibrary library)
        {
            KryptonPage page;
            if (libraryPages.TryGetValue(library, out page))
            {
                return GetShapeLibraryViewControl(page);
            }

            return null;
        }

        private IEnumerable<ShapeLibraryViewControl> GetShapeLibraryViewControls()
        {
            List<ShapeLibraryViewControl> result = new List<ShapeLibraryViewControl>();

            ShapeLibraryViewControl viewer;

            foreach (KeyValuePair<IShapeLibrary, KryptonPage> pair in libraryPages)
            {
                viewer = GetShapeLibraryViewControl(pair.Value);

                if (viewer != null)
                {
                    result.Add(viewer);
                }
            }

            return result;
        }

        private ShapeLibraryViewControl GetSelectedShapeLibraryViewControl()
        {
            KryptonPage page = kryptonNavigatorMain.SelectedPage;
            if (page != null)
            {
                return GetShapeLibraryViewControl(page);
            }

            return null;
        }

        private IEnumerable<DownloadLinkPanel> GetDownloadLinkPanels()
        {
            List<DownloadLinkPanel> result = new List<DownloadLinkPanel>();

            foreach (KeyValuePair<IShapeLibrary, KryptonPage> pair in libraryPages)
            {
                // Only local pages carry a download panel, and it is always at index 1.
                if (!(pair.Key is IOnlineShapeLibrary) && pair.Value.Controls.Count >= 2)
                {
                    DownloadLinkPanel linkPanel = pair.Value.Controls[1] as DownloadLinkPanel;

                    if (linkPanel != null)
                    {
                        result.Add(linkPanel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only online libraries have editable properties, and only a changed name is sent. If the
        /// viewer rejects the update, the method returns early and focus is not restored.
        /// </summary>
        private void ShowShapeLibraryProperties(ShapeLibraryViewControl viewer)
        {
            IOnlineShapeLibrary shapeLibrary = viewer.GetShapeLibrary() as IOnlineShapeLibrary;

            if (shapeLibrary == null)
            {
                return;
            }

            using (LibraryPropertiesForm form = new LibraryPropertiesForm())
            {
                form.SetLibraryName(shapeLibrary.Name);
                form.SetLibraryId(shapeLibrary.Id);
                form.SetLibraryAccessRights(shapeLibrary.AccessRights);
                form.SetIsLibraryReadOnly(shapeLibrary.IsReadOnly);

                DialogResult dialogResult = form.ShowDialog(this);

                if (dialogResult == DialogResult.OK)
                {
                    Dictionary<ShapeLibraryProperty, object> properties = new Dictionary<ShapeLibraryProperty, object>();

                    if (form.GetLibraryName() != shapeLibrary.Name)
                    {
                        properties.Add(ShapeLibraryProperty.Name, form.GetLibraryName());
                    }

                    if (properties.Count > 0)
                    {
                        if (!viewer.UpdateProperties(properties))
                        {
                            return;
                        }
                    }
                }

                //Focus to parent Quatator window.
                this.Focus();
            }
        }


        private void AddShapeLibraryButton_Click(object sender, EventArgs e)
        {
            AddOnlineShapeLibrary();
        }

        private void AddUserMenuItem_Click(object sender, EventArgs e)
        {
            AddUser();
        }

        private void RemoveShapeLibraryMenuItem_Click(object sender, EventArgs e)
        {
            RemoveSelectedShapeLibrary();
        }

        private void RemoveShapeLibraryCompletelyMenuItem_Click(object sender, EventArgs e)
        {
            RemoveSelectedShapeLibraryCompletely();
        }

        private void ShapeLibrarySettingsMenuItem_Click(object sender, EventArgs e)
        {
            ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                ShowShapeLibraryProperties(viewer);
            }
        }

        /// <summary>
        /// The add-user item, its separator and the complete-removal item show only for a selected
        /// online library with Administer rights.
        /// </summary>
        private void ShapeLibraryContextMenu_Opening(object sender, CancelEventArgs e)
        {
            IOnlineShapeLibrary library = selectedLibrary.Value as IOnlineShapeLibrary;

            _addUserMenuItem.Visible = library != null && library.AccessRights == ShapeLibraryAccessRights.Administer;
            toolStripSeparatorUser.Visible = library != null && library.AccessRights == ShapeLibraryAccessRights.Administer;
            _removeShapeLibraryCompletelyMenuItem.Visible = library != null && library.AccessRights == ShapeLibraryAccessRights.Administer;
        }

        private void kryptonSearchTextBox_TextChanged(object sender, EventArgs e)
        {
            // The search text applies only to the selected viewer. Other tabs receive it when they
            // are selected.
            ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                viewer.SetSearchText(kryptonSearchTextBox.Text);
            }
        }

        private void kryptonNavigatorMain_SelectedPageChanged(object sender, EventArgs e)
        {
            ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                // Reapplies the current search to the newly shown viewer so the filter follows the
                // user across tabs.
                viewer.SetSearchText(kryptonSearchTextBox.Text);
                viewer.Select();
            }
            else if (kryptonNavigatorMain.SelectedPage == kryptonPage)
            {
                _sharedShapesView.Select();
            }

            selectedLibrary.Value = GetSelectedShapeLibrary();

            IOnlineShapeLibrary library = selectedLibrary.Value as IOnlineShapeLibrary;

            // Refreshes an online library when its LastUpdated is more than 5 seconds old. Entered
            // at 12:00:10 after an update at 12:00:03, it schedules one; after an update at
            // 12:00:07 it does not.
            if (library != null && library.LastUpdated < DateTime.UtcNow.AddSeconds(-5))
            {
                library.ScheduleUpdate(false);
            }

            UpdateNextPrevButtons();

            // The new selection can change every Can* flag, so all four are recomputed.
            UpdateTrixlets();
        }

        private void kryptonNavigatorMain_TabCountChanged(object sender, EventArgs e)
        {
            UpdateAddLibraryButton();
        }

        private void kryptonNavigatorMain_TabMoved(object sender, TabMovedEventArgs e)
        {
            UpdateNextPrevButtons();
        }

        private void kryptonPrevButton_Click(object sender, EventArgs e)
        {
            kryptonNavigatorMain.PerformPreviousAction();
        }

        private void kryptonNextButton_Click(object sender, EventArgs e)
        {
            kryptonNavigatorMain.PerformNextAction();
        }

        /// <summary>
        /// The page leaves the navigator first, then its viewer is detached from the library and
        /// its handlers. Finally the page is disposed and its map entry dropped.
        /// </summary>
        private void RemoveShapeLibraryPage(IShapeLibrary library)
        {
            KryptonPage page;
            if (libraryPages.TryGetValue(library, out page))
            {
                kryptonNavigatorMain.Pages.Remove(page);

                ShapeLibraryViewControl viewer = GetShapeLibraryViewControl(page);

                if (viewer != null)
                {
                    viewer.SetShapeLibrary(null);
                    viewer.RemoveEnablingAddOrUpdateShapeHandler(Viewer_EnablingAddOrUpdateShape);
                    viewer.RemoveShowingAddShapesHandler(Viewer_ShowingAddShapes);
                    viewer.RemoveEnablingAddShapeToSlideHandler(Viewer_EnablingAddShapeToSlide);
                    viewer.RemoveShapeDataRequestedHandler(Viewer_ShapeDataRequested);
                    viewer.RemoveShapesDataRequestedHandler(Viewer_ShapesDataRequested);
                    viewer.RemoveShapeDragRequestedHandler(viewer_ShapeDragRequested);
                    viewer.RemoveShapeDoubleClickHandler(OnShapeViewerDoubleClick);
                    viewer.RemoveOrderLinkClickHandler(OnShapeViewerOrderLinkClick);
                    viewer.RemovePasteShapeRequestingHandler(viewer_PasteShapeRequesting);
                    viewer.RemovePasteShapeDataRequestedHandler(viewer_PasteShapeDataRequested);
                }

                page.Dispose();
                this.libraryPages.Remove(library);
            }
        }

        /// <summary>
        /// Serves both local and online collections. The page is built asynchronously on the UI
        /// thread, while per-library subscriptions are made immediately on the calling thread.
        /// </summary>
        private void localShapeLibraries_Added(object sender, ItemEventArgs<IShapeLibrary> e)
        {
            ControlUtils.ExecuteThreadSafeAsync(this, () => AddShapeLibraryPage(e.Item));

            if (e.Item is IOnlineShapeLibrary)
            {
                SubscribeOnlineShapeLibrary((IOnlineShapeLibrary)e.Item);
            }
            else
            {
                SubscribeLocalShapeLibrary(e.Item);
            }
        }

        /// <summary>
        /// Hooks are removed before the page removal is queued, so no library event reaches a page
        /// that is being torn down.
        /// </summary>
        private void localShapeLibraries_Removed(object sender, ItemEventArgs<IShapeLibrary> e)
        {
            if (e.Item is IOnlineShapeLibrary)
            {
                UnsubscribeOnlineShapeLibrary((IOnlineShapeLibrary)e.Item);
            }
            else
            {
                UnsubscribeLocalShapeLibrary(e.Item);
            }

            ControlUtils.ExecuteThreadSafeAsync(this, () => RemoveShapeLibraryPage(e.Item));
        }

        private void library_BeforeUpdate(object sender, CancelEventArgs e)
        {
            IOnlineShapeLibrary library = sender as IOnlineShapeLibrary;

            // Starts cancelled, and stays cancelled once the control is disposing.
            e.Cancel = true;

            if (Disposing)
            {
                return;
            }

            ControlUtils.ExecuteThreadSafe(this, () =>
                {
                    if (library != null)
                    {
                        // Only the selected library may update. Every other library's update is
                        // vetoed and its viewer is given an empty Run call.
                        e.Cancel &= (selectedLibrary.Value != library);
                    }

                    if (e.Cancel)
                    {
                        ShapeLibraryViewControl viewer = GetShapeLibraryViewControl(library);

                        if (viewer != null)
                        {
                            viewer.Run(String.Empty, String.Empty, null, false);
                        }
                    }
                });
        }

        private void library_PropertiesChanged(object sender, PropertiesChangedEventArgs<ShapeLibraryProperty> e)
        {
            // Only an access-rights change on the selected library affects the add-shape and
            // add-user flags.
            if (e.Properties.Contains(ShapeLibraryProperty.AccessRights))
            {
                IOnlineShapeLibrary library = sender as IOnlineShapeLibrary;
                if (library != null && selectedLibrary.Value == library)
                {
                    ControlUtils.ExecuteThreadSafe(
                        this,
                        () =>
                        {
                            UpdateAddShape();
                            UpdateAddUser();
                        });
                }
            }
        }

        private void library_NameChanged(object sender, EventArgs e)
        {
            IShapeLibrary library = sender as IShapeLibrary;

            if (library != null)
            {
                // Retitles the tab on the UI thread. A library without a page is ignored.
                ControlUtils.ExecuteThreadSafeAsync(this, () =>
                {
                    KryptonPage page;
                    if (libraryPages.TryGetValue(library, out page))
                    {
                        page.Text = library.Name;
                    }
                });
            }
        }
        private void downloadShapeLibraries_Added(object sender, ItemEventArgs<IShapeLibrary> e)
        {
            // Items in the download collection must be IOnlineShapeLibrary, as the direct cast
            // requires.
            SubscribeDownloadShapeLibrary((IOnlineShapeLibrary)e.Item);
        }

        private void downloadShapeLibraries_Removed(object sender, ItemEventArgs<IShapeLibrary> e)
        {
            UnsubscribeDownloadShapeLibrary((IOnlineShapeLibrary)e.Item);
        }

        private void library_BeforeUpdateDownload(object sender, CancelEventArgs e)
        {
            // Download libraries update only while the download form exists, has a handle, is not
            // disposed and is visible. Every other case stays cancelled.
            e.Cancel = true;

            if (shapeLibraryDownloadForm != null &&
                shapeLibraryDownloadForm.IsHandleCreated &&
                !shapeLibraryDownloadForm.Disposing &&
                !shapeLibraryDownloadForm.IsDisposed)
            {
                ControlUtils.ExecuteThreadSafe(this, () =>
                {
                    e.Cancel = !shapeLibraryDownloadForm.Visible;
                });
            }
        }

        /// <summary>
        /// Loading can change whether the shared page should show.
        /// </summary>
        private void localShapeLibraries_Loaded(object sender, EventArgs e)
        {
            ControlUtils.ExecuteThreadSafe(this, () => UpdateAddLibraryButton());
        }

        /// <summary>
        /// Rebuilds tab order from both collections on the UI thread. Locals sort by their index,
        /// onlines after all locals, unknown locals after listed locals, and unknown onlines last.
        /// Example with 3 locals and 2 onlines: local index 1 has key 1, online index 0 has key 3,
        /// an unlisted local has key 3, and an unlisted online has key 5. OrderBy is stable, so
        /// equal keys keep map order.
        /// </summary>
        private void localShapeLibraries_OrderChanged(object sender, EventArgs e)
        {
            ControlUtils.ExecuteThreadSafeAsync(this, () =>
            {
                object localShapeLibrariesSyncRoot = (localShapeLibraries != null) ? localShapeLibraries.SyncRoot : new object();
                object onlineShapeLibrariesSyncRoot = (onlineShapeLibraries != null) ? onlineShapeLibraries.SyncRoot : new object();

                lock (localShapeLibrariesSyncRoot)
                {
                    lock (onlineShapeLibrariesSyncRoot)
                    {
                        var pages =
                            libraryPages
                                .OrderBy(
                                    (pair) =>
                                    {
                                        int localIndex =
                                            (localShapeLibraries != null) ?
                                            localShapeLibraries.IndexOf(pair.Key) :
                                            -1;

                                        int onlineIndex =
                                            (localIndex == -1) && (onlineShapeLibraries != null) ?
                                            onlineShapeLibraries.IndexOf(pair.Key) :
                                            -1;

                                        if (localIndex != -1)
                                        {
                                            return localIndex;
                                        }
                                        else if (onlineIndex != -1)
                                        {
                                            return
                                                ((localShapeLibraries != null) ? localShapeLibraries.Count() : 0)
                                                +
                                                onlineIndex;
                                        }
                                        else if (pair.Key is IOnlineShapeLibrary)
                                        {
                                            return
                                                ((localShapeLibraries != null) ? localShapeLibraries.Count() : 0)
                                                +
                                                ((onlineShapeLibraries != null) ? onlineShapeLibraries.Count() : 0);
                                        }
                                        else
                                        {
                                            return (localShapeLibraries != null) ? localShapeLibraries.Count() : 0;
                                        }
                                    })
                                .Select(pair => pair.Value);

                        // Layout is suspended while tabs move, and only out-of-place pages are
                        // removed and reinserted. The previous selection is restored afterwards,
                        // because Remove can shift it.
                        kryptonNavigatorMain.SuspendLayout();
                        try
                        {
                            KryptonPage selectedPage = kryptonNavigatorMain.SelectedPage;

                            int index = 0;
                            foreach (KryptonPage page in pages)
                            {
                                if (kryptonNavigatorMain.Pages.IndexOf(page) != index)
                                {
                                    kryptonNavigatorMain.Pages.Remove(page);
                                    kryptonNavigatorMain.Pages.Insert(index, page);
                                }

                                index++;
                            }

                            kryptonNavigatorMain.SelectedPage = selectedPage;
                        }
                        finally
                        {
                            kryptonNavigatorMain.ResumeLayout(true);
                        }
                    }
                }
            });
        }

        private void Viewer_EnablingAddOrUpdateShape(object sender, CancelEventArgs e)
        {
            OnEnablingAddOrUpdateShape(e);
        }
        private void Viewer_ShowingAddShapes(object sender, CancelEventArgs e)
        {
            OnShowingAddShapes(e);
        }
        private void Viewer_EnablingAddShapeToSlide(object sender, CancelEventArgs e)
        {
            OnEnablingAddShapeToSlide(e);
        }

        private void Viewer_ShapeDataRequested(object sender, ShapeDataRequestedEventArgs e)
        {
            OnShapeDataRequested(e);
        }
        private void Viewer_ShapesDataRequested(object sender, ShapesDataRequestedEventArgs e)
        {
            OnShapesDataRequested(e);
        }

        private void viewer_ShapeDragRequested(object sender, ItemEventArgs<TrialShapeControl> e)
        {
            // A viewer's drag request starts the shared controller, which then raises the drag
            // events wired in the constructor.
            dragController.BeginDrag(e.Item);
        }

        private void OnDragControllerDragStart(object sender, DragStartEventArgs e)
        {
            OnShapeDragStart(e);
        }

        private void OnShapeViewerDoubleClick(object sender, ItemEventArgs<TrialShapeControl> e)
        {
            // Passes the shape together with its availability, so the host can treat unavailable
            // shapes differently.
            OnShapeDoubleClick(e.Item.GetShape(), e.Item.IsAvailable());
        }

        private void OnShapeViewerOrderLinkClick(object sender, EventArgs e)
        {
            OnShowFullVersionRequiredMessage();
        }


        private void viewer_PasteShapeRequesting(object sender, CancelEventArgs e)
        {
            ShapeLibraryViewControl viewer = sender as ShapeLibraryViewControl;

            if (viewer != null)
            {
                // A paste is allowed only into the viewer whose library is currently selected;
                // pastes from other viewers are cancelled.
                e.Cancel = !(viewer.GetShapeLibrary() == selectedLibrary.Value);
            }
        }

        private void viewer_PasteShapeDataRequested(object sender, ItemRequestedEventArgs<string> e)
        {
            e.RequestedItem = ClientId;
        }

        /// <summary>
        /// Shows a wait cursor for the whole drop and always resets it. Available online shapes
        /// have their data downloaded first, with the source viewer shown busy, before ShapeDrop is
        /// raised. ShapeDrop is raised for unavailable shapes too, with the flag set to false.
        /// </summary>
        private void OnShapePanelViewerDropRequested(object sender, DropEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                var shape = e.GetShapeControl().GetShape();
                var isAvailable = e.GetShapeControl().IsAvailable();

                if (isAvailable &&
                    shape.Category.ShapeLibrary is IOnlineShapeLibrary)
                {
                    var shapeViewer = e.GetShapeControl().GetParentControl() as BusyIndicator;
                    if (shapeViewer != null)
                    {
                        shapeViewer.ShowLoading(true);
                    }
                    try
                    {
                        DownloadShapeData((IOnlineShape)shape, e.GetDropPosition(), WindowHelper.GetActiveWindowHandle());
                    }
                    finally
                    {
                        if (shapeViewer != null)
                        {
                            shapeViewer.ShowLoading(false);
                        }
                    }
                }
                
                OnShapeDrop(shape, e.GetDropPosition(), isAvailable);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void OnShapePanelViewerDragEnd(object sender, EventArgs e)
        {
            OnShapeDragEnd();
        }

        /// <summary>
        /// Resolves the owning library from a library, a category or a shape with a category.
        /// Anything else yields null.
        /// </summary>
        private static IShapeLibrary GetSourceLibrary(object sender)
        {
            if (sender is IShapeLibrary)
            {
                return (IShapeLibrary)sender;
            }
            else if (sender is ICategory)
            {
                return ((ICategory)sender).ShapeLibrary;
            }
            else if (sender is IShape &&
                ((IShape)sender).Category != null)
            {
                return ((IShape)sender).Category.ShapeLibrary;
            }

            return null;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box adds the viewer's selected shape and moves focus there only
            // if the add succeeded.
            if (e.KeyCode == Keys.Enter)
            {
                ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();
                if (viewer != null)
                {
                    e.Handled = viewer.AddSelectedShape();
                    if (e.Handled)
                    {
                        viewer.Focus();
                    }
                }
            }
            else if (e.KeyCode == Keys.Escape && kryptonSearchTextBox.Text == string.Empty)
            {
                ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();
                if (viewer != null)
                {
                    viewer.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs after InitializeComponent, so these localized texts replace the designer's
        /// defaults.
        /// </summary>
        private void ApplyLanguage()
        {
            kryptonSearchTextBox.DefaultText = Strings.ShapesSearchBox;
            kryptonPage.Text = Strings.SharedShapesTab;
            _addLibraryLinkLabel.Text = Strings.SharedShapesBody;
            _addUserMenuItem.Text = Strings.AddUserMenu;
            _removeShapeLibraryMenuItem.Text = Strings.RemoveShapeLibraryMenu;
            _removeShapeLibraryCompletelyMenuItem.Text = Strings.RemoveShapeLibraryCompletelyMenu;
            _shapeLibrarySettingsMenuItem.Text = Strings.ShapeLibrarySettingsMenu;

            kryptonPrevButton.ToolTipTitle = Strings.SelectPreviousTabButtonTooltipTitle;
            kryptonPrevButton.ToolTipBody = Strings.SelectPreviousTabButtonTooltipBody;
            kryptonNextButton.ToolTipTitle = Strings.SelectNextTabButtonTooltipTitle;
            kryptonNextButton.ToolTipBody = Strings.SelectNextTabButtonTooltipBody;
            addLibraryButton.ToolTipTitle = Strings.AddShapeLibraryButtonTooltipTitle;
            addLibraryButton.ToolTipBody = Strings.AddShapeLibraryButtonTooltipBody;
        }

        /// <summary>
        /// The Prev button shows when the selection is past the first tab. Next is enabled unless
        /// the last tab is selected and shows only when more than one tab is visible. Example: 3
        /// tabs, second selected, so Prev is visible and Next is enabled.
        /// </summary>
        private void UpdateNextPrevButtons()
        {
            kryptonPrevButton.Visible = (kryptonNavigatorMain.SelectedIndex > 0);
            kryptonNextButton.Enabled =
                (kryptonNavigatorMain.SelectedIndex < kryptonNavigatorMain.Pages.Count - 1) ?
                    ButtonEnabled.Container :
                    ButtonEnabled.False;
            kryptonNextButton.Visible = (kryptonNavigatorMain.Pages.Count(page => page.Visible) > 1);
        }

        private void UpdateAddLibraryButton()
        {
            lock (
                ((localShapeLibraries != null) ?
                localShapeLibraries.SyncRoot :
                new object()))
            {
                lock (
                    ((onlineShapeLibraries != null) ?
                    onlineShapeLibraries.SyncRoot :
                    new object()))
                {
                    // The shared page shows only when the local collection is absent or loaded,
                    // and the online collection exists, is loaded and is empty.
                    kryptonPage.Visible =
                        (localShapeLibraries == null || localShapeLibraries.IsLoaded) &&
                        (onlineShapeLibraries != null && onlineShapeLibraries.IsLoaded) &&
                        onlineShapeLibraries.Count() == 0;
                }
            }

            UpdateNextPrevButtons();
        }

        /// <summary>
        /// Blocks while pumping messages until the async request finishes. It returns the data
        /// stream, or null on failure or abort.
        /// </summary>
        private Stream DownloadShapeData(IOnlineShape shape, Point dropPoint, IntPtr handle)
        {
            IRequest<Stream> request = shape.GetProperty<Stream>(ShapeProperty.Data);
            Stream data = null;
            AbortDialog progressPopup = null;

            EventHandler beforeDataDownload = (s, e) =>
            {
                ControlUtils.ExecuteThreadSafe(this, () =>
                {
                    if (progressPopup == null)
                    {
                        progressPopup = new AbortDialog();
                        // Centres the popup horizontally on the drop point and places it just
                        // above. A drop at (500,300) with a 200x80 popup puts it at (400,225).
                        progressPopup.Location = new Point(dropPoint.X - progressPopup.Width / 2, dropPoint.Y - progressPopup.Height + 5);
                        progressPopup.AddAbortedHandler((abortSender, abortArgs) =>
                        {
                            progressPopup.SetMessageText(StringTable.GetString(1022588212));
                            request.Abort(true);
                        });

                        progressPopup.Show(new WindowWrapper(handle));

                        if (handle != IntPtr.Zero)
                        {
                            // The owner window is disabled while the popup is up and re-enabled in
                            // the error path and in finally.
                            WindowHelper.EnableWindow(handle, false);
                        }
                    }
                });
            };

            shape.BeforeDataDownload += beforeDataDownload;
            SynchronizedValue<bool> completed = new SynchronizedValue<bool>(false);
            try
            {
                request.Progress += (s, progressEventArgs) =>
                {
                    // Progress text is not updated once the request is aborted, which is checked
                    // both before and after marshalling.
                    if (!request.IsAborted)
                    {
                        ControlUtils.ExecuteThreadSafe(this, () =>
                        {
                            if (!request.IsAborted && progressPopup != null)
                            {
                                progressPopup.SetMessageText(string.Format(
                                    Strings.DownloadShapeDataStatus,
                                    progressEventArgs.Progress));
                            }
                        });
                    }
                };

                request.ExecuteAsync(
                    stream =>
                    {
                        data = stream;
                        completed.Value = true;
                    },
                    m =>
                    {
                        // An abort is silent. Any other error is logged, closes the popup and
                        // shows an error box.
                        if (!(m is RequestAbortedException))
                        {
                            Logger.Error("Shape data download error.", m);

                            ControlUtils.ExecuteThreadSafe(this, () =>
                            {
                                if (progressPopup != null)
                                {
                                    if (handle != IntPtr.Zero)
                                    {
                                        WindowHelper.EnableWindow(handle, true);
                                    }

                                    progressPopup.Hide();
                                }

                                string errorMessage = Strings.DownloadShapeDataFailure;

                                // For this exception type, a localized DRM note naming the app is
                                // appended to the message.
                                if (m is FasooDrmException)
                                {
                                    errorMessage += "\n\n" + string.Format(Strings.FasooDrmDetected, Consts.AppName);
                                }

                                Dialogs.ShowErrorMessageBox(
                                    this,
                                    m,
                                    errorMessage);

                                if (m is WebApiServerException)
                                {
                                    WebApiServerException e = (WebApiServerException)m;
                                    // These token and authorization errors force a library update
                                    // so its state can be refreshed.
                                    if (e.Error == WebApiServerError.BadToken || 
                                        e.Error == WebApiServerError.ExpiredToken || 
                                        e.Error == WebApiServerError.ClientMismatch || 
                                        e.Error == WebApiServerError.NotAuthorized || 
                                        e.Error == WebApiServerError.ApplicationError)
                                    {
                                        if (shape.Category != null && shape.Category.ShapeLibrary != null)
                                        {
                                            IOnlineShapeLibrary onlineShapeLibrary = shape.Category.ShapeLibrary as IOnlineShapeLibrary;

                                            if (onlineShapeLibrary != null)
                                            {
                                                onlineShapeLibrary.ScheduleUpdate(true);
                                            }
                                        }
                                    }
                                }
                            });
                        }

                        // Set in both callbacks so the wait loop always ends, whether the request
                        // succeeds, fails or is aborted.
                        completed.Value = true;
                    });

                while (!completed.Value)
                {
                    // Application.DoEvents calls are rquired to keep UI responding, animate progress form, and so on.
                    Application.DoEvents();
                }
            }
            finally
            {
                // Always unhooks the handler and closes the popup, even if the wait loop throws.
                shape.BeforeDataDownload -= beforeDataDownload;

                if (progressPopup != null)
                {
                    if (handle != IntPtr.Zero)
                    {
                        WindowHelper.EnableWindow(handle, true);
                    }

                    progressPopup.Hide();
                    progressPopup.Dispose();
                    progressPopup = null;
                }
            }

            return data;
        }

        /// <summary>
        /// Builds the designer layout: a three-row table holding the search panel, the navigator
        /// and an auto-sized empty row. The shared page holds the label and the shared view. The
        /// context menu's item order matches what its Opening handler toggles.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this._shapeLibraryContextMenu = new ContextMenuStrip(this.components);
            this._addUserMenuItem = new ToolStripMenuItem();
            this.toolStripSeparatorUser = new ToolStripSeparator();
            this._removeShapeLibraryMenuItem = new ToolStripMenuItem();
            this._removeShapeLibraryCompletelyMenuItem = new ToolStripMenuItem();
            this.toolStripSeparatorSettings = new ToolStripSeparator();
            this._shapeLibrarySettingsMenuItem = new ToolStripMenuItem();
            this.mainTablePanel = new ButtonTablePanel();
            this.searchPanel = new KryptonPanel();
            this.kryptonSearchTextBox = new SearchTextBox();
            this.navigatorPanel = new KryptonPanel();
            this.kryptonNavigatorMain = new KryptonNavigator();
            this.kryptonPrevButton = new ButtonSpecNavigator();
            this.kryptonNextButton = new ButtonSpecNavigator();
            this.addLibraryButton = new ButtonSpecNavigator();
            this.kryptonPage = new KryptonPage();
            this.sharedShapesTablePanel = new ButtonTablePanel();
            this._addLibraryLinkLabel = new KryptonWrapLabel();
            this._sharedShapesView = new SharedShapesView();
            this._shapeLibraryContextMenu.SuspendLayout();
            this.mainTablePanel.SuspendLayout();
            ((ISupportInitialize)(this.searchPanel)).BeginInit();
            this.searchPanel.SuspendLayout();
            ((ISupportInitialize)(this.navigatorPanel)).BeginInit();
            this.navigatorPanel.SuspendLayout();
            ((ISupportInitialize)(this.kryptonNavigatorMain)).BeginInit();
            this.kryptonNavigatorMain.SuspendLayout();
            ((ISupportInitialize)(this.kryptonPage)).BeginInit();
            this.kryptonPage.SuspendLayout();
            this.sharedShapesTablePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _shapeLibraryContextMenu
            // 
            this._shapeLibraryContextMenu.Font = new Font(StringTable.GetString(1022566642), 9F);
            this._shapeLibraryContextMenu.Items.AddRange(new ToolStripItem[] {
                this._addUserMenuItem,
                this.toolStripSeparatorUser,
                this._removeShapeLibraryMenuItem,
                this._removeShapeLibraryCompletelyMenuItem,
                this.toolStripSeparatorSettings,
                this._shapeLibrarySettingsMenuItem});
            this._shapeLibraryContextMenu.Name = StringTable.GetString(1022588438);
            this._shapeLibraryContextMenu.Size = new Size(237, 104);
            this._shapeLibraryContextMenu.Opening += new CancelEventHandler(this.ShapeLibraryContextMenu_Opening);
            // 
            // _addUserMenuItem
            // 
            this._addUserMenuItem.Name = StringTable.GetString(1022588426);
            this._addUserMenuItem.Size = new Size(236, 22);
            this._addUserMenuItem.Text = StringTable.GetString(1022588475);
            this._addUserMenuItem.Click += new EventHandler(this.AddUserMenuItem_Click);
            // 
            // toolStripSeparatorUser
            // 
            this.toolStripSeparatorUser.Name = StringTable.GetString(1022588629);
            this.toolStripSeparatorUser.Size = new Size(233, 6);
            // 
            // _removeShapeLibraryMenuItem
            // 
            this._removeShapeLibraryMenuItem.Name = StringTable.GetString(1022588609);
            this._removeShapeLibraryMenuItem.Size = new Size(236, 22);
            this._removeShapeLibraryMenuItem.Text = StringTable.GetString(1022588645);
            this._removeShapeLibraryMenuItem.Click += new EventHandler(this.RemoveShapeLibraryMenuItem_Click);
            // 
            // _removeShapeLibraryCompletelyMenuItem
            // 
            this._removeShapeLibraryCompletelyMenuItem.Name = StringTable.GetString(1022588566);
            this._removeShapeLibraryCompletelyMenuItem.Size = new Size(236, 22);
            this._removeShapeLibraryCompletelyMenuItem.Text = StringTable.GetString(1022588592);
            this._removeShapeLibraryCompletelyMenuItem.Visible = false;
            this._removeShapeLibraryCompletelyMenuItem.Click += new EventHandler(this.RemoveShapeLibraryCompletelyMenuItem_Click);
            // 
            // toolStripSeparatorSettings
            // 
            this.toolStripSeparatorSettings.Name = StringTable.GetString(1022588764);
            this.toolStripSeparatorSettings.Size = new Size(233, 6);
            // 
            // _shapeLibrarySettingsMenuItem
            // 
            this._shapeLibrarySettingsMenuItem.Name = StringTable.GetString(1022588744);
            this._shapeLibrarySettingsMenuItem.Size = new Size(236, 22);
            this._shapeLibrarySettingsMenuItem.Text = StringTable.GetString(1022588778);
            this._shapeLibrarySettingsMenuItem.Click += new EventHandler(this.ShapeLibrarySettingsMenuItem_Click);
            // 
            // mainTablePanel
            // 
            this.mainTablePanel.BackColor = Color.Transparent;
            this.mainTablePanel.ColumnCount = 1;
            this.mainTablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.mainTablePanel.Controls.Add(this.searchPanel, 0, 0);
            this.mainTablePanel.Controls.Add(this.navigatorPanel, 0, 1);
            this.mainTablePanel.Dock = DockStyle.Fill;
            this.mainTablePanel.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            this.mainTablePanel.Location = new Point(0, 0);
            this.mainTablePanel.Name = StringTable.GetString(1022588696);
            this.mainTablePanel.RowCount = 3;
            this.mainTablePanel.RowStyles.Add(new RowStyle());
            this.mainTablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.mainTablePanel.RowStyles.Add(new RowStyle());
            this.mainTablePanel.Size = new Size(320, 400);
            this.mainTablePanel.TabIndex = 0;
            // 
            // searchPanel
            // 
            this.searchPanel.AutoSize = true;
            this.searchPanel.Controls.Add(this.kryptonSearchTextBox);
            this.searchPanel.Dock = DockStyle.Top;
            this.searchPanel.Location = new Point(0, 0);
            this.searchPanel.Margin = new Padding(0);
            this.searchPanel.Name = StringTable.GetString(1022588723);
            this.searchPanel.Padding = new Padding(3, 3, 3, 0);
            this.searchPanel.Size = new Size(320, 24);
            this.searchPanel.StateCommon.Draw = InheritBool.False;
            this.searchPanel.TabIndex = 8;
            // 
            // kryptonSearchTextBox
            // 
            this.kryptonSearchTextBox.DefaultText = StringTable.GetString(1022588718);
            this.kryptonSearchTextBox.Dock = DockStyle.Top;
            this.kryptonSearchTextBox.Location = new Point(3, 3);
            this.kryptonSearchTextBox.Name = StringTable.GetString(1022563367);
            this.kryptonSearchTextBox.Size = new Size(314, 21);
            this.kryptonSearchTextBox.StateCommon.Content.Color1 = Color.FromArgb(168, 168, 168);
            this.kryptonSearchTextBox.StateCommon.Content.Font = new Font(StringTable.GetString(1022566642), 9F, FontStyle.Italic);
            this.kryptonSearchTextBox.TabIndex = 7;
            this.kryptonSearchTextBox.TextChanged += new EventHandler(this.kryptonSearchTextBox_TextChanged);
            this.kryptonSearchTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
            // 
            // navigatorPanel
            // 
            this.navigatorPanel.Controls.Add(this.kryptonNavigatorMain);
            this.navigatorPanel.Dock = DockStyle.Fill;
            this.navigatorPanel.Location = new Point(0, 24);
            this.navigatorPanel.Margin = new Padding(0);
            this.navigatorPanel.Name = StringTable.GetString(1022588883);
            this.navigatorPanel.Padding = new Padding(3, 0, 3, 3);
            this.navigatorPanel.Size = new Size(320, 376);
            this.navigatorPanel.StateCommon.Draw = InheritBool.False;
            this.navigatorPanel.TabIndex = 1;
            // 
            // kryptonNavigatorMain
            // 
            this.kryptonNavigatorMain.AllowPageReorder = false;
            this.kryptonNavigatorMain.Bar.TabBorderStyle = TabBorderStyle.RoundedEqualMedium;
            this.kryptonNavigatorMain.Bar.TabStyle = TabStyle.DockActive;
            this.kryptonNavigatorMain.Button.ButtonDisplayLogic = ButtonDisplayLogic.None;
            this.kryptonNavigatorMain.Button.ButtonSpecs.AddRange(new ButtonSpecNavigator[] {
                this.kryptonPrevButton,
                this.kryptonNextButton,
                this.addLibraryButton});
            this.kryptonNavigatorMain.Button.CloseButtonDisplay = ButtonDisplay.Hide;
            this.kryptonNavigatorMain.Button.NextButtonAction = DirectionButtonAction.SelectPage;
            this.kryptonNavigatorMain.Button.PreviousButtonAction = DirectionButtonAction.SelectPage;
            this.kryptonNavigatorMain.Dock = DockStyle.Fill;
            this.kryptonNavigatorMain.Group.GroupBorderStyle = PaletteBorderStyle.ControlCustom3;
            this.kryptonNavigatorMain.Location = new Point(3, 0);
            this.kryptonNavigatorMain.Margin = new Padding(0);
            this.kryptonNavigatorMain.Name = StringTable.GetString(1022588878);
            this.kryptonNavigatorMain.OverrideFocus.Tab.Content.DrawFocus = InheritBool.False;
            this.kryptonNavigatorMain.Pages.AddRange(new KryptonPage[] {
                this.kryptonPage});
            this.kryptonNavigatorMain.SelectedIndex = 0;
            this.kryptonNavigatorMain.Size = new Size(314, 373);
            this.kryptonNavigatorMain.StateCommon.Bar.ButtonEdgeInside = 0;
            this.kryptonNavigatorMain.StateCommon.Bar.ButtonEdgeOutside = 0;
            this.kryptonNavigatorMain.StateCommon.Panel.Draw = InheritBool.False;
            this.kryptonNavigatorMain.StateCommon.Tab.Back.Draw = InheritBool.False;
            this.kryptonNavigatorMain.StateCommon.Tab.Border.Draw = InheritBool.False;
            this.kryptonNavigatorMain.StateCommon.Tab.Border.DrawBorders = PaletteDrawBorders.All;
            this.kryptonNavigatorMain.StateCommon.Tab.Content.Padding = new Padding(-1, 1, -1, 0);
            this.kryptonNavigatorMain.StateSelected.Tab.Back.Draw = InheritBool.True;
            this.kryptonNavigatorMain.StateSelected.Tab.Border.ColorStyle = PaletteColorStyle.Switch25;
            this.kryptonNavigatorMain.StateSelected.Tab.Border.Draw = InheritBool.True;
            this.kryptonNavigatorMain.StateSelected.Tab.Border.DrawBorders = PaletteDrawBorders.All;
            this.kryptonNavigatorMain.StateSelected.Tab.Content.DrawFocus = InheritBool.False;
            this.kryptonNavigatorMain.TabIndex = 8;
            this.kryptonNavigatorMain.ToolTips.AllowButtonSpecToolTips = true;
            this.kryptonNavigatorMain.SelectedPageChanged += new EventHandler(this.kryptonNavigatorMain_SelectedPageChanged);
            this.kryptonNavigatorMain.TabCountChanged += new EventHandler(this.kryptonNavigatorMain_TabCountChanged);
            this.kryptonNavigatorMain.TabMoved += new EventHandler<TabMovedEventArgs>(this.kryptonNavigatorMain_TabMoved);
            // 
            // kryptonPrevButton
            // 
            this.kryptonPrevButton.ToolTipStyle = LabelStyle.SuperTip;
            this.kryptonPrevButton.UniqueName = StringTable.GetString(1022588926);
            this.kryptonPrevButton.Visible = false;
            this.kryptonPrevButton.Click += new EventHandler(this.kryptonPrevButton_Click);
            // 
            // kryptonNextButton
            // 
            this.kryptonNextButton.Enabled = ButtonEnabled.False;
            this.kryptonNextButton.ToolTipStyle = LabelStyle.SuperTip;
            this.kryptonNextButton.UniqueName = StringTable.GetString(1022588825);
            this.kryptonNextButton.Click += new EventHandler(this.kryptonNextButton_Click);
            // 
            // addLibraryButton
            // 
            this.addLibraryButton.ToolTipStyle = LabelStyle.SuperTip;
            this.addLibraryButton.UniqueName = StringTable.GetString(1022588832);
            this.addLibraryButton.Visible = false;
            this.addLibraryButton.Click += new EventHandler(this.AddShapeLibraryButton_Click);
            // 
            // kryptonPage
            // 
            this.kryptonPage.AutoHiddenSlideSize = new Size(200, 200);
            this.kryptonPage.Controls.Add(this.sharedShapesTablePanel);
            this.kryptonPage.Flags = 65534;
            this.kryptonPage.LastVisibleSet = true;
            this.kryptonPage.MinimumSize = new Size(50, 50);
            this.kryptonPage.Name = StringTable.GetString(1022589003);
            this.kryptonPage.Size = new Size(312, 350);
            this.kryptonPage.Text = StringTable.GetString(1022589026);
            this.kryptonPage.ToolTipTitle = StringTable.GetString(1022588958);
            this.kryptonPage.UniqueName = StringTable.GetString(1022588941);
            // 
            // sharedShapesTablePanel
            // 
            this.sharedShapesTablePanel.AutoSize = true;
            this.sharedShapesTablePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.sharedShapesTablePanel.BackColor = Color.Transparent;
            this.sharedShapesTablePanel.ColumnCount = 1;
            this.sharedShapesTablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.sharedShapesTablePanel.Controls.Add(this._addLibraryLinkLabel, 0, 0);
            this.sharedShapesTablePanel.Controls.Add(this._sharedShapesView, 0, 1);
            this.sharedShapesTablePanel.Dock = DockStyle.Top;
            this.sharedShapesTablePanel.Location = new Point(0, 0);
            this.sharedShapesTablePanel.Name = StringTable.GetString(1022589140);
            this.sharedShapesTablePanel.RowCount = 3;
            this.sharedShapesTablePanel.RowStyles.Add(new RowStyle());
            this.sharedShapesTablePanel.RowStyles.Add(new RowStyle());
            this.sharedShapesTablePanel.RowStyles.Add(new RowStyle());
            this.sharedShapesTablePanel.Size = new Size(312, 168);
            this.sharedShapesTablePanel.TabIndex = 1;
            // 
            // _addLibraryLinkLabel
            // 
            this._addLibraryLinkLabel.Dock = DockStyle.Top;
            this._addLibraryLinkLabel.Font = new Font(StringTable.GetString(1022566642), 9F);
            this._addLibraryLinkLabel.ForeColor = Color.FromArgb(30, 57, 91);
            this._addLibraryLinkLabel.Location = new Point(3, 0);
            this._addLibraryLinkLabel.Name = StringTable.GetString(1022589134);
            this._addLibraryLinkLabel.Padding = new Padding(3, 9, 3, 3);
            this._addLibraryLinkLabel.Size = new Size(306, 42);
            this._addLibraryLinkLabel.Text = StringTable.GetString(1022589182);
            // 
            // _sharedShapesView
            // 
            this._sharedShapesView.SetAccountManager(null);
            this._sharedShapesView.AutoSize = true;
            this._sharedShapesView.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._sharedShapesView.BackColor = Color.Transparent;
            this._sharedShapesView.Dock = DockStyle.Top;
            this._sharedShapesView.Location = new Point(3, 45);
            this._sharedShapesView.Name = StringTable.GetString(1022584810);
            this._sharedShapesView.SetDisplayMode(SharedShapesView.DisplayMode.Default);
            this._sharedShapesView.SetOnlineShapeLibraries(null);
            this._sharedShapesView.Size = new Size(306, 120);
            this._sharedShapesView.TabIndex = 0;
            // 
            // ShapeLibraryTaskPane
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.mainTablePanel);
            this.Name = StringTable.GetString(1022589097);
            this.Size = new Size(320, 400);
            this._shapeLibraryContextMenu.ResumeLayout(false);
            this.mainTablePanel.ResumeLayout(false);
            this.mainTablePanel.PerformLayout();
            ((ISupportInitialize)(this.searchPanel)).EndInit();
            this.searchPanel.ResumeLayout(false);
            this.searchPanel.PerformLayout();
            ((ISupportInitialize)(this.navigatorPanel)).EndInit();
            this.navigatorPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.kryptonNavigatorMain)).EndInit();
            this.kryptonNavigatorMain.ResumeLayout(false);
            ((ISupportInitialize)(this.kryptonPage)).EndInit();
            this.kryptonPage.ResumeLayout(false);
            this.kryptonPage.PerformLayout();
            this.sharedShapesTablePanel.ResumeLayout(false);
            this.sharedShapesTablePanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region Protected

        /// <summary>
        /// Selection is deferred with BeginInvoke, so base.OnEnter runs first.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            ShapeLibraryViewControl viewer = GetSelectedShapeLibraryViewControl();

            if (viewer != null)
            {
                // Once this Enter has finished: under Mono, selecting it now raises this Enter again, without end.
                BeginInvoke(new Action(viewer.Select));
            }

            base.OnEnter(e);
        }
        protected override void Dispose(bool disposing)
        {
            // Unhooks all three collections first so they stop calling into a disposed control.
            // The download form is then unhooked and disposed, and the renderer is disposed and
            // cleared.
            if (disposing)
            {
                UnsubscribeLocalShapeLibraryCollection();
                UnsubscribeOnlineShapeLibraryCollection();
                UnsubscribeDownloadShapeLibraryCollection();

                if (shapeLibraryDownloadForm != null)
                {
                    shapeLibraryDownloadForm.CategoryDownload -= DownloadFormCategoryDownload;
                    shapeLibraryDownloadForm.Dispose();
                    shapeLibraryDownloadForm = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Raised by the renderer; the navigator is reattached and the colors reapplied so a new
        /// scheme takes effect.
        /// </summary>
        protected void Renderer_RepaintRequested(object sender, EventArgs e)
        {
            AttachRenderer();
            ApplySchema();
        }

        protected void OnEnablingAddOrUpdateShape(CancelEventArgs e)
        {
            if (EnablingAddOrUpdateShape != null)
            {
                EnablingAddOrUpdateShape(this, e);
            }
        }

        protected void OnShowingAddShapes(CancelEventArgs e)
        {
            if (ShowingAddShapes != null)
            {
                ShowingAddShapes(this, e);
            }
        }

        protected void OnEnablingAddShapeToSlide(CancelEventArgs e)
        {
            if (EnablingAddShapeToSlide != null)
            {
                EnablingAddShapeToSlide(this, e);
            }
        }

        /// <summary>
        /// Creates empty args when none are given and returns them after handlers have run, so the
        /// caller reads whatever data handlers filled in.
        /// </summary>
        protected ShapeDataRequestedEventArgs OnShapeDataRequested(ShapeDataRequestedEventArgs e = null)
        {
            if (e == null)
            {
                e = new ShapeDataRequestedEventArgs();
            }

            if (ShapeDataRequested != null)
            {
                ShapeDataRequested(this, e);
            }

            return e;
        }

        protected ShapesDataRequestedEventArgs OnShapesDataRequested(ShapesDataRequestedEventArgs e = null)
        {
            if (e == null)
            {
                e = new ShapesDataRequestedEventArgs();
            }

            if (ShapesDataRequested != null)
            {
                ShapesDataRequested(this, e);
            }

            return e;
        }

        protected void OnShapeDragStart(DragStartEventArgs e)
        {
            if (ShapeDragStart != null)
            {
                ShapeDragStart(this, e);
            }
        }

        protected void OnShapeDragging(DraggingEventArgs e)
        {
            if (ShapeDragging != null)
            {
                ShapeDragging(this, e);
            }
        }

        /// <summary>
        /// Builds fresh args from the drop details on each call; nothing is raised without
        /// subscribers.
        /// </summary>
        protected void OnShapeDrop(IShape shape, Point dropPosition, bool isAvailable)
        {
            if (ShapeDrop != null)
            {
                ShapeDrop(this, new ShapeDropEventArgs(shape, dropPosition, isAvailable));
            }
        }

        protected void OnShapeDragEnd()
        {
            if (ShapeDragEnd != null)
            {
                ShapeDragEnd(this, EventArgs.Empty);
            }
        }

        protected void OnShapeDoubleClick(IShape shape, bool isAvailable)
        {
            if (ShapeDoubleClick != null)
            {
                ShapeDoubleClick(this, new ShapeDoubleClickEventArgs(shape, isAvailable));
            }
        }

        protected void OnOrderLinkClick()
        {
            if (OrderLinkClick != null)
            {
                OrderLinkClick(this, EventArgs.Empty);
            }
        }

        protected void OnCanAddShapeChanged()
        {
            if (CanAddShapeChanged != null)
            {
                CanAddShapeChanged(this, EventArgs.Empty);
            }
        }

        protected void OnCanDownloadShapesChanged()
        {
            if (CanDownloadShapesChanged != null)
            {
                CanDownloadShapesChanged(this, EventArgs.Empty);
            }
        }

        protected void OnCanImportShapesChanged()
        {
            if (CanImportShapesChanged != null)
            {
                CanImportShapesChanged(this, EventArgs.Empty);
            }
        }

        protected void OnCanAddUserChanged()
        {
            if (CanAddUserChanged != null)
            {
                CanAddUserChanged(this, EventArgs.Empty);
            }
        }

        protected void OnShowFullVersionRequiredMessage()
        {
            if (ShowFullVersionRequiredMessage != null)
            {
                ShowFullVersionRequiredMessage(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
