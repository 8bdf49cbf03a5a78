/*
 * Hosts a PowerPoint add-in on the Add-in Express framework: it builds a ribbon tab, a shape
 * context menu and a per-window task pane, listens to PowerPoint window, selection and slide show
 * events, and ties them to settings, account, license and shape library objects. AddinInitialize
 * creates the logger, settings, account and license managers and the smart-shape helpers, then
 * trims the ribbon with UpdateButtonsVisibility before SetupRibbon and ApplyStrings run. Task pane
 * controls are wired lazily by SetupTaskPaneControl, which creates the shape library collections
 * once and hands the same instances to every pane. Pane capability changes, license activation and
 * credential changes all lead back to SetupRibbon, which recomputes button states from the active
 * window's pane. COM registration also writes platform values into the PowerPoint add-in registry
 * keys for both registry views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.AddIn.TaskPanes;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

#pragma warning disable CS0436 // Type conflicts with imported type

namespace Lantevex.QuataTor.AddIn
{
    /// <summary>
    /// The Guid here is the value AddinRegister reads back as t.GUID and uses to build the add-in
    /// registry key path in RegisterAddInInternal.
    /// </summary>
    [ProgId("_Addin.QuataTor"), Guid("8AB875B8-A88C-40F0-AD5A-CF004189A4E2")]
    public class AddinModule : ADXAddinModule
    {
        #region Private Fields

        /// <summary>
        /// Custom message id. The credentials Changed handler passes it to SendMessage instead of
        /// calling SetupRibbon directly, and AddinModule_OnSendMessage re-runs SetupRibbon only
        /// when it receives this exact value.
        /// </summary>
        private const int UpdateRibbonMessage = 1025;

        /// <summary>
        /// HWNDs of document windows that are currently active. WindowActivate adds an HWND once
        /// and WindowDeactivate removes it. Neither handler ever stores -1.
        /// ArtisTaskPaneWidth_VisibleStateChange checks this list to decide whether a hide event
        /// came from a window the user is working in.
        /// </summary>
        private readonly List<int> _activatedDocWindows = new List<int>();

        /// <summary>
        /// One-shot flag for AddinModule_OnTaskPaneBeforeCreate, so the task pane control's
        /// registry values are written on the first creation that has a ProgID and not on later
        /// ones.
        /// </summary>
        private bool _registerMessageReceived;
        /// <summary>
        /// Created on first use in UpdateOffice2013Theme and released in Dispose.
        /// </summary>
        private UI.Themes.ThemeManager _themeManager;
        /// <summary>
        /// Created in AddinInitialize, or in OnRegister during registration. Most handlers read it
        /// without a null check, so they depend on one of those having run first.
        /// </summary>
        private Core.Settings.SettingsManager _settings;
        /// <summary>
        /// Its Credentials object drives the account button's visibility and the shape library
        /// factory. Its Changed event triggers a ribbon refresh through UpdateRibbonMessage.
        /// </summary>
        private Core.Account.IAccountManager _accountManager;
        /// <summary>
        /// Its IsActivated and LicenseDetails values decide which license buttons SetupRibbon
        /// shows. IsActivatedChanged pushes new state to every pane control.
        /// </summary>
        private Common.Model.Licensing.IAppLicenseManager _licenseManager;
        /// <summary>
        /// One cache instance is shared by EventBridge and SmartOptionsManager, which are both
        /// constructed with it in AddinInitialize.
        /// </summary>
        private ShapeItemCache _shapeItemCache;
        private SmartOptionsManager _smartOptionsManager;
        /// <summary>
        /// Started in AddinStartupComplete and disposed in AddinBeginShutdown, after the
        /// SmartOptionsManager that was built on it.
        /// </summary>
        private EventBridge _eventBridge;
        /// <summary>
        /// Set once by SetupShapeLibrary. Its being non-null is the signal, checked in several task
        /// pane handlers, that the shared collections exist.
        /// </summary>
        private Common.Model.ShapeLibrary.Local.ILocalShapeLibraryCollection _localShapeLibraries;
        /// <summary>
        /// Created only when the online library feature is enabled, so it can stay null.
        /// SetupRibbon and the local load callback check it.
        /// </summary>
        private Common.Model.ShapeLibrary.Online.IOnlineShapeLibraryCollection _onlineShapeLibraries;
        /// <summary>
        /// Created only when download shapes are visible in settings, otherwise null. It is handed
        /// to each pane control as-is.
        /// </summary>
        private Common.Model.ShapeLibrary.Online.IOnlineShapeLibraryCollection _downloadShapeLibraries;
        /// <summary>
        /// Created on the first notification and reused by later ones. It is disposed in Dispose.
        /// </summary>
        private UI.Licensing.TrialNoteForm _trialNoteForm;

        /// <summary>
        /// Task pane definition. Indexing it with a document window yields that window's pane
        /// instance, which GetCurrentTaskPane and EnumerateTaskPanes rely on.
        /// </summary>
        private ADXTaskPane ArtisTaskPaneWidth;
        private ADXRibbonTab ribbonTab1;
        private ADXRibbonGroup ribbonGroup4;
        private ADXRibbonButton ribbonButtonQuataTor;
        private ImageList imageList;
        private ADXPowerPointAppEvents powerPointAppEvents;
        private ADXRibbonGroup ribbonGroupLicense;
        private ADXRibbonButton ribbonButtonLicense;
        private ADXRibbonGroup ribbonGroupInfo;
        private ADXRibbonButton ribbonButtonInfo;
        private ADXRibbonButton ribbonButtonImport;
        private ADXRibbonButton ribbonButtonBuy;
        private ADXRibbonButton ribbonButtonCheckForUpdates;
        private ADXRibbonButton ribbonButtonAddShape;
        private ADXRibbonContextMenu artisContextMenu;
        private ADXRibbonMenuSeparator ribbonMenuSeparator1;
        private ADXRibbonButton ctxtButtonAddShape;
        private ADXRibbonMenuSeparator ribbonMenuSeparator2;
        private ADXRibbonButton ribbonButtonAddShapeLibrary;
        private ADXRibbonGroup ribbonGroupArtis;
        private ADXRibbonButton ribbonButtonAddUser;
        private ADXRibbonButton ribbonButtonAccount;
        private ADXRibbonSeparator ribbonSeparator1;
        private ADXRibbonButton ribbonButtonDownload;
        private ADXRibbonButton ribbonButtonUpgrade;
        private ADXRibbonGroup ribbonGroupCore;
        private ADXRibbonButton ribbonButtonSet;
        private ADXRibbonButton ribbonButtonConfigSmart;
        private ADXRibbonButton ribbonButtonResizetSmart;
        private ADXRibbonGroup ribbonGroupStressTest;
        private ADXRibbonButton ribbonButtonStressTest;
        /// <summary>
        /// Owns every component created in InitializeComponent, so disposing it disposes them.
        /// GetContainer creates one lazily if it is still null.
        /// </summary>
        private IContainer components;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// EnableVisualStyles runs before InitializeComponent so that any controls created
        /// afterwards use visual styles. The captions set afterwards replace the designer values
        /// with the application name.
        /// </summary>
        public AddinModule()
        {
            Application.EnableVisualStyles();

            InitializeComponent();

            // Assigned after InitializeComponent, so it overrides the AddinName set there.
            AddinName = Common.Consts.AppName;

            ribbonTab1.Caption = Common.Consts.AppName;
            ribbonGroupInfo.Caption = Common.Consts.AppName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null whenever the base class's current instance is missing or is not this type.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        /// <summary>
        /// Null when the host is not a PowerPoint application object.
        /// ArtisTaskPaneWidth_VisibleStateChange uses a null result as an early exit.
        /// </summary>
        public Microsoft.Office.Interop.PowerPoint._Application PowerPointApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.PowerPoint._Application;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the container on demand so callers receive one even when InitializeComponent has
        /// not yet run.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }

            return components;
        }

        /// <summary>
        /// Method which will be called by .Net runtime. 
        /// You can take some custom actions necessary for registration. 
        /// </summary>
        /// <param name="t">Type which is being registed for COM</param>        
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            // After the framework's own registration, platform values are written into both the
            // 32-bit and the 64-bit registry views. Either bitness of Office then finds them.
            ADXRegister(t);

            RegisterAddInInternal(t.Assembly, t.GUID, Common.Utilities.Registry.RegistryViewEx.Registry32);
            RegisterAddInInternal(t.Assembly, t.GUID, Common.Utilities.Registry.RegistryViewEx.Registry64);
        }

        /// <summary>
        /// Method which will be called by .Net runtime. 
        /// You can take some custom actions necessary for unregistration. 
        /// </summary>
        /// <param name="t">Type which is being unregisted for COM</param>
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            // Reverses only the framework registration. The PlatformInfo values written during
            // registration are not touched here.
            ADXUnregister(t);
        }

        /// <summary>
        /// Method UninstallControls 
        /// </summary>
        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Designer-style construction of the ribbon tab with six groups, a context menu holding
        /// separator, button, separator, and the event subscriptions. Every control is created with
        /// the components container as owner. Ids and initial captions come from resolved string
        /// resources. ApplyStrings later replaces the captions and tooltips. Several buttons start
        /// disabled until SetupRibbon computes their state. Each button's PropertyChanging handler
        /// swaps in its image, and the context menu button reuses the ribbon AddShape click
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(AddinModule));
            this.ArtisTaskPaneWidth = new ADXTaskPane(this.components);
            this.ribbonTab1 = new ADXRibbonTab(this.components);
            this.ribbonGroup4 = new ADXRibbonGroup(this.components);
            this.ribbonButtonQuataTor = new ADXRibbonButton(this.components);
            this.imageList = new ImageList(this.components);
            this.ribbonButtonAddShapeLibrary = new ADXRibbonButton(this.components);
            this.ribbonGroupArtis = new ADXRibbonGroup(this.components);
            this.ribbonButtonAddShape = new ADXRibbonButton(this.components);
            this.ribbonButtonDownload = new ADXRibbonButton(this.components);
            this.ribbonButtonImport = new ADXRibbonButton(this.components);
            this.ribbonButtonAddUser = new ADXRibbonButton(this.components);
            this.ribbonGroupCore = new ADXRibbonGroup(this.components);
            this.ribbonButtonSet = new ADXRibbonButton(this.components);
            this.ribbonButtonConfigSmart = new ADXRibbonButton(this.components);
            this.ribbonButtonResizetSmart = new ADXRibbonButton(this.components);
            this.ribbonGroupLicense = new ADXRibbonGroup(this.components);
            this.ribbonButtonBuy = new ADXRibbonButton(this.components);
            this.ribbonButtonUpgrade = new ADXRibbonButton(this.components);
            this.ribbonButtonLicense = new ADXRibbonButton(this.components);
            this.ribbonGroupInfo = new ADXRibbonGroup(this.components);
            this.ribbonButtonAccount = new ADXRibbonButton(this.components);
            this.ribbonSeparator1 = new ADXRibbonSeparator(this.components);
            this.ribbonButtonCheckForUpdates = new ADXRibbonButton(this.components);
            this.ribbonButtonInfo = new ADXRibbonButton(this.components);
            this.ribbonGroupStressTest = new ADXRibbonGroup(this.components);
            this.ribbonButtonStressTest = new ADXRibbonButton(this.components);
            this.powerPointAppEvents = new ADXPowerPointAppEvents(this.components);
            this.artisContextMenu = new ADXRibbonContextMenu(this.components);
            this.ribbonMenuSeparator1 = new ADXRibbonMenuSeparator(this.components);
            this.ctxtButtonAddShape = new ADXRibbonButton(this.components);
            this.ribbonMenuSeparator2 = new ADXRibbonMenuSeparator(this.components);
            // 
            // ArtisTaskPaneWidth
            // 
            this.ArtisTaskPaneWidth.ControlProgID = StringResolver.ResolveString(-1104244122);
            this.ArtisTaskPaneWidth.Height = 600;
            this.ArtisTaskPaneWidth.OutlookWindows = ADXCTPOutlookWindow.None;
            this.ArtisTaskPaneWidth.SupportedApps = ADXOfficeHostApp.ohaPowerPoint;
            this.ArtisTaskPaneWidth.Title = StringResolver.ResolveString(-1104244151);
            this.ArtisTaskPaneWidth.Width = 320;
            this.ArtisTaskPaneWidth.DockPositionStateChange += new ADXCustomTaskPane_EventHandler(this.ArtisTaskPaneWidth_DockPositionStateChange);
            this.ArtisTaskPaneWidth.VisibleStateChange += new ADXCustomTaskPane_EventHandler(this.ArtisTaskPaneWidth_VisibleStateChange);
            // 
            // ribbonTab1
            // 
            this.ribbonTab1.Caption = StringResolver.ResolveString(-1104244186);
            this.ribbonTab1.Controls.Add(this.ribbonGroup4);
            this.ribbonTab1.Controls.Add(this.ribbonGroupArtis);
            this.ribbonTab1.Controls.Add(this.ribbonGroupCore);
            this.ribbonTab1.Controls.Add(this.ribbonGroupLicense);
            this.ribbonTab1.Controls.Add(this.ribbonGroupInfo);
            this.ribbonTab1.Controls.Add(this.ribbonGroupStressTest);
            this.ribbonTab1.Id = StringResolver.ResolveString(-1104244172);
            this.ribbonTab1.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonGroup4
            // 
            this.ribbonGroup4.Caption = StringResolver.ResolveString(-1104244208);
            this.ribbonGroup4.Controls.Add(this.ribbonButtonQuataTor);
            this.ribbonGroup4.Controls.Add(this.ribbonButtonAddShapeLibrary);
            this.ribbonGroup4.Id = StringResolver.ResolveString(-1104243993);
            this.ribbonGroup4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroup4.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonQuataTor
            // 
            this.ribbonButtonQuataTor.Caption = StringResolver.ResolveString(-1104244028);
            this.ribbonButtonQuataTor.Id = StringResolver.ResolveString(-1104244004);
            this.ribbonButtonQuataTor.Image = 0;
            this.ribbonButtonQuataTor.ImageList = this.imageList;
            this.ribbonButtonQuataTor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonQuataTor.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonQuataTor.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonQuataTor.ToggleButton = true;
            this.ribbonButtonQuataTor.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonQuataTor_OnClick);
            this.ribbonButtonQuataTor.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonQuataTor_PropertyChanging);
            // 
            // imageList
            // 
            this.imageList.ImageStream = (ImageListStreamer)resources.GetObject(StringResolver.ResolveString(-1104244036));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, StringResolver.ResolveString(-1104244070));
            // 
            // ribbonButtonAddShapeLibrary
            // 
            this.ribbonButtonAddShapeLibrary.Caption = StringResolver.ResolveString(-1104243854);
            this.ribbonButtonAddShapeLibrary.Id = StringResolver.ResolveString(-1104243891);
            this.ribbonButtonAddShapeLibrary.Image = 0;
            this.ribbonButtonAddShapeLibrary.ImageList = this.imageList;
            this.ribbonButtonAddShapeLibrary.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddShapeLibrary.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonAddShapeLibrary.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonAddShapeLibrary.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonAddShapeLibrary_OnClick);
            this.ribbonButtonAddShapeLibrary.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonAddShapeLibrary_PropertyChanging);
            // 
            // ribbonGroupArtis
            // 
            this.ribbonGroupArtis.Caption = StringResolver.ResolveString(-1104243914);
            this.ribbonGroupArtis.Controls.Add(this.ribbonButtonAddShape);
            this.ribbonGroupArtis.Controls.Add(this.ribbonButtonDownload);
            this.ribbonGroupArtis.Controls.Add(this.ribbonButtonImport);
            this.ribbonGroupArtis.Controls.Add(this.ribbonButtonAddUser);
            this.ribbonGroupArtis.Id = StringResolver.ResolveString(-1104243958);
            this.ribbonGroupArtis.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupArtis.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonAddShape
            // 
            this.ribbonButtonAddShape.Caption = StringResolver.ResolveString(-1104243736);
            this.ribbonButtonAddShape.Id = StringResolver.ResolveString(-1104243720);
            this.ribbonButtonAddShape.Image = 0;
            this.ribbonButtonAddShape.ImageList = this.imageList;
            this.ribbonButtonAddShape.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddShape.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonAddShape.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonAddShape.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonAddShape_OnClick);
            this.ribbonButtonAddShape.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonAddShape_PropertyChanging);
            // 
            // ribbonButtonDownload
            // 
            this.ribbonButtonDownload.Caption = StringResolver.ResolveString(-1104243750);
            this.ribbonButtonDownload.Enabled = false;
            this.ribbonButtonDownload.Id = StringResolver.ResolveString(-1104243796);
            this.ribbonButtonDownload.Image = 0;
            this.ribbonButtonDownload.ImageList = this.imageList;
            this.ribbonButtonDownload.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonDownload.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonDownload.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonDownload.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonDownload_OnClick);
            this.ribbonButtonDownload.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonDownload_PropertyChanging);
            // 
            // ribbonButtonImport
            // 
            this.ribbonButtonImport.Caption = StringResolver.ResolveString(-1104243824);
            this.ribbonButtonImport.Enabled = false;
            this.ribbonButtonImport.Id = StringResolver.ResolveString(-1104244636);
            this.ribbonButtonImport.Image = 0;
            this.ribbonButtonImport.ImageList = this.imageList;
            this.ribbonButtonImport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonImport.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonImport.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonImport.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonImport_OnClick);
            this.ribbonButtonImport.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonImport_PropertyChanging);
            // 
            // ribbonButtonAddUser
            // 
            this.ribbonButtonAddUser.Caption = StringResolver.ResolveString(-1104244662);
            this.ribbonButtonAddUser.Enabled = false;
            this.ribbonButtonAddUser.Id = StringResolver.ResolveString(-1104244651);
            this.ribbonButtonAddUser.Image = 0;
            this.ribbonButtonAddUser.ImageList = this.imageList;
            this.ribbonButtonAddUser.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddUser.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonAddUser.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonAddUser.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonAddUser_OnClick);
            this.ribbonButtonAddUser.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonAddUser_PropertyChanging);
            // 
            // ribbonGroupCore
            // 
            this.ribbonGroupCore.Caption = StringResolver.ResolveString(-1104244682);
            this.ribbonGroupCore.Controls.Add(this.ribbonButtonSet);
            this.ribbonGroupCore.Controls.Add(this.ribbonButtonConfigSmart);
            this.ribbonGroupCore.Controls.Add(this.ribbonButtonResizetSmart);
            this.ribbonGroupCore.Id = StringResolver.ResolveString(-1104244734);
            this.ribbonGroupCore.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupCore.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonSet
            // 
            this.ribbonButtonSet.Caption = StringResolver.ResolveString(-1104244711);
            this.ribbonButtonSet.Enabled = false;
            this.ribbonButtonSet.Id = StringResolver.ResolveString(-1104244495);
            this.ribbonButtonSet.Image = 0;
            this.ribbonButtonSet.ImageList = this.imageList;
            this.ribbonButtonSet.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSet.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonSet.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonSet.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonSet_OnClick);
            this.ribbonButtonSet.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonSet_PropertyChanging);
            // 
            // ribbonButtonConfigSmart
            // 
            this.ribbonButtonConfigSmart.Caption = StringResolver.ResolveString(-1104244517);
            this.ribbonButtonConfigSmart.Enabled = false;
            this.ribbonButtonConfigSmart.Id = StringResolver.ResolveString(-1104244553);
            this.ribbonButtonConfigSmart.Image = 0;
            this.ribbonButtonConfigSmart.ImageList = this.imageList;
            this.ribbonButtonConfigSmart.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonConfigSmart.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonConfigSmart.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonConfigSmart.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonConfigSmart_OnClick);
            this.ribbonButtonConfigSmart.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonConfigSmart_PropertyChanging);
            // 
            // ribbonButtonResizetSmart
            // 
            this.ribbonButtonResizetSmart.Caption = StringResolver.ResolveString(-1104244578);
            this.ribbonButtonResizetSmart.Enabled = false;
            this.ribbonButtonResizetSmart.Id = StringResolver.ResolveString(-1104244368);
            this.ribbonButtonResizetSmart.Image = 0;
            this.ribbonButtonResizetSmart.ImageList = this.imageList;
            this.ribbonButtonResizetSmart.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonResizetSmart.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonResizetSmart.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonResizetSmart.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonResizetSmart_OnClick);
            this.ribbonButtonResizetSmart.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonResizetSmart_PropertyChanging);
            // 
            // ribbonGroupLicense
            // 
            this.ribbonGroupLicense.Caption = StringResolver.ResolveString(-1104244393);
            this.ribbonGroupLicense.Controls.Add(this.ribbonButtonBuy);
            this.ribbonGroupLicense.Controls.Add(this.ribbonButtonUpgrade);
            this.ribbonGroupLicense.Controls.Add(this.ribbonButtonLicense);
            this.ribbonGroupLicense.Id = StringResolver.ResolveString(-1104244441);
            this.ribbonGroupLicense.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupLicense.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonBuy
            // 
            this.ribbonButtonBuy.Caption = StringResolver.ResolveString(-1104244474);
            this.ribbonButtonBuy.Id = StringResolver.ResolveString(-1104244455);
            this.ribbonButtonBuy.Image = 0;
            this.ribbonButtonBuy.ImageList = this.imageList;
            this.ribbonButtonBuy.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonBuy.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonBuy.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonBuy.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonBuy_OnClick);
            this.ribbonButtonBuy.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonBuy_PropertyChanging);
            // 
            // ribbonButtonUpgrade
            // 
            this.ribbonButtonUpgrade.Caption = StringResolver.ResolveString(-1104244234);
            this.ribbonButtonUpgrade.Id = StringResolver.ResolveString(-1104244284);
            this.ribbonButtonUpgrade.Image = 0;
            this.ribbonButtonUpgrade.ImageList = this.imageList;
            this.ribbonButtonUpgrade.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonUpgrade.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonUpgrade.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonUpgrade.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonUpgrade_OnClick);
            this.ribbonButtonUpgrade.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonBuy_PropertyChanging);
            // 
            // ribbonButtonLicense
            // 
            this.ribbonButtonLicense.Caption = StringResolver.ResolveString(-1104244316);
            this.ribbonButtonLicense.Id = StringResolver.ResolveString(-1104244291);
            this.ribbonButtonLicense.Image = 0;
            this.ribbonButtonLicense.ImageList = this.imageList;
            this.ribbonButtonLicense.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonLicense.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonLicense.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonLicense.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonLicense_OnClick);
            this.ribbonButtonLicense.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonLicense_PropertyChanging);
            // 
            // ribbonGroupInfo
            // 
            this.ribbonGroupInfo.Caption = StringResolver.ResolveString(-1104244186);
            this.ribbonGroupInfo.Controls.Add(this.ribbonButtonAccount);
            this.ribbonGroupInfo.Controls.Add(this.ribbonSeparator1);
            this.ribbonGroupInfo.Controls.Add(this.ribbonButtonCheckForUpdates);
            this.ribbonGroupInfo.Controls.Add(this.ribbonButtonInfo);
            this.ribbonGroupInfo.Id = StringResolver.ResolveString(-1104243101);
            this.ribbonGroupInfo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupInfo.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonAccount
            // 
            this.ribbonButtonAccount.Caption = StringResolver.ResolveString(-1104243080);
            this.ribbonButtonAccount.Id = StringResolver.ResolveString(-1104243127);
            this.ribbonButtonAccount.Image = 0;
            this.ribbonButtonAccount.ImageList = this.imageList;
            this.ribbonButtonAccount.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAccount.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonAccount.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonAccount.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonAccount_OnClick);
            this.ribbonButtonAccount.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonAccount_PropertyChanging);
            // 
            // ribbonSeparator1
            // 
            this.ribbonSeparator1.Id = StringResolver.ResolveString(-1104243158);
            this.ribbonSeparator1.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonCheckForUpdates
            // 
            this.ribbonButtonCheckForUpdates.Caption = StringResolver.ResolveString(-1104243197);
            this.ribbonButtonCheckForUpdates.Id = StringResolver.ResolveString(-1104243173);
            this.ribbonButtonCheckForUpdates.Image = 0;
            this.ribbonButtonCheckForUpdates.ImageList = this.imageList;
            this.ribbonButtonCheckForUpdates.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonCheckForUpdates.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonCheckForUpdates.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonCheckForUpdates.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonCheckForUpdates_OnClick);
            this.ribbonButtonCheckForUpdates.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonCheckForUpdates_PropertyChanging);
            // 
            // ribbonButtonInfo
            // 
            this.ribbonButtonInfo.Caption = StringResolver.ResolveString(-1104242948);
            this.ribbonButtonInfo.Id = StringResolver.ResolveString(-1104243000);
            this.ribbonButtonInfo.Image = 0;
            this.ribbonButtonInfo.ImageList = this.imageList;
            this.ribbonButtonInfo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonInfo.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonInfo.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonInfo.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonInfo_OnClick);
            this.ribbonButtonInfo.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonInfo_PropertyChanging);
            // 
            // ribbonGroupStressTest
            // 
            this.ribbonGroupStressTest.Caption = StringResolver.ResolveString(-1104243033);
            this.ribbonGroupStressTest.Controls.Add(this.ribbonButtonStressTest);
            this.ribbonGroupStressTest.Id = StringResolver.ResolveString(-1104243021);
            this.ribbonGroupStressTest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupStressTest.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonButtonStressTest
            // 
            this.ribbonButtonStressTest.Caption = StringResolver.ResolveString(-1104243058);
            this.ribbonButtonStressTest.Id = StringResolver.ResolveString(-1104243044);
            this.ribbonButtonStressTest.Image = 0;
            this.ribbonButtonStressTest.ImageList = this.imageList;
            this.ribbonButtonStressTest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonStressTest.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ribbonButtonStressTest.Size = ADXRibbonXControlSize.Large;
            this.ribbonButtonStressTest.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonStressTest_OnClick);
            this.ribbonButtonStressTest.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ribbonButtonStressTest_PropertyChanging);
            // 
            // powerPointAppEvents
            // 
            this.powerPointAppEvents.WindowSelectionChange += new ADXHostActiveObject_EventHandler(this.powerPointAppEvents_WindowSelectionChange);
            this.powerPointAppEvents.WindowActivate += new ADXHostWindow_EventHandler(this.powerPointAppEvents_WindowActivate);
            this.powerPointAppEvents.WindowDeactivate += new ADXHostWindow_EventHandler(this.powerPointAppEvents_WindowDeactivate);
            this.powerPointAppEvents.SlideShowBegin += new ADXHostActiveObject_EventHandler(this.powerPointAppEvents_SlideShowBegin);
            this.powerPointAppEvents.SlideShowEnd += new ADXHostActiveObject_EventHandler(this.powerPointAppEvents_SlideShowEnd);
            // 
            // artisContextMenu
            // 
            this.artisContextMenu.ContextMenuNames.AddRange(new string[]
            {
                StringResolver.ResolveString(-1104242820),
                StringResolver.ResolveString(-1104242910),
                StringResolver.ResolveString(-1104242933),
                StringResolver.ResolveString(-1104242702),
                StringResolver.ResolveString(-1104242728),
                StringResolver.ResolveString(-1104242809),
                StringResolver.ResolveString(-1104243605),
                StringResolver.ResolveString(-1104243622)
            });
            this.artisContextMenu.Controls.Add(this.ribbonMenuSeparator1);
            this.artisContextMenu.Controls.Add(this.ctxtButtonAddShape);
            this.artisContextMenu.Controls.Add(this.ribbonMenuSeparator2);
            this.artisContextMenu.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ribbonMenuSeparator1
            // 
            this.ribbonMenuSeparator1.Caption = StringResolver.ResolveString(-1104243652);
            this.ribbonMenuSeparator1.Id = StringResolver.ResolveString(-1104243708);
            this.ribbonMenuSeparator1.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // ctxtButtonAddShape
            // 
            this.ctxtButtonAddShape.Caption = StringResolver.ResolveString(-1104243484);
            this.ctxtButtonAddShape.Id = StringResolver.ResolveString(-1104243513);
            this.ctxtButtonAddShape.Image = 0;
            this.ctxtButtonAddShape.ImageList = this.imageList;
            this.ctxtButtonAddShape.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ctxtButtonAddShape.Ribbons = ADXRibbons.msrPowerPointPresentation;
            this.ctxtButtonAddShape.OnClick += new ADXRibbonOnAction_EventHandler(this.ribbonButtonAddShape_OnClick);
            this.ctxtButtonAddShape.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.ctxtButtonAddShape_PropertyChanging);
            // 
            // ribbonMenuSeparator2
            // 
            this.ribbonMenuSeparator2.Caption = StringResolver.ResolveString(-1104243652);
            this.ribbonMenuSeparator2.Id = StringResolver.ResolveString(-1104243551);
            this.ribbonMenuSeparator2.Ribbons = ADXRibbons.msrPowerPointPresentation;
            // 
            // AddinModule
            // 
            this.AddinName = StringResolver.ResolveString(-1104244186);
            this.Description = StringResolver.ResolveString(-1104243583);
            this.SupportedApps = ADXOfficeHostApp.ohaPowerPoint;
            this.TaskPanes.Add(this.ArtisTaskPaneWidth);
            this.AddinInitialize += new ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.AddinBeginShutdown += new ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnError += new ADXError_EventHandler(this.AddinModule_OnError);
            this.OnSendMessage += new ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            this.OnRegister += new EventHandler(this.AddinModule_OnRegister);
            this.OnTaskPaneBeforeCreate += new ADXTaskPaneBeforeCreate_EventHandler(this.AddinModule_OnTaskPaneBeforeCreate);
            this.OnTaskPaneAfterCreate += new ADXTaskPaneAfterCreate_EventHandler(this.AddinModule_OnTaskPaneAfterCreate);
            this.OnTaskPaneBeforeShow += new ADXTaskPaneBeforeShow_EventHandler(this.AddinModule_OnTaskPaneBeforeShow);
            this.OnTaskPaneAfterShow += new ADXTaskPaneAfterShow_EventHandler(this.AddinModule_OnTaskPaneAfterShow);
            this.OnTaskPaneBeforeDestroy += new ADXTaskPaneBeforeDestroy_EventHandler(this.AddinModule_OnTaskPaneBeforeDestroy);
            this.OfficeColorSchemeChanged += new OfficeColorSchemeChanged_EventHandler(this.AddinModule_OfficeColorSchemeChanged);
        }

        /// <summary>
        /// Returns the pane instance for the active document window, or null when there is no
        /// active window, no instance, or an exception, which is logged. The window is released in
        /// the finally block, so it is released on the early return as well.
        /// </summary>
        private AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance GetCurrentTaskPane()
        {
            try
            {
                var docWindow = PowerPointHelper.GetActiveDocumentWindow();
                try
                {
                    if (docWindow != null)
                    {
                        var taskPane = ArtisTaskPaneWidth [docWindow];
                        if (taskPane != null)
                        {
                            return taskPane;
                        }
                    }
                }
                finally
                {
                    if (docWindow != null)
                    {
                        // The window is only needed for the indexer lookup, so it is released as
                        // soon as the lookup ends.
                        ComHelper.ReleaseComObject(docWindow);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error("Error while trying to get current task pane", ex);
            }

            return null;
        }

        /// <summary>
        /// Null both when there is no current pane and when its control is not a
        /// ShapeLibraryTaskPaneContainer.
        /// </summary>
        private Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer GetCurrentTaskPaneControl()
        {
            var taskPane = GetCurrentTaskPane();
            if (taskPane != null)
            {
                return taskPane.Control as Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer;
            }

            return null;
        }

        /// <summary>
        /// True only when the active window's pane holds a ShapeLibraryTaskPaneContainer.
        /// </summary>
        private bool IsTaskPaneControlValid()
        {
            return GetCurrentTaskPaneControl() != null;
        }

        /// <summary>
        /// With no pane control for the active window the button state is false. Otherwise it
        /// follows the control's CanAddShape flag, which raises CanAddShapeChanged when it changes.
        /// That event leads back to SetupRibbon.
        /// </summary>
        private bool IsAddShapeEnabled()
        {
            var control = GetCurrentTaskPaneControl();
            return control != null && control.CanAddShape;
        }

        /// <summary>
        /// Same rule as IsAddShapeEnabled, applied to the control's CanDownloadShapes flag.
        /// </summary>
        private bool IsDownloadShapesEnabled()
        {
            var control = GetCurrentTaskPaneControl();
            return control != null && control.CanDownloadShapes;
        }

        /// <summary>
        /// Same rule, applied to CanImportShapes.
        /// </summary>
        private bool IsImportShapesEnabled()
        {
            var control = GetCurrentTaskPaneControl();
            return control != null && control.CanImportShapes;
        }

        /// <summary>
        /// Same rule, applied to CanAddUser. SetupRibbon uses the result for visibility as well as
        /// for enabling.
        /// </summary>
        private bool IsAddUserEnabled()
        {
            var control = GetCurrentTaskPaneControl();
            return control != null && control.CanAddUser;
        }

        /// <summary>
        /// Releases the theme manager, settings and trial form. The smart options manager and event
        /// bridge are released earlier, in AddinBeginShutdown. Fields are set to null so a second
        /// Dispose call skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Common.Utilities.Logging.Logger.Verbose("AddinModule Dispose called");

                if (_themeManager != null)
                {
                    _themeManager.Dispose();
                    _themeManager = null;
                }

                if (_settings != null)
                {
                    _settings.Dispose();
                    _settings = null;
                }

                if (_trialNoteForm != null)
                {
                    _trialNoteForm.Dispose();
                    _trialNoteForm = null;
                }
            }

            base.Dispose(disposing);
        }

        private static void RegisterAddInInternal(System.Reflection.Assembly asm, Guid typeGuid, Common.Utilities.Registry.RegistryViewEx registryView)
        {
            var version = asm.GetName().Version.ToString(4);
            // The runtime version string, for example "v4.0.30319", is the value written as
            // "Update".
            var platform = RuntimeEnvironment.GetSystemVersion().ToString();

            Common.Utilities.Logging.Logger.Verbose(
                "RegisterAddIn '{0}' Platform: '{1}'; RegistryView: {2}",
                typeGuid.ToString("B"),
                platform,
                registryView);

            // Becomes true only when the version subkey under LocalMachine was written. Writing
            // PlatformInfo alone leaves it false, so CurrentUser is still attempted.
            var succeeded = false;

            // Registry values under LocalMachine need administrative rights. Without them, or if
            // the keys are missing, the per-user hive below is used instead.
            if (Common.Utilities.Utils.IsAdminUser())
            {
                Common.Utilities.Logging.Logger.Verbose("User has Administrative rights - try to set platform independent version.");
                try
                {
                    using (var rootKey = Common.Utilities.Registry.RegistryKeyExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView))
                    {
                        var keyPath = @"Software\Microsoft\Office\PowerPoint\Addins\" + typeGuid.ToString("B");
                        using (var key = rootKey.OpenSubKey(keyPath, true))
                        {
                            if (key != null)
                            {
                                using (var addInVersions = key.OpenSubKey("PlatformInfo", true))
                                {
                                    if (addInVersions != null)
                                    {
                                        addInVersions.SetValue("Update", platform);
                                        using (var addInVersion = addInVersions.OpenSubKey(version, true))
                                        {
                                            if (addInVersion != null)
                                            {
                                                addInVersion.SetValue("Update", platform);
                                                succeeded = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Utilities.Logging.Logger.Error("Exception while registering platform dependent version", ex);
                }
            }
            else
            {
                Common.Utilities.Logging.Logger.Verbose("User DOES NOT have Administrative rights - cannot set platform independent version.");
            }

            // Reached for non-administrators, for LocalMachine failures or exceptions, and when
            // any LocalMachine key was missing. Errors here are logged, not rethrown.
            if (!succeeded)
            {
                try
                {
                    using (var rootKey = Common.Utilities.Registry.RegistryKeyExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, registryView))
                    {
                        var keyPath = @"Software\Microsoft\Office\PowerPoint\Addins\" + typeGuid.ToString("B");
                        using (var key = rootKey.OpenSubKey(keyPath, true))
                        {
                            if (key != null)
                            {
                                using (var addInVersions = key.OpenSubKey("PlatformInfo", true))
                                {
                                    if (addInVersions != null)
                                    {
                                        addInVersions.SetValue("Update", platform);
                                        using (var addInVersion = addInVersions.OpenSubKey(version, true))
                                        {
                                            if (addInVersion != null)
                                            {
                                                addInVersion.SetValue("Update", platform);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Utilities.Logging.Logger.Error("Exception while registering platform dependent version for current user", ex);
                }
            }
        }

        /// <summary>
        /// A factor of 1.0 for a missing control makes the multiply in HandleScaleFactorChanged and
        /// the divide in OnTaskPaneControlSizeChanged leave sizes unchanged.
        /// </summary>
        private static float GetScaleFactor(Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer control)
        {
            if (control != null)
            {
                return control.ScaleFactor;
            }
            else
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Rewrites the "%TAG%" plus product id segment in the Id of each of the 27 ribbon and
        /// context menu controls. Replace leaves an Id unchanged when the segment is absent. Every
        /// field is dereferenced, so this depends on none of them having been set to null by
        /// UpdateButtonsVisibility.
        /// </summary>
        private void ReplaceIds(string oldProductId, string newProductId)
        {
            ribbonTab1.Id = ribbonTab1.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroup4.Id = ribbonGroup4.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonQuataTor.Id = ribbonButtonQuataTor.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonAddShapeLibrary.Id = ribbonButtonAddShapeLibrary.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroupArtis.Id = ribbonGroupArtis.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonAddShape.Id = ribbonButtonAddShape.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonDownload.Id = ribbonButtonDownload.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonImport.Id = ribbonButtonImport.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonAddUser.Id = ribbonButtonAddUser.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroupCore.Id = ribbonGroupCore.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonSet.Id = ribbonButtonSet.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonConfigSmart.Id = ribbonButtonConfigSmart.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonResizetSmart.Id = ribbonButtonResizetSmart.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroupLicense.Id = ribbonGroupLicense.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonBuy.Id = ribbonButtonBuy.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonUpgrade.Id = ribbonButtonUpgrade.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonLicense.Id = ribbonButtonLicense.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroupInfo.Id = ribbonGroupInfo.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonAccount.Id = ribbonButtonAccount.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonSeparator1.Id = ribbonSeparator1.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonCheckForUpdates.Id = ribbonButtonCheckForUpdates.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonInfo.Id = ribbonButtonInfo.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonGroupStressTest.Id = ribbonGroupStressTest.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonButtonStressTest.Id = ribbonButtonStressTest.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonMenuSeparator1.Id = ribbonMenuSeparator1.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ctxtButtonAddShape.Id = ctxtButtonAddShape.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
            ribbonMenuSeparator2.Id = ribbonMenuSeparator2.Id.Replace(@"%TAG%" + oldProductId, @"%TAG%" + newProductId);
        }

        /// <summary>
        /// Overwrites designer captions and tooltips with localized strings. The null checks cover
        /// exactly the controls UpdateButtonsVisibility may dispose and set to null, which is why
        /// AddinInitialize calls this after that method.
        /// </summary>
        private void ApplyStrings()
        {
            // Artis task pane
            ArtisTaskPaneWidth.Title = string.Format(Common.Localization.Strings.TaskPaneTitle, Common.Consts.AppName);

            // Main views ribbon control
            ribbonButtonQuataTor.Caption = Common.Localization.Strings.ShowShapesButton;
            // The tooltip text has a format placeholder filled with the application name. Other
            // tooltips below follow the same pattern where string.Format is used.
            ribbonButtonQuataTor.SuperTip = string.Format(Common.Localization.Strings.ShowShapesButtonTooltip, Common.Consts.AppName);

            // Add Library ribbon control
            if (ribbonButtonAddShapeLibrary != null)
            {
                ribbonButtonAddShapeLibrary.Caption = Common.Localization.Strings.AddShapeLibraryButton;
                ribbonButtonAddShapeLibrary.SuperTip = string.Format(Common.Localization.Strings.AddShapeLibraryButtonTooltip, Common.Consts.AppName);
            }

            // Add Shape ribbon control
            ribbonButtonAddShape.Caption = Common.Localization.Strings.AddShapeButton;
            ribbonButtonAddShape.SuperTip = string.Format(Common.Localization.Strings.AddShapeButtonTooltip, Common.Consts.AppName);

            // Download ribbon control
            if (ribbonButtonDownload != null)
            {
                ribbonButtonDownload.Caption = Common.Localization.Strings.DownloadShapesButton;
                ribbonButtonDownload.SuperTip = string.Format(Common.Localization.Strings.DownloadShapesButtonTooltip, Common.Consts.AppName);
            }

            // Add Import ribbon control
            ribbonButtonImport.Caption = Common.Localization.Strings.ImportShapesButton;
            // This tooltip's placeholder is filled with the literal "Import" rather than the
            // application name.
            ribbonButtonImport.SuperTip = string.Format(Common.Localization.Strings.ImportShapesButtonTooltip, "Import");

            // Invite User ribbon control
            if (ribbonButtonAddUser != null)
            {
                ribbonButtonAddUser.Caption = Common.Localization.Strings.AddUserButton;
                ribbonButtonAddUser.SuperTip = Common.Localization.Strings.AddUserButtonTooltip;
            }

            // Buy ribbon control
            ribbonButtonBuy.Caption = Common.Localization.Strings.BuyButton;
            ribbonButtonBuy.SuperTip = Common.Localization.Strings.BuyButtonTooltip;

            // Buy/Upgrade ribbon control
            ribbonButtonUpgrade.Caption = Common.Localization.Strings.BuyUpgradeButton;
            ribbonButtonUpgrade.SuperTip = Common.Localization.Strings.BuyUpgradeButtonTooltip;

            // Enter code ribbon control
            ribbonButtonLicense.Caption = Common.Localization.Strings.EnterLicenseButton;
            ribbonButtonLicense.SuperTip = Common.Localization.Strings.EnterLicenseButtonTooltip;

            // Check updates ribbon control
            if (ribbonButtonCheckForUpdates != null)
            {
                ribbonButtonCheckForUpdates.Caption = Common.Localization.Strings.CheckForUpdatesButton;
                ribbonButtonCheckForUpdates.SuperTip = string.Format(Common.Localization.Strings.CheckForUpdatesButtonTooltip, Common.Consts.AppName);
            }

            // Info ribbon control
            ribbonButtonInfo.Caption = Common.Localization.Strings.AboutButton;
            ribbonButtonInfo.SuperTip = Common.Localization.Strings.AboutButtonTooltip;

            // Add shape power point menu
            ctxtButtonAddShape.Caption = string.Format(Common.Localization.Strings.AddShapePowerPointMenu, Common.Consts.AppName);
            ctxtButtonAddShape.SuperTip = string.Format(Common.Localization.Strings.AddShapeButtonTooltip, Common.Consts.AppName);
        }

        /// <summary>
        /// Wires a pane control to the module once. The LocalShapeLibraries null check acts as the
        /// "already set up" marker. It flips only at the end, when the shared libraries are
        /// assigned, so the later call from either AddinModule_OnTaskPaneBeforeShow or
        /// ArtisTaskPaneWidth_VisibleStateChange does nothing.
        /// </summary>
        private void SetupTaskPaneControl(Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer control)
        {
            if (control.LocalShapeLibraries == null)
            {
                control.SizeChanged += this.OnTaskPaneControlSizeChanged;
                control.CanAddShapeChanged += this.OnCanAddShapeChanged;
                control.CanDownloadShapesChanged += this.OnCanDownloadShapesChanged;
                control.CanImportShapesChanged += this.OnCanImportShapesChanged;
                control.CanAddUserChanged += this.OnCanAddUserChanged;
                control.ShowFullVersionRequiredMessage += this.OnShowFullVersionRequiredMessage;
                control.EditAccountClick += this.OnEditAccountClick;
                control.DownloadPanelsExpandedChanged += this.OnDownloadPanelsExpandedChanged;

                control.AccountManager = _accountManager;
                control.SettingsManager = _settings;
                // A snapshot of activation state. OnIsActivatedChanged keeps it current afterwards
                // for every open pane.
                control.IsActivated = _licenseManager.IsActivated;
                control.DownloadPanelsExpanded = _settings.TaskPaneSettings.DownloadPanelExpanded;
                control.ClientId = _settings.ClientId;

                // This must run before the three assignments below, because on the first pane it
                // is what creates the shared collections. On later panes it returns at once and
                // the same instances are reused.
                SetupShapeLibrary();

                control.LocalShapeLibraries = _localShapeLibraries;
                control.OnlineShapeLibraries = _onlineShapeLibraries;
                control.DownloadShapeLibraries = _downloadShapeLibraries;

                // On disposal the handlers are detached and shared references cleared, so a
                // destroyed pane no longer calls into the module or holds the shared collections.
                control.Disposed += (sender, e) =>
                {
                    control.SizeChanged -= this.OnTaskPaneControlSizeChanged;
                    control.CanAddShapeChanged -= this.OnCanAddShapeChanged;
                    control.CanDownloadShapesChanged -= this.OnCanDownloadShapesChanged;
                    control.CanImportShapesChanged -= this.OnCanImportShapesChanged;
                    control.CanAddUserChanged -= this.OnCanAddUserChanged;
                    control.ShowFullVersionRequiredMessage -= this.OnShowFullVersionRequiredMessage;
                    control.EditAccountClick -= this.OnEditAccountClick;
                    control.DownloadPanelsExpandedChanged -= this.OnDownloadPanelsExpandedChanged;

                    // Layout is suspended while four properties are cleared. ResumeLayout(false)
                    // then resumes it without forcing an immediate layout pass.
                    control.SuspendLayout();
                    try
                    {
                        control.AccountManager = null;
                        control.LocalShapeLibraries = null;
                        control.OnlineShapeLibraries = null;
                        control.DownloadShapeLibraries = null;
                    }
                    finally
                    {
                        control.ResumeLayout(false);
                    }
                };
            }
        }

        /// <summary>
        /// Applies the stored visibility, dock position and size to a pane instance. Size is stored
        /// unscaled and multiplied here: stored width 320 with scale 1.25 gives 400.
        /// OnTaskPaneControlSizeChanged performs the inverse division when the user resizes.
        /// </summary>
        private void HandleScaleFactorChanged(AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance taskPaneInstance)
        {
            Common.Utilities.Logging.Logger.Verbose("HandleScaleFactorChanged");

            taskPaneInstance.Visible = _settings.TaskPaneSettings.Visible;
            // Relies on the settings enum sharing numeric values with MsoCTPDockPosition.
            // ArtisTaskPaneWidth_DockPositionStateChange casts in the opposite direction.
            taskPaneInstance.DockPosition = (Microsoft.Office.Core.MsoCTPDockPosition)_settings.TaskPaneSettings.DockPosition;

            var scaleFactor = GetScaleFactor(taskPaneInstance.Control as Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer);

            // Convert.ToInt32 on a float rounds to the nearest integer, with ties going to the
            // even value.
            taskPaneInstance.Width = Convert.ToInt32(_settings.TaskPaneSettings.Width * scaleFactor);
            taskPaneInstance.Height = Convert.ToInt32(_settings.TaskPaneSettings.Height * scaleFactor);
        }

        /// <summary>
        /// Sets the default log level and adds a file listener. With initial set, as OnRegister
        /// does, one log file is used and cleared at start. Otherwise, as AddinInitialize does,
        /// another file is appended to. Callers raise or lower the level from settings afterwards.
        /// If the folder cannot be created the error is logged and no file listener is added.
        /// </summary>
        private void SetupLogger(bool initial)
        {
            Common.Utilities.Logging.Logger.LogLevel = Common.Consts.DefaultLogLevel;

            var logDirectory = Common.Consts.LogFileDirectory;

            try
            {
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error("Cannot create log file folder", ex);
            }

            // Checked again because creation above may have failed. In that case logging continues
            // without a file listener.
            if (Directory.Exists(logDirectory))
            {
                var logFile = System.IO.Path.Combine(logDirectory, initial ? StringResolver.ResolveString(-1104241688) : StringResolver.ResolveString(-1104241890));
                Common.Utilities.Logging.Logger.AddListener(new Common.Utilities.Logging.FileLogListener(logFile, initial ? Common.Utilities.Logging.DeletionMode.Start : Common.Utilities.Logging.DeletionMode.Off));
            }
        }

        /// <summary>
        /// Collects the pane instance of every PowerPoint window that has one. With three windows
        /// where two have panes, the result holds two items. Each window and the collection are
        /// released in finally blocks. An exception partway through is logged and the items
        /// gathered so far are returned.
        /// </summary>
        private IEnumerable<AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance> EnumerateTaskPanes()
        {
            var taskPanes = new List<AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance>();

            try
            {
                var docWindows = PowerPointHelper.GetWindows();
                if (docWindows != null)
                {
                    try
                    {
                        // The COM Windows collection is 1-based, hence the loop from 1 to Count
                        // inclusive.
                        for (int i = 1; i <= docWindows.Count; i++)
                        {
                            var docWindow = docWindows[i];
                            if (docWindow != null)
                            {
                                try
                                {
                                    var taskPane = ArtisTaskPaneWidth [docWindow];
                                    if (taskPane != null)
                                    {
                                        taskPanes.Add(taskPane);
                                    }
                                }
                                finally
                                {
                                    ComHelper.ReleaseComObject(docWindow);
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(docWindows);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error("Error while trying to enumerate task panes", ex);
            }

            return taskPanes;
        }

        /// <summary>
        /// Filters EnumerateTaskPanes down to ShapeLibraryTaskPaneContainer controls. Panes whose
        /// control is missing or of another type are skipped.
        /// </summary>
        private IEnumerable<Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer> EnumerateTaskPaneControls()
        {
            var controls = new List<Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer>();
            try
            {
                var taskPanes = EnumerateTaskPanes();
                foreach (var taskPane in taskPanes)
                {
                    var control = taskPane.Control as Lantevex.QuataTor.AddIn.TaskPanes.ShapeLibraryTaskPaneContainer;
                    if (control != null)
                    {
                        controls.Add(control);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error("Error while enumerating shape library control", ex);
            }

            return controls;
        }

        /// <summary>
        /// Maps the Office color scheme and host major version (14 or above treated as 2010, 16 or
        /// above as 2016) to a UI theme. Schemes not listed keep Silver2010. For example, Black on
        /// version 15 gives Black2010 and on version 16 gives Black2016. Failures in SetTheme are
        /// logged and do not propagate.
        /// </summary>
        private void UpdateOffice2013Theme()
        {
            var theme = Lantevex.QuataTor.UI.Themes.UiTheme.Silver2010;

            var isOffice2010OrLater = this.HostMajorVersion >= 14;
            var isOffice2016OrLater = this.HostMajorVersion >= 16;

            switch (this.OfficeColorScheme)
            {
                case OfficeColorScheme.Blue:
                    theme = isOffice2010OrLater ? Lantevex.QuataTor.UI.Themes.UiTheme.Blue2010 : Lantevex.QuataTor.UI.Themes.UiTheme.Blue2007;
                    break;

                case OfficeColorScheme.Silver:
                    theme = isOffice2010OrLater ? Lantevex.QuataTor.UI.Themes.UiTheme.Silver2010 : Lantevex.QuataTor.UI.Themes.UiTheme.Silver2007;
                    break;

                case OfficeColorScheme.Black:
                    theme = isOffice2016OrLater ? Lantevex.QuataTor.UI.Themes.UiTheme.Black2016 : isOffice2010OrLater ? Lantevex.QuataTor.UI.Themes.UiTheme.Black2010 : Lantevex.QuataTor.UI.Themes.UiTheme.Black2007;
                    break;

                case OfficeColorScheme.White:
                    theme = Lantevex.QuataTor.UI.Themes.UiTheme.White2013;
                    break;

                case OfficeColorScheme.LightGray:
                    theme = Lantevex.QuataTor.UI.Themes.UiTheme.LightGray2013;
                    break;

                case OfficeColorScheme.DarkGray:
                    theme = isOffice2016OrLater ? Lantevex.QuataTor.UI.Themes.UiTheme.DarkGray2016 : Lantevex.QuataTor.UI.Themes.UiTheme.DarkGray2013;
                    break;

                case OfficeColorScheme.Colorful:
                    theme = Lantevex.QuataTor.UI.Themes.UiTheme.Colorful2016;
                    break;
            }

            Common.Utilities.Logging.Logger.Verbose("UpdateOffice2013Theme '{0}'", theme);

            // OnAssemblyLoad and the color scheme handler can both reach this method, so the
            // manager is created on whichever call comes first and reused after that.
            if (_themeManager == null)
            {
                this._themeManager = new UI.Themes.ThemeManager();
            }

            try
            {
                this._themeManager.SetTheme(theme);
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error("Failed to set theme", ex);
            }
        }

        /// <summary>
        /// Runs only while _localShapeLibraries is null, so the collections are created once per
        /// add-in lifetime. The synchronization context captured here is handed to the factory
        /// together with trial limits, credentials and client id. The cache switches are passed
        /// inverted, so DisablePreviewCache true means the preview cache argument is false.
        /// </summary>
        private void SetupShapeLibrary()
        {
            if (_localShapeLibraries == null)
            {
                // Due to some changes .Net in .Net 4.0 Managed Add-In does not have SynchornizationContext.Current in primary thread if there is no GUI objects
                // http://msdn.microsoft.com/en-us/library/ms743695.aspx#Custom
                // http://msdn.microsoft.com/en-us/library/ff142816.aspx
                using (var wnd = new Control())
                {
                    // Create the window to force creation of SynchronizationContext
                }

                // Read after the dummy Control is created above, on the thread that called
                // SetupShapeLibrary.
                var syncContext = SynchronizationContext.Current;

                var factory = new Core.ShapeLibrary.ShapeLibraryCollectionFactory(
                    syncContext,
                    _settings.TrialShapesTotal,
                    _settings.TrialShapesPerCategory,
                    _accountManager.Credentials,
                    _settings.ClientId,
                    !_settings.DisablePreviewCache,
                    !_settings.DisableDataCache);

                _localShapeLibraries = factory.CreateLocalShapeLibraryCollection(
                    Common.Consts.LocalShapeLibrariesDirectory,
                    _settings.ClientId,
                    Common.Consts.ImportDirectory,
                    Common.Consts.ImportBackupDirectory);

                // Left null when the feature is disabled. SetupRibbon and the load callback below
                // check for that.
                if (_settings.IsOnlineShapeLibraryFeatureEnabled)
                {
                    _onlineShapeLibraries = factory.CreateOnlineShapeLibraryCollection(Common.Consts.OnlineShapeLibrariesDirectory);
                }

                if (_settings.IsDownloadShapesVisible)
                {
                    _downloadShapeLibraries = factory.CreateDownloadShapeLibraryCollection(Common.Consts.DownloadShapeLibrariesDirectory);
                }

                // The second callback runs after local loading. It adds a default library when
                // none exist and only then starts loading the online libraries, so the two loads
                // happen in sequence. Failures of either load are logged.
                _localShapeLibraries.LoadAsync(
                    null,
                    () =>
                    {
                        // Add a default library
                        if (_localShapeLibraries.Count() == 0)
                        {
                            _localShapeLibraries.AddShapeLibrary(Common.Localization.Strings.MyShapeLibraryName);
                        }

                        if (_onlineShapeLibraries != null)
                        {
                            _onlineShapeLibraries.LoadAsync(null, null, ex => Common.Utilities.Logging.Logger.Error("Failed to load online shape library", ex));
                        }
                    },
                    ex => Common.Utilities.Logging.Logger.Error("Failed to load shape library", ex));
            }
        }

        /// <summary>
        /// Modal license entry dialog, disposed on close. Validation calls
        /// LicenseForm_LicenseDataValidating, which attempts activation. The upgrade button opens
        /// the upgrade page with the name and code the user typed.
        /// </summary>
        private void ShowEnterLicenseCodeDialog()
        {
            using (var form = new UI.Licensing.EnterLicenseForm())
            {
                form.LicenseDataValidating += new EventHandler<UI.Licensing.LicenseDataValidatingEventArgs>(this.LicenseForm_LicenseDataValidating);
                form.UpgradeButtonClicked += (s, e) => OpenUpgradeLicensePage(e.LicenseName, e.LicenseCode);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The trial note form is created and its title and texts are assigned only on the first
        /// call. Later calls show the same instance again. Its license button opens the license
        /// dialog and closes the note once activation succeeded.
        /// </summary>
        private void ShowNotificationDialog(string formTitle, string titleText, string bodyText)
        {
            if (_trialNoteForm == null)
            {
                _trialNoteForm = new UI.Licensing.TrialNoteForm();
                _trialNoteForm.Text = formTitle;
                _trialNoteForm.TitleText = titleText;
                _trialNoteForm.BodyText = bodyText;

                _trialNoteForm.EnterLicenseCodeClick += (sender, e) =>
                {
                    this.ShowEnterLicenseCodeDialog();

                    var form = sender as Form;
                    // If activation did not succeed the note stays open, so the user can retry or
                    // dismiss it.
                    if ((form != null) && _licenseManager.IsActivated)
                    {
                        form.Close();
                    }
                };
            }

            _trialNoteForm.ShowDialog();
        }

        /// <summary>
        /// Fills the body's placeholder with the application name and shows it through the shared
        /// notification form.
        /// </summary>
        private void ShowFullVersionRequiredDialog()
        {
            this.ShowNotificationDialog(
                Common.Localization.Strings.FullVersionRequiredDialogTitle,
                Common.Localization.Strings.FullVersionRequiredHeader,
                string.Format(Common.Localization.Strings.FullVersionRequiredBody, Common.Consts.AppName));
        }

        /// <summary>
        /// Modal account dialog working on the module's shared account manager.
        /// </summary>
        private void ShowEditAccountDialog()
        {
            using (var form = new UI.Account.AccountForm())
            {
                form.AccountManager = this._accountManager;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Formats the upgrade URL with the license name and code in its two placeholders, then
        /// passes the result to Utils.Execute.
        /// </summary>
        private void OpenUpgradeLicensePage(string licenseName, string licenseCode)
        {
            var url = string.Format(Common.Consts.UpgradeLicenseUrl, licenseName, licenseCode);
            Common.Utilities.Utils.Execute(url);
        }

        /// <summary>
        /// Permanently trims the ribbon based on settings. The Set button and the stress test group
        /// are removed in every case. The other controls are removed only when their setting flag
        /// is off. Removed controls are disposed. Five of them also have their fields set to null,
        /// which ApplyStrings and SetupRibbon test for, so this must run before those two.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            // Remove Set SmartExtension ribbon element
            ribbonGroupCore.Controls.Remove(ribbonButtonSet);
            ribbonButtonSet.Dispose();

            // Remove SmartExtension ribbon elements
            if (!this._settings.IsConfigSmartVisible)
            {
                ribbonGroupCore.Controls.Remove(ribbonButtonConfigSmart);
                ribbonButtonConfigSmart.Dispose();

                ribbonGroupCore.Controls.Remove(ribbonButtonResizetSmart);
                ribbonButtonResizetSmart.Dispose();
            }

            // Remove ribbon->Artis->Task Panle Element            
            if (ribbonGroupCore.Controls.Count == 0)
            {
                ribbonTab1.Controls.Remove(ribbonGroupCore);
                ribbonGroupCore.Dispose();
            }

            // Remove Check for Updates ribbon control            
            if (!this._settings.IsCheckForUpdatesVisible)
            {
                ribbonGroupInfo.Controls.Remove(ribbonButtonCheckForUpdates);
                ribbonButtonCheckForUpdates.Dispose();
                ribbonButtonCheckForUpdates = null;
            }

            // Remove Download ribbon control    
            if (!this._settings.IsDownloadShapesVisible)
            {
                ribbonGroupArtis.Controls.Remove(ribbonButtonDownload);
                ribbonButtonDownload.Dispose();
                ribbonButtonDownload = null;
            }

            // Remove shape library / account / user ribbon controls
            if (!this._settings.IsOnlineShapeLibraryFeatureEnabled)
            {
                ribbonGroup4.Controls.Remove(ribbonButtonAddShapeLibrary);
                ribbonButtonAddShapeLibrary.Dispose();
                ribbonButtonAddShapeLibrary = null;

                ribbonGroupInfo.Controls.Remove(ribbonButtonAccount);
                ribbonButtonAccount.Dispose();
                ribbonButtonAccount = null;

                ribbonGroupArtis.Controls.Remove(ribbonButtonAddUser);
                ribbonButtonAddUser.Dispose();
                ribbonButtonAddUser = null;
            }

            // Remove stress test ribbon group
            ribbonGroupStressTest.Controls.Remove(ribbonButtonStressTest);
            ribbonButtonStressTest.Dispose();
            ribbonTab1.Controls.Remove(ribbonGroupStressTest);
            ribbonGroupStressTest.Dispose();
        }

        /// <summary>
        /// Recomputes ribbon state from the active window's pane control and the license and
        /// account state. The Artis group is visible if any of its remaining buttons is visible. At
        /// most one of Buy and Upgrade is shown. The whole license group is hidden once activated.
        /// For example, not activated and LicenseDetails null leaves Upgrade hidden and Buy shown.
        /// </summary>
        private void SetupRibbon()
        {
            if (ribbonButtonAddShapeLibrary != null)
            {
                // Enabled simply follows the button's own Visible value.
                ribbonButtonAddShapeLibrary.Enabled = ribbonButtonAddShapeLibrary.Visible;
            }

            ribbonButtonAddShape.Enabled = IsAddShapeEnabled();

            if (ribbonButtonDownload != null)
            {
                ribbonButtonDownload.Enabled = IsDownloadShapesEnabled();
            }

            ribbonButtonImport.Enabled = IsImportShapesEnabled();

            if (ribbonButtonAddUser != null)
            {
                // Unlike the other pane-dependent buttons, AddUser is hidden, not just disabled,
                // when the pane cannot add users.
                ribbonButtonAddUser.Visible = IsAddUserEnabled();
                ribbonButtonAddUser.Enabled = ribbonButtonAddUser.Visible;
            }

            ribbonGroupArtis.Visible =
                ribbonButtonAddShape.Visible ||
                (ribbonButtonDownload != null && ribbonButtonDownload.Visible) ||
                ribbonButtonImport.Visible ||
                (ribbonButtonAddUser != null && ribbonButtonAddUser.Visible);

            // Upgrade is offered only when not activated and the existing license details report
            // CanUpgrade.
            ribbonButtonUpgrade.Enabled = !_licenseManager.IsActivated && _licenseManager.LicenseDetails != null && _licenseManager.LicenseDetails.CanUpgrade;
            ribbonButtonUpgrade.Visible = ribbonButtonUpgrade.Enabled;

            // Buy depends on the Upgrade result just computed, which is why this assignment comes
            // after it.
            ribbonButtonBuy.Enabled = !_licenseManager.IsActivated && !ribbonButtonUpgrade.Enabled;
            ribbonButtonBuy.Visible = ribbonButtonBuy.Enabled;

            ribbonButtonLicense.Enabled = !_licenseManager.IsActivated;
            ribbonGroupLicense.Visible = !_licenseManager.IsActivated;

            if (ribbonButtonAccount != null)
            {
                // Shown when credentials exist, or when at least one online library is loaded.
                // Credential changes refresh this through UpdateRibbonMessage.
                ribbonButtonAccount.Visible = (!_accountManager.Credentials.IsEmpty || (_onlineShapeLibraries != null && _onlineShapeLibraries.Count() > 0));
            }

            // The separator is visible only when the account button exists and is visible.
            ribbonSeparator1.Visible = (ribbonButtonAccount != null && ribbonButtonAccount.Visible);

            // The context menu entry mirrors the ribbon AddShape button's visibility.
            ctxtButtonAddShape.Visible = ribbonButtonAddShape.Visible;
        }

        /// <summary>
        /// Startup sequence. The logger comes first so that settings creation can be logged, and
        /// settings then set the log level. Exception hooks, COM add-in logging and data migration
        /// follow. Only after those are the account and license managers and the smart-shape
        /// helpers built. The ribbon work runs last because SetupRibbon reads the license and
        /// account managers.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            SetupLogger(false);

            _settings = new Core.Settings.SettingsManager();
            Common.Utilities.Logging.Logger.LogLevel = _settings.LogLevel;

            Common.Utilities.Logging.Logger.Info(
                StringResolver.ResolveString(-1104242492),
                Common.Consts.AppName,
                Common.Consts.AppVersion,
                this.HostName,
                this.HostVersion,
                this.HostBitness,
                Environment.OSVersion,
                Environment.Version,
                Common.Utilities.Utils.IsActiveDirectoryUser());

            Application.ThreadException += this.OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;
            AppDomain.CurrentDomain.AssemblyLoad += this.OnAssemblyLoad;

            ComAddInScanner.LogComAddIns();

            var stopwatch = Stopwatch.StartNew();
            // The progress callback pumps messages with DoEvents only after 2000 ms have elapsed.
            // A short migration runs without pumping, while a longer one, say at 2500 ms, pumps on
            // every later progress report.
            Core.Migration.AppDataMigration.MigrateAppData(new Common.Utilities.ProgressDelegate(progress =>
            {
                if (stopwatch.ElapsedMilliseconds > 2000)
                {
                    Application.DoEvents();
                }
            }));
            stopwatch.Stop();

            _accountManager = new Core.Account.AccountManager(_settings.ClientId);
            // Credential changes go through SendMessage, and AddinModule_OnSendMessage then calls
            // SetupRibbon.
            _accountManager.Credentials.Changed += (s, args) => this.SendMessage(UpdateRibbonMessage);

            _licenseManager = new Core.Licensing.AppLicenseManager();
            _licenseManager.IsActivatedChanged += this.OnIsActivatedChanged;
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104242544), _licenseManager.IsActivated);

            _shapeItemCache = new ShapeItemCache();
            // The event bridge receives the application event component and the shared cache.
            // SmartOptionsManager is built on both.
            _eventBridge = new EventBridge(powerPointAppEvents, _shapeItemCache);
            _smartOptionsManager = new SmartOptionsManager(_eventBridge, _shapeItemCache);

            // The tab caption is upper-cased only for host major version 15.
            if (this.HostMajorVersion == 15)
            {
                ribbonTab1.Caption = ribbonTab1.Caption.ToUpperInvariant();
            }

            UpdateButtonsVisibility();
            SetupRibbon();
            ApplyStrings();
        }

        /// <summary>
        /// The event bridge starts listening only once host startup has completed.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            _eventBridge.Start();
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104242325));
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104241417));
        }

        /// <summary>
        /// Disposal runs in reverse order of construction: the options manager first, then the
        /// bridge it was built on. Each field is set to null afterwards.
        /// </summary>
        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104241637));

            if (_smartOptionsManager != null)
            {
                _smartOptionsManager.Dispose();
                _smartOptionsManager = null;
            }

            if (_eventBridge != null)
            {
                _eventBridge.Dispose();
                _eventBridge = null;
            }
        }

        /// <summary>
        /// Logs the error. Handled false leaves the framework's own error handling in effect.
        /// </summary>
        private void AddinModule_OnError(ADXErrorEventArgs e)
        {
            Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104248296), e.ADXError);
            e.Handled = false;
        }

        /// <summary>
        /// Messages other than UpdateRibbonMessage are ignored.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            if (e.Message == UpdateRibbonMessage)
            {
                SetupRibbon();
            }
        }

        /// <summary>
        /// Runs during COM registration rather than in a PowerPoint session. It uses the initial,
        /// cleared log file and records the current UTC time as the installation date.
        /// </summary>
        private void AddinModule_OnRegister(object sender, EventArgs e)
        {
            SetupLogger(true);

            _settings = new Core.Settings.SettingsManager();
            Common.Utilities.Logging.Logger.LogLevel = _settings.LogLevel;

            Common.Utilities.Logging.Logger.Info(
                StringResolver.ResolveString(-1104242667),
                Common.Consts.AppName,
                Common.Consts.AppVersion,
                Environment.OSVersion,
                Environment.Version);

            Application.ThreadException += this.OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;

            _settings.InstallationDate = DateTime.UtcNow;
        }

        private void AddinModule_OfficeColorSchemeChanged(object sender, OfficeColorScheme theme)
        {
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104241619), theme);
            UpdateOffice2013Theme();
        }

        /// <summary>
        /// Logs every assembly loaded after AddinInitialize subscribed. When a loaded assembly's
        /// full name starts with a particular resource string, the theme is applied again.
        /// </summary>
        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs e)
        {
            if (e.LoadedAssembly != null)
            {
                Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104242596), e.LoadedAssembly.FullName);

                if (e.LoadedAssembly.FullName.StartsWith(StringResolver.ResolveString(-1104242638)))
                {
                    UpdateOffice2013Theme();
                }
            }
        }

        /// <summary>
        /// Only logs the exception. It does not change how the runtime treats it.
        /// </summary>
        private void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104242365), e.Exception);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception. In that case null is passed to the
            // logger.
            Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104242387), e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Pushes the new activation state to every open pane control, then refreshes the license
        /// buttons through SetupRibbon.
        /// </summary>
        private void OnIsActivatedChanged(object sender, EventArgs e)
        {
            var controls = EnumerateTaskPaneControls();
            foreach (var control in controls)
            {
                control.IsActivated = _licenseManager.IsActivated;
            }

            SetupRibbon();
        }

        /// <summary>
        /// On the first creation with a ProgID, the control type's GUID is looked up and its
        /// registry values written to the default view. The flag is set even if the type lookup
        /// returns null. Creation is cancelled when no window is supplied and the host major
        /// version is 14 or above. The HWND read only feeds the log and stays -1 for non-document
        /// windows or when reading it fails.
        /// </summary>
        private void AddinModule_OnTaskPaneBeforeCreate(object sender, ADXTaskPaneCreateEventArgs e)
        {
            if (!_registerMessageReceived)
            {
                var taskPane = sender as ADXTaskPane;
                if (taskPane != null && taskPane.ControlProgID != null)
                {
                    var controlType = Type.GetTypeFromProgID(taskPane.ControlProgID);
                    if (controlType != null)
                    {
                        RegisterAddInInternal(this.GetType().Assembly, controlType.GUID, Common.Utilities.Registry.RegistryViewEx.Default);
                    }

                    _registerMessageReceived = true;
                }
            }

            // A pane is only created with a window when the host major version is 14 or above.
            if (e.Window == null && this.HostMajorVersion >= 14)
            {
                e.Cancel = true;
            }

            int hwnd = -1;
            if (e.Window is PowerPoint.DocumentWindow)
            {
                try
                {
                    hwnd = ((PowerPoint.DocumentWindow)e.Window).HWND;
                }
                catch
                {
                }
            }

            if (e.Cancel)
            {
                Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104242412), hwnd);
                return;
            }

            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104242212), hwnd);
        }

        /// <summary>
        /// Before any pane control has been set up there are no libraries, so the ribbon refresh
        /// waits until then.
        /// </summary>
        private void AddinModule_OnTaskPaneAfterCreate(object sender, AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance instance, object control)
        {
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104241050));

            if (_localShapeLibraries != null)
            {
                SetupRibbon();
            }
        }

        /// <summary>
        /// Applies the stored size and dock position even when showing is cancelled because the
        /// saved visibility is false. A control is wired here only after the shared libraries
        /// exist. SetupShapeLibrary is reached only through SetupTaskPaneControl, so the very first
        /// control is wired by ArtisTaskPaneWidth_VisibleStateChange.
        /// </summary>
        private void AddinModule_OnTaskPaneBeforeShow(object sender, ADXTaskPaneShowEventArgs e)
        {
            e.Cancel = !_settings.TaskPaneSettings.Visible;

            var instance = e.Instance as AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance;
            if (instance != null)
            {
                HandleScaleFactorChanged(instance);

                if (_localShapeLibraries != null)
                {
                    var control = instance.Control as ShapeLibraryTaskPaneContainer;
                    if (control != null && control.LocalShapeLibraries == null)
                    {
                        SetupTaskPaneControl(control);
                    }
                }
            }

            if (e.Cancel)
            {
                Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104241079));
            }
        }

        private void AddinModule_OnTaskPaneAfterShow(object sender, AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
            if (instance != null)
            {
                SetupRibbon();
            }
        }

        private void AddinModule_OnTaskPaneBeforeDestroy(object sender, AddinExpress.MSO.ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
            Common.Utilities.Logging.Logger.Info(StringResolver.ResolveString(-1104241101));
        }

        /// <summary>
        /// Persists the new dock position. HandleScaleFactorChanged reapplies it to later pane
        /// instances.
        /// </summary>
        private void ArtisTaskPaneWidth_DockPositionStateChange(object sender, object e)
        {
            var customTaskPane = e as Microsoft.Office.Core.CustomTaskPane;
            if (customTaskPane != null)
            {
                _settings.TaskPaneSettings.DockPosition = (Common.Model.Settings.TaskPaneDockPosition)customTaskPane.DockPosition;
            }
        }

        /// <summary>
        /// Keeps all panes, the toggle button and the stored setting in step. A pane becoming
        /// visible is wired up first. For a hide event the window's HWND is read so it can be
        /// checked against the windows currently active.
        /// </summary>
        private void ArtisTaskPaneWidth_VisibleStateChange(object sender, object e)
        {
            if (PowerPointApp == null)
            {
                Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104240927));
                return;
            }

            var customTaskPane = e as Microsoft.Office.Core.CustomTaskPane;
            if (customTaskPane == null)
            {
                Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104240972));
                return;
            }

            Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104240993), customTaskPane.Visible);

            if (customTaskPane.Visible && customTaskPane.ContentControl is ShapeLibraryTaskPaneContainer)
            {
                SetupTaskPaneControl((ShapeLibraryTaskPaneContainer)customTaskPane.ContentControl);
            }

            int hwnd = -1;
            if (!customTaskPane.Visible)
            {
                var docWindow = customTaskPane.Window as PowerPoint.DocumentWindow;
                if (docWindow != null)
                {
                    try
                    {
                        hwnd = docWindow.HWND;
                    }
                    catch (Exception ex)
                    {
                        Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104240826), ex);
                    }
                }
            }

            // The change is propagated when the pane became visible, when it was hidden in an
            // active window, or when no windows remain. Otherwise, for example a hide in a window
            // that is not active, nothing is synchronized.
            if (customTaskPane.Visible || _activatedDocWindows.Contains(hwnd) || PowerPointHelper.GetWindowCount() == 0)
            {
                ribbonButtonQuataTor.Pressed = customTaskPane.Visible;

                foreach (var instance in EnumerateTaskPanes())
                {
                    instance.Visible = customTaskPane.Visible;
                }

                // The stored visibility is not overwritten when the only reason for propagating
                // was that the window count reached zero. A pane hidden because the last window
                // closed therefore stays visible in settings.
                if (customTaskPane.Visible || _activatedDocWindows.Contains(hwnd))
                {
                    _settings.TaskPaneSettings.Visible = customTaskPane.Visible;
                }
            }
            else
            {
                Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104240884));
            }
        }

        /// <summary>
        /// Stores the size in unscaled units. A pane 400 pixels wide at scale 1.25 is saved as 320.
        /// The size is taken from the active window's pane, not from the sender.
        /// </summary>
        private void OnTaskPaneControlSizeChanged(object sender, EventArgs e)
        {
            var taskPane = GetCurrentTaskPane();
            if (taskPane != null)
            {
                var scaleFactor = GetScaleFactor(taskPane.Control as ShapeLibraryTaskPaneContainer);
                _settings.TaskPaneSettings.Width = Convert.ToInt32(taskPane.Width / scaleFactor);
                _settings.TaskPaneSettings.Height = Convert.ToInt32(taskPane.Height / scaleFactor);
            }
        }

        /// <summary>
        /// Each capability change of a pane control triggers a full SetupRibbon pass. The next
        /// three handlers do the same for their own flags.
        /// </summary>
        private void OnCanAddShapeChanged(object sender, EventArgs e)
        {
            SetupRibbon();
        }

        private void OnCanDownloadShapesChanged(object sender, EventArgs e)
        {
            SetupRibbon();
        }

        private void OnCanImportShapesChanged(object sender, EventArgs e)
        {
            SetupRibbon();
        }

        private void OnCanAddUserChanged(object sender, EventArgs e)
        {
            SetupRibbon();
        }

        private void OnShowFullVersionRequiredMessage(object sender, EventArgs e)
        {
            ShowFullVersionRequiredDialog();
        }

        private void OnEditAccountClick(object sender, EventArgs e)
        {
            ShowEditAccountDialog();
        }

        /// <summary>
        /// The sender cast depends on this handler being attached only in SetupTaskPaneControl,
        /// where it is always a ShapeLibraryTaskPaneContainer.
        /// </summary>
        private void OnDownloadPanelsExpandedChanged(object sender, EventArgs e)
        {
            _settings.TaskPaneSettings.DownloadPanelExpanded = ((ShapeLibraryTaskPaneContainer)sender).DownloadPanelsExpanded;
        }

        /// <summary>
        /// Shows smart options only when exactly one shape is selected in an editable document. Any
        /// other selection, or an exception, leaves both flags false, which hides the options and
        /// disables the three core buttons.
        /// </summary>
        private void powerPointAppEvents_WindowSelectionChange(object sender, object hostObj)
        {
            bool hasSingleShape = false;
            bool optionsShown = false;

            try
            {
                var selection = hostObj as PowerPoint.Selection;
                if (selection != null && selection.Type == PowerPoint.PpSelectionType.ppSelectionShapes && PowerPointHelper.IsDocumentEditable())
                {
                    PowerPoint.ShapeRange shapeRange = null;
                    try
                    {
                        // When the selection is inside a group, the child range is used, so a
                        // single shape picked within a group counts as one.
                        if (selection.HasChildShapeRange)
                        {
                            shapeRange = selection.ChildShapeRange;
                        }
                        else
                        {
                            shapeRange = selection.ShapeRange;
                        }

                        if (shapeRange != null && shapeRange.Count == 1)
                        {
                            hasSingleShape = true;
                            optionsShown = _smartOptionsManager.TryShowOptions(shapeRange);
                        }
                    }
                    finally
                    {
                        // The shape range is released whether or not options were shown.
                        if (shapeRange != null)
                        {
                            ComHelper.ReleaseComObject(shapeRange);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104247949), ex);
            }

            ribbonButtonSet.Enabled = hasSingleShape;
            ribbonButtonConfigSmart.Enabled = hasSingleShape;
            ribbonButtonResizetSmart.Enabled = hasSingleShape;

            if (!optionsShown)
            {
                _smartOptionsManager.HideOptions();
            }
        }

        /// <summary>
        /// Records the HWND once. If the HWND cannot be read, the value stays -1 and nothing is
        /// added.
        /// </summary>
        private void powerPointAppEvents_WindowActivate(object sender, object hostObj, object window)
        {
            var docWindow = window as PowerPoint.DocumentWindow;
            if (docWindow != null)
            {
                int hwnd = -1;
                try
                {
                    hwnd = docWindow.HWND;
                }
                catch (Exception ex)
                {
                    Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104240685), ex);
                }

                if (hwnd != -1 && !_activatedDocWindows.Contains(hwnd))
                {
                    _activatedDocWindows.Add(hwnd);
                }
            }
        }

        /// <summary>
        /// Remove does nothing when the HWND was never recorded.
        /// </summary>
        private void powerPointAppEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            var docWindow = window as PowerPoint.DocumentWindow;
            if (docWindow != null)
            {
                int hwnd = -1;
                try
                {
                    hwnd = docWindow.HWND;
                }
                catch (Exception ex)
                {
                    Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104240739), ex);
                }

                if (hwnd != -1)
                {
                    _activatedDocWindows.Remove(hwnd);
                }
            }
        }

        /// <summary>
        /// Hides the pane only for full-screen slide shows. isWindowed starts true, so a failure to
        /// read IsFullScreen leaves the pane alone. A COM error whose message contains a particular
        /// resource string is logged without its exception details.
        /// </summary>
        private void powerPointAppEvents_SlideShowBegin(object sender, object hostObj)
        {
            var slideShowWindow = hostObj as PowerPoint.SlideShowWindow;
            if (slideShowWindow != null)
            {
                bool isWindowed = true;
                try
                {
                    isWindowed = slideShowWindow.IsFullScreen == Microsoft.Office.Core.MsoTriState.msoFalse;
                }
                catch (Exception ex)
                {
                    if (ex is COMException && ex.Message.Contains(StringResolver.ResolveString(-1104248121)))
                    {
                        Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104248148));
                    }
                    else
                    {
                        Common.Utilities.Logging.Logger.Verbose(StringResolver.ResolveString(-1104248148), ex);
                    }
                }

                if (!isWindowed)
                {
                    ArtisTaskPaneWidth.Visible = false;
                }
            }
        }

        /// <summary>
        /// Restores the pane to the visibility stored in settings, which a full-screen show did not
        /// change.
        /// </summary>
        private void powerPointAppEvents_SlideShowEnd(object sender, object hostObj)
        {
            ArtisTaskPaneWidth.Visible = _settings.TaskPaneSettings.Visible;
        }

        /// <summary>
        /// The toggle's pressed state sets the pane definition's visibility. The resulting
        /// visible-state events then run the synchronization in
        /// ArtisTaskPaneWidth_VisibleStateChange.
        /// </summary>
        private void ribbonButtonQuataTor_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ArtisTaskPaneWidth.Visible = pressed;
        }

        /// <summary>
        /// Makes the current pane visible before starting the add-library action. Without a pane
        /// control, a warning is logged instead.
        /// </summary>
        private void ribbonButtonAddShapeLibrary_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var taskPane = GetCurrentTaskPane();
            ShapeLibraryTaskPaneContainer taskPaneControl = null;
            if (taskPane != null)
            {
                taskPaneControl = taskPane.Control as ShapeLibraryTaskPaneContainer;
            }

            if (taskPaneControl != null)
            {
                taskPane.Visible = true;
                taskPaneControl.AddOnlineShapeLibrary();
                return;
            }

            Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104241496));
        }

        /// <summary>
        /// The context menu AddShape entry also uses this handler, so both entries behave the same.
        /// </summary>
        private void ribbonButtonAddShape_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var taskPane = GetCurrentTaskPane();
            ShapeLibraryTaskPaneContainer taskPaneControl = null;
            if (taskPane != null)
            {
                taskPaneControl = taskPane.Control as ShapeLibraryTaskPaneContainer;
            }

            if (taskPaneControl != null)
            {
                taskPane.Visible = true;
                taskPaneControl.AddShape();
                return;
            }

            Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104241294));
        }

        /// <summary>
        /// Same pattern: show the current pane, then start the download. A warning is logged when
        /// there is no pane control.
        /// </summary>
        private void ribbonButtonDownload_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var taskPane = GetCurrentTaskPane();
            ShapeLibraryTaskPaneContainer taskPaneControl = null;
            if (taskPane != null)
            {
                taskPaneControl = taskPane.Control as ShapeLibraryTaskPaneContainer;
            }

            if (taskPaneControl != null)
            {
                taskPane.Visible = true;
                taskPaneControl.DownloadShapes();
                return;
            }

            Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104241364));
        }

        /// <summary>
        /// Same pattern for importing shapes.
        /// </summary>
        private void ribbonButtonImport_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var taskPane = GetCurrentTaskPane();
            ShapeLibraryTaskPaneContainer taskPaneControl = null;
            if (taskPane != null)
            {
                taskPaneControl = taskPane.Control as ShapeLibraryTaskPaneContainer;
            }

            if (taskPaneControl != null)
            {
                taskPane.Visible = true;
                taskPaneControl.ImportShapes();
                return;
            }

            Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104241166));
        }

        /// <summary>
        /// Unlike the other pane actions, this one does not force the pane visible first.
        /// </summary>
        private void ribbonButtonAddUser_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var taskPaneControl = GetCurrentTaskPaneControl();
            if (taskPaneControl != null)
            {
                taskPaneControl.AddUser();
                return;
            }

            Common.Utilities.Logging.Logger.Warn(StringResolver.ResolveString(-1104241232));
        }

        private void ribbonButtonSet_OnClick(object sender, IRibbonControl control, bool pressed)
        {
        }

        /// <summary>
        /// Delegates to the event bridge started in AddinStartupComplete.
        /// </summary>
        private void ribbonButtonConfigSmart_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            _eventBridge.ShowSmartConfiguration();
        }

        /// <summary>
        /// Shows the selection's left, top, width and height in an information box. The shape range
        /// is released before the box is shown. Errors are logged.
        /// </summary>
        private void ribbonButtonResizetSmart_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                var shapeRange = PowerPointHelper.GetSelectedShapes();
                if (shapeRange != null)
                {
                    string message = string.Empty;
                    try
                    {
                        message = string.Format(
                            StringResolver.ResolveString(-1104248211),
                            shapeRange.Left,
                            shapeRange.Top,
                            shapeRange.Width,
                            shapeRange.Height);
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(shapeRange);
                    }

                    UI.Common.Utilities.Dialogs.ShowInfoMessageBox(message);
                }
            }
            catch (Exception ex)
            {
                Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104248272), ex);
            }
        }

        private void ribbonButtonBuy_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Common.Utilities.Utils.Execute(Common.Consts.BuyLicenseUrl);
        }

        /// <summary>
        /// Without license details, empty name and code are passed into the upgrade URL.
        /// </summary>
        private void ribbonButtonUpgrade_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            string licenseName = string.Empty;
            string licenseCode = string.Empty;

            var licenseDetails = _licenseManager.LicenseDetails;
            if (licenseDetails != null)
            {
                licenseName = licenseDetails.LicenseName;
                licenseCode = licenseDetails.LicenseCode;
            }

            OpenUpgradeLicensePage(licenseName, licenseCode);
        }

        private void ribbonButtonLicense_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowEnterLicenseCodeDialog();
        }

        private void ribbonButtonAccount_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowEditAccountDialog();
        }

        private void ribbonButtonCheckForUpdates_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Common.Utilities.Utils.Execute(Common.Consts.CheckForUpdatesUrl);
        }

        /// <summary>
        /// Modal About dialog built on the license manager. Its license button opens the license
        /// entry dialog.
        /// </summary>
        private void ribbonButtonInfo_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (var form = new UI.About.AboutForm(_licenseManager))
            {
                form.EnterLicenseCodeClick += (s, e) => ShowEnterLicenseCodeDialog();
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Runs a 60-second stress test on the active slide's shapes against the first local
        /// library, or null when there is none, and the current pane control. The shapes object is
        /// released afterwards.
        /// </summary>
        private void ribbonButtonStressTest_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var shapes = PowerPointHelper.GetActiveSlideShapes();
            if (shapes != null)
            {
                try
                {
                    var stressTester = new ShapeLibraryStressTester(shapes, _localShapeLibraries.FirstOrDefault(), GetCurrentTaskPaneControl(), TimeSpan.FromSeconds(60));
                    stressTester.Run();
                }
                finally
                {
                    ComHelper.ReleaseComObject(shapes);
                }
            }
        }

        /// <summary>
        /// Supplies the image when the ribbon asks for this control's Image property. Other
        /// property requests pass through unchanged, and the handlers below follow the same
        /// pattern.
        /// </summary>
        private void ctxtButtonAddShape_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAddSmall;
            }
        }

        private void ribbonButtonQuataTor_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconShowShapesLarge;
            }
        }

        private void ribbonButtonAddShapeLibrary_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAddShapeLibraryLarge;
            }
        }

        private void ribbonButtonAddShape_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAddLarge;
            }
        }

        private void ribbonButtonDownload_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconDownloadLarge;
            }
        }

        private void ribbonButtonImport_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconImportShapesLarge;
            }
        }

        private void ribbonButtonAddUser_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAddUserLarge;
            }
        }

        private void ribbonButtonSet_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconCodeEditorLarge;
            }
        }

        private void ribbonButtonConfigSmart_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconConfigSmartResizeLarge;
            }
        }

        private void ribbonButtonResizetSmart_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconShowShapeSizeLarge;
            }
        }

        /// <summary>
        /// The Upgrade button is also wired to this handler, so both buttons get this image.
        /// </summary>
        private void ribbonButtonBuy_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconBuyLarge;
            }
        }

        private void ribbonButtonLicense_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconEnterCodeLarge;
            }
        }

        private void ribbonButtonAccount_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAccountLarge;
            }
        }

        private void ribbonButtonCheckForUpdates_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconCheckForUpdatesLarge;
            }
        }

        private void ribbonButtonInfo_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconAboutLarge;
            }
        }

        private void ribbonButtonStressTest_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Image)
            {
                e.Value = UI.Resources.Resources.IconStressTestLarge;
            }
        }

        /// <summary>
        /// Attempts full activation with the entered name and code. The result and the returned
        /// details go back to the dialog, and the details are passed back whether or not activation
        /// succeeded.
        /// </summary>
        private void LicenseForm_LicenseDataValidating(object sender, UI.Licensing.LicenseDataValidatingEventArgs e)
        {
            Common.Model.Licensing.IAppLicenseDetails licenseDetails;
            e.IsValid = _licenseManager.ActivateFullVersion(e.LicenseName, e.LicenseCode, out licenseDetails);
            e.LicenseDetails = licenseDetails;
        }
        #endregion Methods
    }
}
