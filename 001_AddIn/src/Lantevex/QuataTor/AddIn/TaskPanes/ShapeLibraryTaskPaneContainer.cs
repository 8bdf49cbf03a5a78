namespace Lantevex.QuataTor.AddIn.TaskPanes
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows.Forms;
  using Microsoft.Office.Interop.PowerPoint;
  using Lantevex.QuataTor.Common.Localization;
  using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
  using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
  using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
  using Lantevex.QuataTor.Common.Utilities;
  using Lantevex.QuataTor.Common.Utilities.Logging;
  using Lantevex.QuataTor.Core.Account;
  using Lantevex.QuataTor.Core.Licensing.TrialNoteShape;
  using Lantevex.QuataTor.Core.Settings;
  using Lantevex.QuataTor.UI.Common.Utilities;
  using Lantevex.QuataTor.UI.ShapeLibraryTaskPane;
  using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
  using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.DragDrop;
  using Consts = Lantevex.QuataTor.Common.Consts;
  using IWin32Window = System.Windows.Forms.IWin32Window;

  /// <summary>
  /// COM-visible with a fixed ProgId so the host can create this control through COM by that name.
  /// </summary>
  [ComVisible(true)]
  [ProgId("QuataTor.ShapeLibraryTaskPane")]
  public class ShapeLibraryTaskPaneContainer : UserControl
  {
    private ShapeLibraryTaskPane shapeLibraryTaskPane;

    private IContainer components = null;

    private IntPtr hWnd = IntPtr.Zero;
    private DocumentWindow documentWindow = null;
    private float scaleFactor = 1.0f;

    private Stream trialNoteShapeData = null;
    private String trialNoteShapeDataFormat = String.Empty;

    private SettingsManager settingsManager = null;

    #region ShapeLibraryTaskPaneContainer()

    public ShapeLibraryTaskPaneContainer()
    {
      try
      {
        Logger.Verbose("{0}() : Enter", GetHashCode());

        InitializeComponent();
      }
      catch (Exception ex)
      {
        Logger.Error("Caught exception while new up a ShapeLibraryTaskPaneContainer: ", ex);
        throw;
      }
    }

    #endregion

    #region Events

    public event EventHandler Activated;
    public event EventHandler CanAddShapeChanged;
    public event EventHandler CanDownloadShapesChanged;
    public event EventHandler CanImportShapesChanged;
    public event EventHandler CanAddUserChanged;
    public event EventHandler ShowFullVersionRequiredMessage;
    public event EventHandler EditAccountClick;
    public event EventHandler DownloadPanelsExpandedChanged;

    public event EventHandler<ItemEventArgs<ShapeRange>> ShapesCopying;
    public event EventHandler ShapesCopied;
    public event EventHandler<ItemEventArgs<Shape>> ShapeCopying;
    public event EventHandler ShapeCopied;
    public event EventHandler ShapePasted;

    #endregion

    #region Properties

    public ILocalShapeLibraryCollection LocalShapeLibraries
    {
      get
      {
        return shapeLibraryTaskPane.LocalShapeLibraries;
      }
      set
      {
        shapeLibraryTaskPane.LocalShapeLibraries = value;
      }
    }

    public IOnlineShapeLibraryCollection OnlineShapeLibraries
    {
      get
      {
        return shapeLibraryTaskPane.OnlineShapeLibraries;
      }
      set
      {
        shapeLibraryTaskPane.OnlineShapeLibraries = value;
      }
    }

    public IOnlineShapeLibraryCollection DownloadShapeLibraries
    {
      get
      {
        return shapeLibraryTaskPane.DownloadShapeLibraries;
      }
      set
      {
        shapeLibraryTaskPane.DownloadShapeLibraries = value;
      }
    }

    public IAccountManager AccountManager
    {
      get
      {
        return shapeLibraryTaskPane.AccountManager;
      }
      set
      {
        shapeLibraryTaskPane.AccountManager = value;
      }
    }

    public SettingsManager SettingsManager
    {
      get
      {
        return settingsManager;
      }
      set
      {
        settingsManager = value;
      }
    }

    public Boolean IsActivated
    {
      get
      {
        return shapeLibraryTaskPane.IsActivated;
      }
      set
      {
        shapeLibraryTaskPane.IsActivated = value;
      }
    }

    public Boolean CanAddShape
    {
      get
      {
        return shapeLibraryTaskPane.CanAddShape;
      }
    }

    public Boolean CanDownloadShapes
    {
      get
      {
        return shapeLibraryTaskPane.CanDownloadShapes;
      }
    }

    public Boolean CanImportShapes
    {
      get
      {
        return shapeLibraryTaskPane.CanImportShapes;
      }
    }

    public Boolean CanAddUser
    {
      get
      {
        return shapeLibraryTaskPane.CanAddUser;
      }
    }

    public Boolean DownloadPanelsExpanded
    {
      get
      {
        return shapeLibraryTaskPane.DownloadPanelsExpanded;
      }
      set
      {
        shapeLibraryTaskPane.DownloadPanelsExpanded = value;
      }
    }

    public String ClientId
    {
      get
      {
        return shapeLibraryTaskPane.ClientId;
      }
      set
      {
        shapeLibraryTaskPane.ClientId = value;
      }
    }

    public float ScaleFactor
    {
      get
      {
        return shapeLibraryTaskPane.ScaleFactor;
      }
    }

    #endregion

    #region Methods

    public void AddOnlineShapeLibrary()
    {
      shapeLibraryTaskPane.AddOnlineShapeLibrary();
    }

    public void AddShape()
    {
      // Adding needs a selection in PowerPoint. Without one, the user gets an information box and
      // the pane is not called.
      if (PowerPointHelper.HasSelectedShape())
      {
        shapeLibraryTaskPane.AddShape();
      }
      else
      {
        Dialogs.ShowInfoMessageBox(this, Strings.ShapeSelectionRequired);
      }
    }

    public void DownloadShapes()
    {
      shapeLibraryTaskPane.DownloadShapes();
    }

    public void ImportShapes()
    {
      // Current is read here, on the calling thread. The lambdas may run later, where Current can
      // differ, so they capture this value.
      SynchronizationContext syncContext = SynchronizationContext.Current;
      shapeLibraryTaskPane.ImportShapes(
        (path) => new PowerPointImportReader(path, syncContext),
        (paths) => new PowerPointShapeImporter(paths, syncContext));
    }

    public void AddUser()
    {
      shapeLibraryTaskPane.AddUser();
    }

    #endregion

    #region DefWndProc

    /// <summary>
    /// WM_MOUSEACTIVATE is answered here and not passed to base. A result of 1 asks Windows to
    /// activate the window without discarding the click. Every mouse activation also raises
    /// Activated.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      const int WM_MOUSEACTIVATE = 0x0021;
      if (m.Msg == WM_MOUSEACTIVATE)
      {
        m.Result = new IntPtr(1);
        OnActivated();
      }
      else
      {
        base.WndProc(ref m);
      }
    }

    #endregion

    #region FireEvents

    protected void OnActivated()
    {
      if (Activated != null)
      {
        Activated(this, EventArgs.Empty);
      }
    }

    protected void OnCanAddShape()
    {
      if (CanAddShapeChanged != null)
      {
        CanAddShapeChanged(this, EventArgs.Empty);
      }
    }

    protected void OnCanImportShapesChanged()
    {
      if (CanImportShapesChanged != null)
      {
        CanImportShapesChanged(this, EventArgs.Empty);
      }
    }

    protected void OnCanDownloadShapesChanged()
    {
      if (CanDownloadShapesChanged != null)
      {
        CanDownloadShapesChanged(this, EventArgs.Empty);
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

    protected void OnShapesCopying(ShapeRange shapeRange)
    {
      if (ShapesCopying != null)
      {
        ShapesCopying(this, new ItemEventArgs<ShapeRange>(shapeRange));
      }
    }

    protected void OnShapesCopied()
    {
      if (ShapesCopied != null)
      {
        ShapesCopied(this, EventArgs.Empty);
      }
    }

    protected void OnShapeCopying(Shape shape)
    {
      if (ShapeCopying != null)
      {
        ShapeCopying(this, new ItemEventArgs<Shape>(shape));
      }
    }

    protected void OnShapeCopied()
    {
      if (ShapeCopied != null)
      {
        ShapeCopied(this, EventArgs.Empty);
      }
    }

    protected void OnShapePasted()
    {
      if (ShapePasted != null)
      {
        ShapePasted(this, EventArgs.Empty);
      }
    }

    #endregion

    #region FindDocumentWindowUnderCursor(position)

    /// <summary>
    /// Caches the window under the cursor in hWnd, documentWindow and scaleFactor. The work is
    /// redone only when the handle changes, so repeated drag events over one window reuse the same
    /// COM object and zoom.
    /// </summary>
    private void FindDocumentWindowUnderCursor()
    {
      System.Drawing.Point pt = System.Windows.Forms.Cursor.Position;
      IntPtr windowHandle = NativeMethods.WindowFromPoint(new NativeMethods.NativePoint(pt.X, pt.Y));

      if (windowHandle != hWnd)
      {
        // The previous COM reference is released before it is replaced or cleared.
        if (documentWindow != null)
        {
          ComHelper.ReleaseComObject(documentWindow);
        }

        if (windowHandle != IntPtr.Zero && PowerPointHelper.IsPowerPointWindow(windowHandle))
        {
          //getting document window
          documentWindow = PowerPointHelper.GetDocumentWindowFromHandle(windowHandle);
          hWnd = windowHandle;//set HWND as current window
          //get Zoom of Documentview
          if (documentWindow != null)
          {
            // Zoom is a percentage. For example, 75 gives a scale factor of 0.75.
            scaleFactor = (float)PowerPointHelper.GetWindowZoom(documentWindow) / 100.0f;
          }
          else
          {
            scaleFactor = 1.0f;
          }
        }
        else
        {
          // Any window that is not PowerPoint clears the cache, so ShapeDragging reports CanDrop
          // false.
          documentWindow = null;
          hWnd = IntPtr.Zero;
          scaleFactor = 1.0f;
        }
      }
    }

    #endregion

    #region InitializeTrialNoteShapeData

    /// <summary>
    /// Loaded once and kept for later drops and double-clicks, and disposed in Dispose. If loading
    /// fails, the field stays null and the next call tries again.
    /// </summary>
    private void InitializeTrialNoteShapeData()
    {
      if (trialNoteShapeData == null)
      {
        try
        {
          // Sets trialNoteShapeData and trialNoteShapeDataFormat
          trialNoteShapeData = TrialNoteShapeFactory.GetTrialNoteShapeData(out trialNoteShapeDataFormat);
        }
        catch (Exception ex2)
        {
          Logger.Error("Caught exception while initializing TrialNoteShape: ", ex2);
        }
      }
    }

    #endregion

    #region ShapeLibraryTaskPane_ShapeDataRequested

    /// <summary>
    /// Captures the current selection through the clipboard. ShapesCopied is raised even if Copy
    /// throws. Every failure, including an empty selection, ends in one error box after the range
    /// is released.
    /// </summary>
    private void ShapeLibraryTaskPane_ShapeDataRequested(
      Object sender,
      ShapeDataRequestedEventArgs e)
    {
      String dataFormat = String.Empty;
      var hasError = false;

      var shapeRange = PowerPointHelper.GetSelectedShapes();
      if (shapeRange != null)
      {
        try
        {
          OnShapesCopying(shapeRange);
          try
          {
            shapeRange.Copy();
          }
          finally
          {
            OnShapesCopied();
          }

          e.Data = ClipboardHelper.GetShapeData(out dataFormat);
          if (e.Data == null)
          {
            hasError = true;
            Logger.Error("Failed to get shape data from clipboard.");
          }
          else
          {
            // With Ctrl held, Position is left unset, so the stored shape keeps no fixed position.
            if ((ModifierKeys & Keys.Control) != Keys.Control)
            {
              try
              {
                e.Position = new PointF(shapeRange.Left, shapeRange.Top);
              }
              catch (Exception ex)
              {
                Logger.Error("Caught exception when trying to get shape's size and rotation: ", ex);
              }
            }
            try
            {
              // A name is taken only when exactly one shape is selected.
              if (shapeRange.Count == 1)
              {
                e.Name = shapeRange.Name;
              }
            }
            catch (Exception ex)
            {
              Logger.Error("Caught exception while trying to get shape name: ", ex);
            }
          }
        }
        finally
        {
          ComHelper.ReleaseComObject(shapeRange);
        }
      }
      else
      {
        hasError = true;
        Logger.Error("Cannot get current shape range. This may not be a failure if nothing be selected.");
      }

      // The screenshot is read only after the data was read, and from the same clipboard copy.
      if (e.Data != null)
      {
        e.DataFormat = dataFormat;
        e.Screenshot = ClipboardHelper.GetShapeScreenshot();
        if (e.Screenshot == null)
        {
          Logger.Error("Failed to get shape screenshot from clipboard.");
          hasError = true;
        }
      }

      if (hasError)
      {
        Dialogs.ShowErrorMessageBox(Strings.GetShapeDataFailure, String.Empty);
      }
    }

    #endregion

    #region ShapeLibraryTaskPane_ShapeDragging

    /// <summary>
    /// Only copy or move drags can drop, and only over a PowerPoint document window. If the lookup
    /// throws, CanDrop keeps its previous value.
    /// </summary>
    private void ShapeLibraryTaskPane_ShapeDragging(
      Object sender,
      DraggingEventArgs e)
    {
      if (e.DragDropEffect == DragDropEffects.Copy || e.DragDropEffect == DragDropEffects.Move)
      {
        try
        {
          FindDocumentWindowUnderCursor();

          e.CanDrop = documentWindow != null;
          if (e.CanDrop)
          {
            e.Zoom = scaleFactor;
          }
        }
        catch (Exception ex)
        {
          Logger.Error("Caught exception while trying to determine if a provided point can be dropped or not: ", ex);
        }
      }
      else
      {
        e.CanDrop = false;
      }
    }

    #endregion

    #region ShapeLibraryTaskPane_ShapeDrop

    /// <summary>
    /// Relies on the documentWindow left by the last ShapeDragging call. An unavailable item pastes
    /// the trial note shape instead. An available item without data pastes nothing.
    /// </summary>
    private void ShapeLibraryTaskPane_ShapeDrop(
      Object sender,
      ShapeDropEventArgs e)
    {
      try
      {
        if (documentWindow != null)
        {
          if (!e.IsAvailable || e.Shape.Data != null)
          {
            PowerPointHelper.ActivateSecondPane(documentWindow);

            var isDropPointValid = false;
            var dropPosition = PointF.Empty;
            // If the drop point cannot be converted, the shape is still pasted into the active
            // window instead of being dropped.
            try
            {
              dropPosition = PowerPointHelper.ConvertPointToSlide(documentWindow, e.DropPosition);
              isDropPointValid = true;
            }
            catch (COMException ex)
            {
              Logger.Error("Failed to transfrom the drop position: ", ex);
            }

            Stream shapeData;
            String shapeDataFormat;
            String shapeEditName;
            if (e.IsAvailable)
            {
              shapeData = e.Shape.Data;
              shapeDataFormat = e.Shape.DataFormat;
              shapeEditName = e.Shape.EditShapeName;
            }
            else
            {
              InitializeTrialNoteShapeData();
              shapeData = trialNoteShapeData;
              shapeDataFormat = trialNoteShapeDataFormat;
              shapeEditName = String.Empty;
            }

            if (shapeData != null)
            {
              var pasted = false;
              // Without a SettingsManager, the proofing language is never overwritten.
              var overwriteProofingLanguage = settingsManager != null ? settingsManager.OverwriteProofingLanguage : false;
              if (isDropPointValid)
              {
                pasted = PowerPointHelper.PasteShapeIntoWindow(
                  shapeData, shapeDataFormat, documentWindow,
                  dropPosition, PastePlacement.RelativeToSlide, false,
                  overwriteProofingLanguage, shapeEditName, this);
              }
              else
              {
                pasted = PowerPointHelper.PasteIntoActiveWindow(shapeData, shapeDataFormat, overwriteProofingLanguage, shapeEditName, this);
              }

              if (pasted)
              {
                OnShapePasted();
              }
            }
          }

          // Released after every drop. Resetting hWnd makes the next drag resolve its window
          // again, even over the same window.
          ComHelper.ReleaseComObject(documentWindow);
          documentWindow = null;
        }
        else
        {
          Logger.Verbose("Invalid document window while dropping.");
        }

        hWnd = IntPtr.Zero;
      }
      catch (Exception ex)
      {
        Logger.Error("Caught exception while trying to to get shape data on drop: ", ex);
      }
    }

    #endregion

    #region ShapeLibraryTaskPane_EnablingAddOrUpdateShape

    private void ShapeLibraryTaskPane_EnablingAddOrUpdateShape(Object sender, CancelEventArgs e)
    {
      e.Cancel = !PowerPointHelper.HasSelectedShape();
    }

    #endregion

    #region ShapeLibraryTaskPane_ShowingAddShapes

    /// <summary>
    /// Cancelled unless Shift is held and more than one shape is selected.
    /// </summary>
    private void ShapeLibraryTaskPane_ShowingAddShapes(Object sender, CancelEventArgs e)
    {
      e.Cancel = ((ModifierKeys & Keys.Shift) != Keys.Shift) || !PowerPointHelper.HasMultipleSelectedShapes();
    }

    #endregion

    #region ShapeLibraryTaskPane_ShapeDoubleClick

    /// <summary>
    /// A shape with a stored position is pasted at that point, relative to the document window.
    /// Other shapes go to the active window. Unavailable items paste the trial note shape.
    /// </summary>
    private void ShapeLibraryTaskPane_ShapeDoubleClick(object sender, ShapeDoubleClickEventArgs e)
    {
      try
      {
        Stream shapeData;
        String shapeDataFormat;
        String shapeEditName;
        if (e.IsAvailable)
        {
          shapeData = e.Shape.Data;
          shapeDataFormat = e.Shape.DataFormat;
          shapeEditName = e.Shape.EditShapeName;
        }
        else
        {
          InitializeTrialNoteShapeData();
          shapeData = trialNoteShapeData;
          shapeDataFormat = trialNoteShapeDataFormat;
          shapeEditName = String.Empty;
        }

        if (shapeData != null)
        {
          var pasted = false;
          var overwriteProofingLanguage = settingsManager != null ? settingsManager.OverwriteProofingLanguage : false;
          if (e.Shape.Position.HasValue)
          {
            pasted = PowerPointHelper.PasteIntoWindowAt(
              shapeData, shapeDataFormat, e.Shape.Position.Value,
              PastePlacement.RelativeToDocumentWindow, true,
              overwriteProofingLanguage, shapeEditName, this);
          }
          else
          {
            pasted = PowerPointHelper.PasteIntoActiveWindow(shapeData, shapeDataFormat, overwriteProofingLanguage, shapeEditName, this);
          }

          if (pasted)
          {
            OnShapePasted();
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Caught exception while trying to to get shape data on a double-click event: ", ex);
      }
    }

    #endregion

    #region TryFullVersionFeatures

    private void ShapeLibraryTaskPane_OrderLinkClick(Object sender, EventArgs e)
    {
      Utils.Execute(Consts.BuyLicenseUrl);
    }

    private void ShapeLibraryTaskPane_CanAddUserChanged(object sender, EventArgs e)
    {
      OnCanAddUserChanged();
    }

    private void ShapeLibraryTaskPane_ShowFullVersionRequiredMessage(Object sender, EventArgs e)
    {
      OnShowFullVersionRequiredMessage();
    }

    #endregion

    #region Dispose

    protected override void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        Logger.Verbose("{0}() : Enter", GetHashCode());

        if (components != null)
        {
          components.Dispose();
        }

        // The trial note stream is owned by this control and shared by every paste, so it is
        // disposed only here.
        if (trialNoteShapeData != null)
        {
          trialNoteShapeData.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// The multi-shape handler copies each selected shape through the clipboard one at a time. Ctrl
    /// omits positions. On the first failure, it disposes every stream and image already collected
    /// and clears the list, so callers never get a partial set. Drag start records the current
    /// zoom, for example 100 gives 1.0.
    /// </summary>
    private void InitializeComponent()
    {
      this.shapeLibraryTaskPane = new Lantevex.QuataTor.UI.ShapeLibraryTaskPane.ShapeLibraryTaskPane();
      this.SuspendLayout();
      // 
      // shapeLibraryTaskPane
      // 
      this.shapeLibraryTaskPane.AccountManager = null;
      this.shapeLibraryTaskPane.BackColor = System.Drawing.SystemColors.Control;
      this.shapeLibraryTaskPane.ClientId = null;
      this.shapeLibraryTaskPane.Dock = DockStyle.Fill;
      this.shapeLibraryTaskPane.DownloadPanelsExpanded = true;
      this.shapeLibraryTaskPane.DownloadShapeLibraries = null;
      this.shapeLibraryTaskPane.IsActivated = false;
      this.shapeLibraryTaskPane.LocalShapeLibraries = null;
      this.shapeLibraryTaskPane.Location = new System.Drawing.Point(0, 0);
      this.shapeLibraryTaskPane.Name = "shapeLibraryTaskPane";
      this.shapeLibraryTaskPane.OnlineShapeLibraries = null;
      this.shapeLibraryTaskPane.Size = new System.Drawing.Size(320, 600);
      this.shapeLibraryTaskPane.TabIndex = 0;
      this.shapeLibraryTaskPane.EnablingAddOrUpdateShape += ShapeLibraryTaskPane_EnablingAddOrUpdateShape;
      this.shapeLibraryTaskPane.ShowingAddShapes += ShapeLibraryTaskPane_ShowingAddShapes;
      this.shapeLibraryTaskPane.EnablingAddShapeToSlide += (Object _, CancelEventArgs e) =>
      {
        e.Cancel = !PowerPointHelper.IsDocumentEditable();
      };
      this.shapeLibraryTaskPane.ShapeDataRequested += ShapeLibraryTaskPane_ShapeDataRequested;
      this.shapeLibraryTaskPane.ShapesDataRequested += (Object _, ShapesDataRequestedEventArgs e) =>
      {
        var hasError = false;
        var shapeRange = PowerPointHelper.GetSelectedShapes();
        if (shapeRange != null)
        {
          try
          {
            var standalone = (ModifierKeys & Keys.Control) == Keys.Control;
            for (int i = shapeRange.Count, j = 1; j <= i; j++)
            {
              var shape = shapeRange[j];
              if (shape != null)
              {
                var itemEventArgs = new ShapeDataRequestedEventArgs();
                String dataFormat = String.Empty;
                try
                {
                  OnShapeCopying(shape);
                  try
                  {
                    shape.Copy();
                  }
                  finally
                  {
                    OnShapeCopied();
                  }

                  itemEventArgs.Data = ClipboardHelper.GetShapeData(out dataFormat);
                  if (itemEventArgs.Data == null)
                  {
                    Logger.Error("Failed to get shape data from clipboard.");
                    hasError = true;
                    break;
                  }

                  if (!standalone)
                  {
                    try
                    {
                      itemEventArgs.Position = new PointF(shape.Left, shape.Top);
                    }
                    catch (Exception ex)
                    {
                      Logger.Error("Caught exception when trying to get shape's size: ", ex);
                    }
                  }
                  try
                  {
                    itemEventArgs.Name = shape.Name;
                  }
                  catch (Exception ex)
                  {
                    Logger.Error("Caught exception while trying to get shape name: ", ex);
                  }
                }
                finally
                {
                  ComHelper.ReleaseComObject(shape);
                }

                itemEventArgs.DataFormat = dataFormat;

                itemEventArgs.Screenshot = ClipboardHelper.GetShapeScreenshot();
                if (itemEventArgs.Screenshot == null)
                {
                  Logger.Error("Failed to get shape screenshot from clipboard.");
                  hasError = true;
                  break;
                }

                e.Items.Add(itemEventArgs);
              }
            }
          }
          finally
          {
            ComHelper.ReleaseComObject(shapeRange);
          }
        }
        else
        {
          hasError = true;
          Logger.Error("Cannot get current shape range. This may not be a failure if nothing be selected.");
        }

        if (hasError)
        {
          foreach (var itemEventArgs in e.Items)
          {
            if (itemEventArgs.Data != null)
            {
              itemEventArgs.Data.Dispose();
              itemEventArgs.Data = null;
            }
            if (itemEventArgs.Screenshot != null)
            {
              itemEventArgs.Screenshot.Dispose();
              itemEventArgs.Screenshot = null;
            }
          }
          e.Items.Clear();

          Dialogs.ShowErrorMessageBox(Strings.GetShapeDataFailure, String.Empty);
        }
      };
      this.shapeLibraryTaskPane.ShapeDragStart += (Object _, DragStartEventArgs e) =>
      {
        try
        {
          e.DefaultZoom = PowerPointHelper.GetCurrentZoom() / 100.0f;
        }
        catch (Exception ex)
        {
          Logger.Error("Caught exception while trying to get the default Zoom/scale factor: ", ex);
        }
      };
      this.shapeLibraryTaskPane.ShapeDragging += ShapeLibraryTaskPane_ShapeDragging;
      this.shapeLibraryTaskPane.ShapeDrop += ShapeLibraryTaskPane_ShapeDrop;
      this.shapeLibraryTaskPane.ShapeDoubleClick += ShapeLibraryTaskPane_ShapeDoubleClick;
      this.shapeLibraryTaskPane.OrderLinkClick += ShapeLibraryTaskPane_OrderLinkClick;
      this.shapeLibraryTaskPane.CanAddShapeChanged += (Object _, EventArgs e) =>
      {
        OnCanAddShape();
      };
      this.shapeLibraryTaskPane.CanDownloadShapesChanged += (Object _, EventArgs e) =>
      {
        OnCanDownloadShapesChanged();
      };
      this.shapeLibraryTaskPane.CanImportShapesChanged += (Object _, EventArgs e) =>
      {
        OnCanImportShapesChanged();
      };
      this.shapeLibraryTaskPane.CanAddUserChanged += ShapeLibraryTaskPane_CanAddUserChanged;
      this.shapeLibraryTaskPane.ShowFullVersionRequiredMessage += ShapeLibraryTaskPane_ShowFullVersionRequiredMessage;
      this.shapeLibraryTaskPane.EditAccountClick += (Object _, EventArgs e) =>
      {
        OnEditAccountClick();
      };
      this.shapeLibraryTaskPane.DownloadPanelsExpandedChanged += (Object _, EventArgs e) =>
      {
        OnDownloadPanelsExpandedChanged();        
      };
      // 
      // ShapeLibraryTaskPaneContainer
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.shapeLibraryTaskPane);
      this.Name = "ShapeLibraryTaskPaneContainer";
      this.Size = new System.Drawing.Size(320, 600);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
