/*
 * Lets the user browse an online shape-library collection and copy a chosen category into a target
 * library. Once a not-yet-loaded SourceModel is assigned, each paint calls LoadShapeLibraries,
 * which starts the collection's asynchronous load and returns early while it reports loading or
 * loaded. Its completion runs LoadLibraries, which loads each library, refreshes online ones from
 * the server and then binds the list view. Choosing a category shows it in the embedded browser;
 * the browser's download event runs DownloadCategory, which needs TargetModel set and stores the
 * running request in fieldDownloadRequest, so the Abort button and form closing can cancel it.
 */
namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;
  using Lantevex.QuataTor.Common;
  using Lantevex.QuataTor.Common.Localization;
  using Lantevex.QuataTor.Common.Model.ShapeLibrary;
  using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
  using Lantevex.QuataTor.Common.Utilities;
  using Lantevex.QuataTor.Common.Utilities.Logging;
  using Lantevex.QuataTor.Common.Utilities.Requests;
  using ComponentFactory.Krypton.Toolkit;
  using Data.ShapeLibrary.Online.WebApi.Exceptions;
  using UI.Common.Utilities;
  using FasooDrmException = Data.Common.Archive.FasooDrmException;

  public class ShapeLibraryDownloadForm:Form {
    /// <summary>
    /// Running product of every factor passed to ScaleControl, starting at 1×1; for example factors
    /// 1.25 then 1.2 on the width give 1.5. UpdateSplitterDistance multiplies the splitter position
    /// by it.
    /// </summary>
    private SizeF        fieldScaleFactor = new SizeF(1, 1);
    private IOnlineShapeLibraryCollection fieldSourceModel;
    /// <summary>
    /// Holds the active category download only while DownloadCategory runs and is reset to null in
    /// its finally block; AbortDownload does nothing when it is null.
    /// </summary>
    private IRequest<ICategory> fieldDownloadRequest;
    private EventHandler<ItemEventArgs<ICategory>> fieldCategoryDownload;
    private IShapeLibrary fieldTargetModel;

    /// <summary>
    /// InitializeComponent must run first because every later step uses the controls it creates;
    /// UpdateTranslation then replaces the designer's placeholder texts with localized strings.
    /// Focus starts on the root panel so that OnPaint can move it to the list view.
    /// </summary>
    public ShapeLibraryDownloadForm() {
      InitializeComponent();
      kryptonButtonAbort.Values.Image = Resources.Resources.redux_text_right;
      UpdateTranslation();
      UpdateSplitterDistance(kryptonSplitContainerMain);
      ActiveControl = kryptonPanelRight;
      // On each selection change, queues work on the form's thread that hides the status overlay
      // and shows the selected item in the browser.
      this.shapeLibraryListView.SelectionChanged += (
        (e, m) => {
          Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, (
            () => {
              Application.DoEvents();

              this.SetBrowserState(false);
              this.shapeLibraryCategoryWebBrowser.Model = m.Item;
            }));
        });

      this.kryptonSplitContainerMain.PerformLayout();
    }

    public event  EventHandler<ItemEventArgs<ICategory>> CategoryDownload {
      add      { fieldCategoryDownload += value; }
      remove   { fieldCategoryDownload -= value; }
    }

    /// <summary>
    /// The setter binds the list view at once only when the collection is null, already loading or
    /// already loaded; a fresh collection stays unbound until LoadLibraries sets the list view's
    /// Model after all libraries are processed.
    /// </summary>
    public IOnlineShapeLibraryCollection SourceModel {
      get { return fieldSourceModel; }
      set {
        fieldSourceModel = value;
        if (fieldSourceModel != null && !(fieldSourceModel.IsLoading || fieldSourceModel.IsLoaded))
          return;
        shapeLibraryListView.Model = fieldSourceModel;
      }
    }

    public IShapeLibrary TargetModel {
      get { return fieldTargetModel; }
      set { fieldTargetModel = value;}
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Form.Paint"/> event.
    /// </summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
    protected override void OnPaint(PaintEventArgs e) {
      // Starts loading lazily on paint; later paints return early inside LoadShapeLibraries once
      // the collection reports loading or loaded.
      LoadShapeLibraries();

      var control = ActiveControl;
      // The exact type check matches the KryptonPanel focused in the constructor, so focus is
      // handed to the list view on the first paint and left alone once the user has moved it.
      if (control != null && control.GetType() == typeof(KryptonPanel))
        ActiveControl = shapeLibraryListView;

      base.OnPaint(e);
    }

    protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
      fieldScaleFactor = new SizeF(fieldScaleFactor.Width * factor.Width, fieldScaleFactor.Height*factor.Height);
      base.ScaleControl(factor, specified);
    }

    protected override bool ProcessDialogKey(Keys keyData) {
      // Ctrl+F jumps to the search box; returning true marks the key as handled so the base class
      // does not process it.
      if (keyData == (Keys.F | Keys.Control)) {
        textBoxSearch.Focus();
        return true;
      }
      return base.ProcessDialogKey(keyData);
    }

    protected void OnCategoryDownload(ICategory category) {
      if (fieldCategoryDownload != null)
        fieldCategoryDownload(this, new ItemEventArgs<ICategory>(category));
    }

    /// <summary>
    /// Recursively yields all descendants of the control, each child's subtree before the direct
    /// children; for A containing B containing C it yields C, then B. The control itself is not
    /// included.
    /// </summary>
    private static IEnumerable<Control> SelectControlAndDescendants(Control control) {
      var descendants = control.Controls.Cast<Control>();
      return descendants.SelectMany(SelectControlAndDescendants).Concat(descendants);
    }

    private void UpdateSplitterDistance(KryptonSplitContainer splitContainer) {
      // A vertical splitter moves horizontally, so it takes the width factor; for example 257 ×
      // 1.25 = 321.25 rounds to 321.
      var scaleFactor = (splitContainer.Orientation == Orientation.Vertical) ? fieldScaleFactor.Width : fieldScaleFactor.Height;
      splitContainer.SplitterDistance = (int) Math.Round(splitContainer.SplitterDistance*scaleFactor);
    }

    private void UpdateTranslation() {
      Text = Strings.DownloadShapesDialogTitle;
      textBoxSearch.DefaultText = Strings.DownloadShapesSearchBox;
      kryptonButtonAbort.Text = Strings.AbortButton;
      kryptonButtonDownload.Text = Strings.DownloadShapesShowButton;
      kryptonButtonContinueBrowsing.Text = Strings.DownloadShapesContinueBrowsingButton;
      kryptonButtonRetryDownload.Text = Strings.ContinueButton;
      buttonClose.Text = Strings.CloseButton;
    }

    private void AbortDownload() {
      if (fieldDownloadRequest != null)
        fieldDownloadRequest.Abort(true);
    }

    /// <summary>
    /// Recenters the content before showing the overlay so it appears centered at the panel's
    /// current size.
    /// </summary>
    private void SetBrowserState(bool visible) {
      if (visible) {
        SetWhiteSearchPanelLocation();
      }
      
      kryptonGroupBoxWhite.Visible = visible;
    }

    private void SetDownloadProgress(double value) {
      SetKryptonLabelWrapNormalText(string.Format(Strings.DownloadShapesStatus, value), false);
    }

    private void LoadShapeLibraries() {
      if (SourceModel == null)
        return;

      if (SourceModel.IsLoading || SourceModel.IsLoaded)
        return;

      // Captures the collection in a local so the callbacks below keep using it even if
      // SourceModel is reassigned while loading.
      var libraries = SourceModel;
      
      ProgressDelegate progress =  value => Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(
        this,
        () => shapeLibraryListView.SetStatusBarText(string.Format(Strings.LoadShapeLibraryListStatus, value), string.Empty, false));

      Action completed =  () => LoadLibraries(libraries);

      // A failed collection load is logged and reported in the list view's status bar with the
      // warning flag; the list view stays unbound.
      Action<Exception> failed =  exception => {
        Logger.Error("OnlineShapeLibraryCollectionModel.LoadAsync", exception);
        Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(
          this,
          delegate {
            shapeLibraryListView.SetStatusBarText(Strings.LoadShapeLibraryListFailure, string.Empty, true);
          });
      };

      libraries.LoadAsync(progress, completed, failed);
    }

    /// <summary>
    /// Each library is handled in its own try block, so one failing library is reported and the
    /// loop continues; the outer catch only covers failures outside that per-library handling, such
    /// as enumerating the collection.
    /// </summary>
    private void LoadLibraries(IOnlineShapeLibraryCollection libraries) {
      try {
        Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(
          this,
          () => shapeLibraryListView.SetStatusBarText(string.Empty, string.Empty, false));

        // An empty collection gets one library added, named after the application, so the list is
        // not empty.
        if (libraries.Count() == 0)
          libraries.AddShapeLibrary(string.Format(Strings.DownloadShapeLibraryName, Consts.AppName), StringTable.GetString(1022562844));

        foreach (var library in libraries) {
          var onlineLibrary = library as IOnlineShapeLibrary;
          try {
            // SuspendUpdate is paired with ResumeUpdate in the finally block, so a suspended
            // library is resumed even when its load or server update throws.
            if (onlineLibrary != null)
              onlineLibrary.SuspendUpdate();

            var loadRequest = library.Load();
            loadRequest.Progress += (sender, args) => Common.Utilities.ControlUtils.ExecuteThreadSafe(
              this,
              () => shapeLibraryListView.SetStatusBarText(string.Format(Strings.LoadShapeLibraryStatus, library.Name, args.Progress), string.Empty, false));

            // Only libraries that loaded without error and are online go on to the server update
            // below.
            var loaded = false;
            try {
              loadRequest.Execute();
              loaded = true;
            } catch (Exception exception) {
              Logger.Error(StringTable.GetString(1022562830), exception, library.Name);
              Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, () => {
                // Only a WebApiException contributes its message as details; other failures show
                // the headline alone.
                var details = exception is WebApiException ? exception.Message : string.Empty;
                shapeLibraryListView.SetStatusBarText(string.Format(Strings.LoadShapeLibraryFailure, library.Name), details, true);
              });
            }

            if (loaded && onlineLibrary != null) {
              try {
                // Update(false) is wrapped in RequestWithProgressManager so that its progress can
                // be shown in the status bar.
                var updateRequest = new RequestWithProgressManager(onlineLibrary.Update(false));
                updateRequest.Progress += (sender, args) => Common.Utilities.ControlUtils.ExecuteThreadSafe(
                  this,
                  () => shapeLibraryListView.SetStatusBarText(string.Format(Strings.UpdateFromServerStatus, args.Progress), string.Empty, false));
                updateRequest.Execute();
                Common.Utilities.ControlUtils.ExecuteThreadSafe(
                  this,
                  () => shapeLibraryListView.SetStatusBarText(string.Empty, string.Empty, false));
              } catch (Exception exception) {
                // Connection errors log only the first line of the exception text, taken by
                // splitting at the first newline into at most two parts; "X: message" followed by
                // a stack trace logs just "X: message". Other errors log the whole exception.
                if (exception is WebApiConnectionException) {
                  var firstLine = exception.ToString().Split(new[] { Environment.NewLine }, 2, StringSplitOptions.None).FirstOrDefault();
                  Logger.Error(StringTable.GetString(1022563013), library.Name, firstLine);
                } else {
                  Logger.Error(StringTable.GetString(1022562992), exception, library.Name);
                }

                Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, () => {
                  var details = string.Empty;
                  if (exception is WebApiException)
                    details = exception.Message;
                  else if (exception is FasooDrmException)
                    details = string.Format(Strings.FasooDrmDetected, Consts.AppName);
                  shapeLibraryListView.SetStatusBarText(Strings.UpdateFromServerFailure, details, true);
                });
              }
            }
          } finally {
            if (onlineLibrary != null)
              onlineLibrary.ResumeUpdate();
          }
        }

        // The list view is bound only after every library has been loaded and updated, which is
        // what binds a collection the SourceModel setter left unbound.
        Common.Utilities.ControlUtils.ExecuteThreadSafe(
          this,
          delegate {
            shapeLibraryListView.Model = libraries;
            shapeLibraryListView.Focus();
          });
      } catch (Exception exception) {
        Logger.Error(StringTable.GetString(1022563171), exception);
        var message = string.Empty;
        // For a DRM exception the status details get a prefix string followed by the localized DRM
        // message; otherwise the details stay empty.
        if (exception is FasooDrmException)
          message = message + StringTable.GetString(1022563280) + string.Format(Strings.FasooDrmDetected, Consts.AppName);

        Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(
          this,
          () => shapeLibraryListView.SetStatusBarText(Strings.LoadShapeLibraryListFailure, message, true));
      }
    }

    /// <summary>
    /// Blocks its caller until the download finishes, fails or is aborted. It throws if the
    /// category is not from an online library or no target is set.
    /// </summary>
    private void DownloadCategory(ICategory category) {
      var onlineLibrary = category.ShapeLibrary as IOnlineShapeLibrary;
      if (onlineLibrary == null)
        throw new ArgumentException(@"Category must belong to online shape library");

      if (TargetModel == null)
        throw new InvalidOperationException(@"Target must be set");

      var overwrite = false;
      // Names are compared with ==, so the match is case-sensitive. Cancel stops before anything
      // changes, Yes overwrites, and No continues the download with overwrite left false.
      if (TargetModel.Categories.FirstOrDefault(e => e.Name == category.Name) != null) {
        var result = Common.Utilities.Dialogs.ShowQuestionMessageBox(this,
            string.Format(Strings.OverwriteCategoryQuestion, category.Name), MessageBoxButtons.YesNoCancel);
        switch (result) {
          case DialogResult.Cancel:
            return;
          case DialogResult.Yes:
            overwrite = true;
            break;
        }
      }
      
      // Resets the overlay from any earlier run: only the Abort button is visible while
      // downloading.
      kryptonGroupButtonRetryDownload.Visible = false;
      kryptonButtonRetryDownload.Visible = false;
      kryptonButtonAbort.Visible = true;

      SetDownloadProgress(0);
      SetBrowserState(true);

      // Set by the failure callback so that a late progress update does not replace the failure
      // message.
      var isCanceled = new SynchronizedValue<bool>(false);
      var downloadRequest = onlineLibrary.DownloadRootCategory(category, TargetModel, overwrite);
      downloadRequest.Progress += (sender, args)=> {
        Action setProgress = (() => {
          if (!downloadRequest.IsAborted && !isCanceled.Value)
            SetDownloadProgress(args.Progress);
        });
        // The abort state is checked when the update is queued and again when it runs, because an
        // abort can happen in between.
        if (!downloadRequest.IsAborted)
          Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, setProgress);
      };
      
      // Exposing the request lets the Abort button and FormClosed cancel it; the list view is
      // locked meanwhile.
      fieldDownloadRequest = downloadRequest;
      shapeLibraryListView.Locked = true;
      Common.Utilities.ControlUtils.ChangeCursor(this, Cursors.AppStarting, true);

      try {
        // Set by both callbacks; the message loop below spins until it becomes true.
        var isDone = new SynchronizedValue<bool>(false);

        Action<ICategory> completed = (e => {
          Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, () => {
            OnCategoryDownload(e);
            SetKryptonLabelWrapNormalText(Strings.DownloadShapesSuccess, false);
            kryptonButtonAbort.Visible = false;
            kryptonGroupButtonRetryDownload.Visible = true;
            kryptonButtonDownload.Select();
          });
          // The UI work is only queued before the flag is set, so it may run inside the loop below
          // or after this method returns.
          isDone.Value = true;
        });

        Action<Exception> failed = (exception => {
          // A user abort only hides the overlay; it is neither logged nor shown as an error.
          if (exception is RequestAbortedException) {
            Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, () => {
              kryptonGroupBoxWhite.Visible = false;
            });
            isDone.Value = true;
            return;
          }
          isCanceled.Value = true;
          Logger.Error("Download category procedure failed occured", exception);
          
          Common.Utilities.ControlUtils.ExecuteThreadSafeAsync(this, () => {
            // The exception text is appended after a blank line only when it is not empty.
            var message = Strings.DownloadShapesFailure + (!string.IsNullOrEmpty(exception.Message) ? Environment.NewLine + Environment.NewLine + exception.Message : string.Empty);
            SetKryptonLabelWrapNormalText(message, true);
            kryptonButtonAbort.Visible = false;
            kryptonButtonRetryDownload.Visible = true;
            ActiveControl = kryptonButtonRetryDownload;
          });
          isDone.Value = true;
        });

        // The request runs asynchronously while Application.DoEvents keeps pumping messages, so
        // the Abort click and the queued UI updates are handled during the wait.
        downloadRequest.ExecuteAsync(completed, failed);
        while (!isDone.Value)
          Application.DoEvents();

      } finally {
        // Runs even when starting the request throws, so the form never stays locked with a busy
        // cursor.
        fieldDownloadRequest = null;
        Common.Utilities.ControlUtils.ChangeCursor(this, Cursors.Default, true);
        shapeLibraryListView.Locked = false;
      }
    }

    private void SetKryptonLabelWrapNormalText(string text, bool isWarning) {
      // Color.Empty clears the warning color and falls back to the label's own color.
      kryptonLabelWrapNormalText.StateCommon.TextColor = isWarning ? ThemeColors.WarningColor : Color.Empty;
      kryptonLabelWrapNormalText.Text = text;
    }

    private void SetWhiteSearchPanelLocation() {
      // Centers the panel in its parent and clamps at 0 so it never moves off the top-left. With a
      // 671×497 parent and a 207×126 panel it lands at (232, 185).
      tableLayoutPanelCenter.Location = new Point(
          Math.Max((tableLayoutPanelCenter.Parent.Width - tableLayoutPanelCenter.Width)/2, 0),
          Math.Max((tableLayoutPanelCenter.Parent.Height - tableLayoutPanelCenter.Height)/2, 0));

      tableLayoutPanelCenter.MaximumSize = tableLayoutPanelCenter.Parent.Size;
    }

    /// <summary>
    /// Enter selects the first visible category and moves focus to the list only if one was found;
    /// Escape moves focus only when the search box is empty.
    /// </summary>
    private void TextBoxSearchKeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Return) {
        e.Handled = shapeLibraryListView.SelectFirstVisibleCategory();
        if (e.Handled)
          shapeLibraryListView.Focus();
      } else if (e.KeyCode == Keys.Escape && textBoxSearch.Text == string.Empty) {
        shapeLibraryListView.Focus();
        e.Handled = true;
      }
    }

    private void KryptonButtonDownloadClick(object sender, EventArgs e) {
      // Setting DialogResult closes the form when it is shown modally and returns OK to the
      // caller.
      DialogResult = DialogResult.OK;
    }

    private void KryptonButtonContinueBrowsingClick(object sender, EventArgs e) {
      // Also wired to the retry button's click, so both buttons just hide the overlay and return
      // to browsing.
      SetBrowserState(false);
    }

    /// <summary>
    /// Wired to the center panel's SizeChanged, so the panel is recentered whenever its auto-sized
    /// contents change size.
    /// </summary>
    private void KryptonLabelWrapNormalTextTextChanged(object sender, EventArgs e) {
      SetWhiteSearchPanelLocation();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Besides the layout, wires these handlers: search text filters the list, Abort shows the
    /// cancel status and aborts the request, the browser's download event downloads the selected
    /// online category, and closing the form aborts any download and hides the overlay.
    /// </summary>
    private void InitializeComponent() {
      this.kryptonSplitContainerMain = new KryptonSplitContainer();
      this.tableLayoutPanelLeft = new ButtonTablePanel();
      this.textBoxSearch = new SearchTextBox();
      this.shapeLibraryListView = new Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.ShapeLibraryListView();
      this.kryptonGroupBoxWhite = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
      this.tableLayoutPanelCenter = new ButtonTablePanel();
      this.kryptonLabelWrapNormalText = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
      this.kryptonButtonAbort = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.kryptonGroupButtonRetryDownload = new System.Windows.Forms.FlowLayoutPanel();
      this.kryptonButtonDownload = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.kryptonButtonContinueBrowsing = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.kryptonButtonRetryDownload = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.shapeLibraryCategoryWebBrowser = new Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser.CategoryWebBrowser();
      this.kryptonBorderEdgeTop = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
      this.kryptonBorderEdgeRight = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
      this.kryptonBorderEdgeLeft = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
      this.kryptonBorderEdgeBottom = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
      this.kryptonPanelBottom = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.cloaseButtonContainerPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.buttonClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.kryptonPanelRight = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain.Panel1)).BeginInit();
      this.kryptonSplitContainerMain.Panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain.Panel2)).BeginInit();
      this.kryptonSplitContainerMain.Panel2.SuspendLayout();
      this.kryptonSplitContainerMain.SuspendLayout();
      this.tableLayoutPanelLeft.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBoxWhite)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBoxWhite.Panel)).BeginInit();
      this.kryptonGroupBoxWhite.Panel.SuspendLayout();
      this.kryptonGroupBoxWhite.SuspendLayout();
      this.tableLayoutPanelCenter.SuspendLayout();
      this.kryptonGroupButtonRetryDownload.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonPanelBottom)).BeginInit();
      this.kryptonPanelBottom.SuspendLayout();
      this.cloaseButtonContainerPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonPanelRight)).BeginInit();
      this.kryptonPanelRight.SuspendLayout();
      this.SuspendLayout();
      // 
      // kryptonSplitContainerMain
      // 
      this.kryptonSplitContainerMain.Cursor = System.Windows.Forms.Cursors.Default;
      this.kryptonSplitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.kryptonSplitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
      this.kryptonSplitContainerMain.Location = new System.Drawing.Point(3, 3);
      this.kryptonSplitContainerMain.Name = "kryptonSplitContainerMain";
      // 
      // kryptonSplitContainerMain.Panel1
      // 
      this.kryptonSplitContainerMain.Panel1.Controls.Add(this.tableLayoutPanelLeft);
      this.kryptonSplitContainerMain.Panel1.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
      this.kryptonSplitContainerMain.Panel1MinSize = 100;
      // 
      // kryptonSplitContainerMain.Panel2
      // 
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.kryptonGroupBoxWhite);
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.shapeLibraryCategoryWebBrowser);
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.kryptonBorderEdgeTop);
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.kryptonBorderEdgeRight);
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.kryptonBorderEdgeLeft);
      this.kryptonSplitContainerMain.Panel2.Controls.Add(this.kryptonBorderEdgeBottom);
      this.kryptonSplitContainerMain.Panel2.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
      this.kryptonSplitContainerMain.Panel2MinSize = 200;
      this.kryptonSplitContainerMain.Size = new System.Drawing.Size(938, 505);
      this.kryptonSplitContainerMain.SplitterDistance = 257;
      this.kryptonSplitContainerMain.TabIndex = 1;
      // 
      // tableLayoutPanelLeft
      // 
      this.tableLayoutPanelLeft.BackColor = System.Drawing.Color.Transparent;
      this.tableLayoutPanelLeft.ColumnCount = 1;
      this.tableLayoutPanelLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelLeft.Controls.Add(this.textBoxSearch, 0, 0);
      this.tableLayoutPanelLeft.Controls.Add(this.shapeLibraryListView, 0, 1);
      this.tableLayoutPanelLeft.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanelLeft.Location = new System.Drawing.Point(3, 3);
      this.tableLayoutPanelLeft.Name = "tableLayoutPanelLeft";
      this.tableLayoutPanelLeft.RowCount = 2;
      this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelLeft.Size = new System.Drawing.Size(254, 499);
      this.tableLayoutPanelLeft.TabIndex = 2;
      // 
      // textBoxSearch
      // 
      this.textBoxSearch.DefaultText = "Search Shape Libraries";
      this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Top;
      this.textBoxSearch.Location = new System.Drawing.Point(0, 0);
      this.textBoxSearch.Margin = new System.Windows.Forms.Padding(0);
      this.textBoxSearch.Name = "textBoxSearch";
      this.textBoxSearch.Size = new System.Drawing.Size(254, 21);
      this.textBoxSearch.StateCommon.Content.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(168)))), ((int)(((byte)(168)))), ((int)(((byte)(168)))));
      this.textBoxSearch.StateCommon.Content.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic);
      this.textBoxSearch.TabIndex = 3;
      this.textBoxSearch.TextChanged += new System.EventHandler((object e, System.EventArgs m) => {
          shapeLibraryListView.Filter = textBoxSearch.Text;
      });
      this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(TextBoxSearchKeyDown);
      // 
      // shapeLibraryListView
      // 
      this.shapeLibraryListView.BackColor = System.Drawing.SystemColors.Window;
      this.shapeLibraryListView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.shapeLibraryListView.Filter = "";
      this.shapeLibraryListView.Location = new System.Drawing.Point(0, 24);
      this.shapeLibraryListView.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
      this.shapeLibraryListView.Model = null;
      this.shapeLibraryListView.Name = "shapeLibraryListView";
      this.shapeLibraryListView.ShowBorder = true;
      this.shapeLibraryListView.Size = new System.Drawing.Size(254, 475);
      this.shapeLibraryListView.TabIndex = 4;
      this.shapeLibraryListView.Text = "shapeLibraryListView";
      // 
      // kryptonGroupBoxWhite
      // 
      this.kryptonGroupBoxWhite.Dock = System.Windows.Forms.DockStyle.Fill;
      this.kryptonGroupBoxWhite.Location = new System.Drawing.Point(1, 4);
      this.kryptonGroupBoxWhite.Margin = new System.Windows.Forms.Padding(0);
      this.kryptonGroupBoxWhite.Name = "kryptonGroupBoxWhite";
      // 
      // kryptonGroupBoxWhite.Panel
      // 
      this.kryptonGroupBoxWhite.Panel.Controls.Add(this.tableLayoutPanelCenter);
      this.kryptonGroupBoxWhite.Panel.SizeChanged += new System.EventHandler((object e, System.EventArgs m) => {
          SetWhiteSearchPanelLocation();
      });
      this.kryptonGroupBoxWhite.Size = new System.Drawing.Size(671, 497);
      this.kryptonGroupBoxWhite.StateCommon.Border.Draw = ComponentFactory.Krypton.Toolkit.InheritBool.False;
      this.kryptonGroupBoxWhite.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
      | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
      | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right);
      this.kryptonGroupBoxWhite.TabIndex = 5;
      this.kryptonGroupBoxWhite.Visible = false;
      // 
      // tableLayoutPanelCenter
      // 
      this.tableLayoutPanelCenter.AutoSize = true;
      this.tableLayoutPanelCenter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanelCenter.BackColor = System.Drawing.Color.Transparent;
      this.tableLayoutPanelCenter.ColumnCount = 1;
      this.tableLayoutPanelCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelCenter.Controls.Add(this.kryptonLabelWrapNormalText, 0, 0);
      this.tableLayoutPanelCenter.Controls.Add(this.kryptonButtonAbort, 0, 1);
      this.tableLayoutPanelCenter.Controls.Add(this.kryptonGroupButtonRetryDownload, 0, 2);
      this.tableLayoutPanelCenter.Controls.Add(this.kryptonButtonRetryDownload, 0, 3);
      this.tableLayoutPanelCenter.Location = new System.Drawing.Point(204, 153);
      this.tableLayoutPanelCenter.Name = "tableLayoutPanelCenter";
      this.tableLayoutPanelCenter.RowCount = 4;
      this.tableLayoutPanelCenter.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanelCenter.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanelCenter.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanelCenter.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanelCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanelCenter.Size = new System.Drawing.Size(207, 126);
      this.tableLayoutPanelCenter.TabIndex = 7;
      this.tableLayoutPanelCenter.SizeChanged += new System.EventHandler(KryptonLabelWrapNormalTextTextChanged);
      // 
      // kryptonLabelWrapNormalText
      // 
      this.kryptonLabelWrapNormalText.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonLabelWrapNormalText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.kryptonLabelWrapNormalText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
      this.kryptonLabelWrapNormalText.Location = new System.Drawing.Point(27, 3);
      this.kryptonLabelWrapNormalText.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
      this.kryptonLabelWrapNormalText.Name = "kryptonLabelWrapNormalText";
      this.kryptonLabelWrapNormalText.Padding = new System.Windows.Forms.Padding(3);
      this.kryptonLabelWrapNormalText.Size = new System.Drawing.Size(153, 21);
      this.kryptonLabelWrapNormalText.Text = "kryptonLabelWrapNormalText";
      this.kryptonLabelWrapNormalText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // kryptonButtonAbort
      // 
      this.kryptonButtonAbort.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonButtonAbort.AutoSize = true;
      this.kryptonButtonAbort.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.kryptonButtonAbort.Location = new System.Drawing.Point(83, 39);
      this.kryptonButtonAbort.Name = "kryptonButtonAbort";
      this.kryptonButtonAbort.Size = new System.Drawing.Size(41, 24);
      this.kryptonButtonAbort.TabIndex = 8;
      this.kryptonButtonAbort.Values.Text = "kryptonButtonAbort";
      this.kryptonButtonAbort.Click += new System.EventHandler((object e, System.EventArgs m) => {
          kryptonLabelWrapNormalText.Text = Strings.CancelDownloadStatus;
          kryptonButtonAbort.Visible = false;
          AbortDownload();
      });
      // 
      // kryptonGroupButtonRetryDownload
      // 
      this.kryptonGroupButtonRetryDownload.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonGroupButtonRetryDownload.AutoSize = true;
      this.kryptonGroupButtonRetryDownload.Controls.Add(this.kryptonButtonDownload);
      this.kryptonGroupButtonRetryDownload.Controls.Add(this.kryptonButtonContinueBrowsing);
      this.kryptonGroupButtonRetryDownload.Location = new System.Drawing.Point(0, 66);
      this.kryptonGroupButtonRetryDownload.Margin = new System.Windows.Forms.Padding(0);
      this.kryptonGroupButtonRetryDownload.Name = "kryptonGroupButtonRetryDownload";
      this.kryptonGroupButtonRetryDownload.Size = new System.Drawing.Size(207, 30);
      this.kryptonGroupButtonRetryDownload.TabIndex = 9;
      this.kryptonGroupButtonRetryDownload.Visible = false;
      this.kryptonGroupButtonRetryDownload.WrapContents = false;
      // 
      // kryptonButtonDownload
      // 
      this.kryptonButtonDownload.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonButtonDownload.AutoSize = true;
      this.kryptonButtonDownload.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.kryptonButtonDownload.Location = new System.Drawing.Point(3, 3);
      this.kryptonButtonDownload.Name = "kryptonButtonRetryDownload";
      this.kryptonButtonDownload.Size = new System.Drawing.Size(82, 24);
      this.kryptonButtonDownload.TabIndex = 10;
      this.kryptonButtonDownload.Values.Text = "Download";
      this.kryptonButtonDownload.Click += new System.EventHandler(this.KryptonButtonDownloadClick);
      // 
      // kryptonButtonContinueBrowsing
      // 
      this.kryptonButtonContinueBrowsing.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonButtonContinueBrowsing.AutoSize = true;
      this.kryptonButtonContinueBrowsing.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.kryptonButtonContinueBrowsing.Location = new System.Drawing.Point(91, 3);
      this.kryptonButtonContinueBrowsing.Name = "kryptonButtonContinueBrowsing";
      this.kryptonButtonContinueBrowsing.Size = new System.Drawing.Size(113, 24);
      this.kryptonButtonContinueBrowsing.TabIndex = 11;
      this.kryptonButtonContinueBrowsing.Values.Text = "Continue browsing";
      this.kryptonButtonContinueBrowsing.Click += new System.EventHandler((object e, System.EventArgs m) => {
          SetBrowserState(false);
      });
      // 
      // kryptonButtonRetryDownload
      // 
      this.kryptonButtonRetryDownload.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.kryptonButtonRetryDownload.AutoSize = true;
      this.kryptonButtonRetryDownload.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.kryptonButtonRetryDownload.Location = new System.Drawing.Point(73, 99);
      this.kryptonButtonRetryDownload.Name = "kryptonButtonRetryDownloadVisible";
      this.kryptonButtonRetryDownload.Size = new System.Drawing.Size(60, 24);
      this.kryptonButtonRetryDownload.TabIndex = 12;
      this.kryptonButtonRetryDownload.Values.Text = "Download";
      this.kryptonButtonRetryDownload.Visible = false;
      this.kryptonButtonRetryDownload.Click += new System.EventHandler(this.KryptonButtonContinueBrowsingClick);
      // 
      // shapeLibraryCategoryWebBrowser
      // 
      this.shapeLibraryCategoryWebBrowser.AllowWebBrowserDrop = false;
      this.shapeLibraryCategoryWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
      this.shapeLibraryCategoryWebBrowser.IsWebBrowserContextMenuEnabled = false;
      this.shapeLibraryCategoryWebBrowser.Location = new System.Drawing.Point(1, 4);
      this.shapeLibraryCategoryWebBrowser.Margin = new System.Windows.Forms.Padding(0);
      this.shapeLibraryCategoryWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
      this.shapeLibraryCategoryWebBrowser.Model = null;
      this.shapeLibraryCategoryWebBrowser.Name = "shapeLibraryCategoryWebBrowser";
      this.shapeLibraryCategoryWebBrowser.ScriptErrorsSuppressed = true;
      this.shapeLibraryCategoryWebBrowser.Size = new System.Drawing.Size(671, 497);
      this.shapeLibraryCategoryWebBrowser.TabIndex = 6;
      this.shapeLibraryCategoryWebBrowser.WebBrowserShortcutsEnabled = false;
      this.shapeLibraryCategoryWebBrowser.CategoryDownload += new System.EventHandler((object e, System.EventArgs m) => {
          var selectedCategory = shapeLibraryListView.SelectedCategory as IOnlineCategory;
          if (selectedCategory != null)
            DownloadCategory(selectedCategory);
      });
      // 
      // kryptonBorderEdgeTop
      // 
      this.kryptonBorderEdgeTop.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ButtonStandalone;
      this.kryptonBorderEdgeTop.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.kryptonBorderEdgeTop.Location = new System.Drawing.Point(1, 501);
      this.kryptonBorderEdgeTop.Name = "kryptonBorderEdgeTop";
      this.kryptonBorderEdgeTop.Size = new System.Drawing.Size(671, 1);
      this.kryptonBorderEdgeTop.Text = "kryptonBorderEdge1";
      // 
      // kryptonBorderEdgeRight
      // 
      this.kryptonBorderEdgeRight.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ButtonStandalone;
      this.kryptonBorderEdgeRight.Dock = System.Windows.Forms.DockStyle.Right;
      this.kryptonBorderEdgeRight.Location = new System.Drawing.Point(672, 4);
      this.kryptonBorderEdgeRight.Name = "kryptonBorderEdgeRight";
      this.kryptonBorderEdgeRight.Orientation = System.Windows.Forms.Orientation.Vertical;
      this.kryptonBorderEdgeRight.Size = new System.Drawing.Size(1, 498);
      this.kryptonBorderEdgeRight.Text = "kryptonBorderEdge1";
      // 
      // kryptonBorderEdgeLeft
      // 
      this.kryptonBorderEdgeLeft.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ButtonStandalone;
      this.kryptonBorderEdgeLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this.kryptonBorderEdgeLeft.Location = new System.Drawing.Point(0, 4);
      this.kryptonBorderEdgeLeft.Name = "kryptonBorderEdgeLeft";
      this.kryptonBorderEdgeLeft.Orientation = System.Windows.Forms.Orientation.Vertical;
      this.kryptonBorderEdgeLeft.Size = new System.Drawing.Size(1, 498);
      this.kryptonBorderEdgeLeft.Text = "kryptonBorderEdge1";
      // 
      // kryptonBorderEdgeBottom
      // 
      this.kryptonBorderEdgeBottom.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ButtonStandalone;
      this.kryptonBorderEdgeBottom.Dock = System.Windows.Forms.DockStyle.Top;
      this.kryptonBorderEdgeBottom.Location = new System.Drawing.Point(0, 3);
      this.kryptonBorderEdgeBottom.Name = "kryptonBorderEdgeBottom";
      this.kryptonBorderEdgeBottom.Size = new System.Drawing.Size(673, 1);
      this.kryptonBorderEdgeBottom.Text = "kryptonBorderEdge1";
      // 
      // kryptonPanelBottom
      // 
      this.kryptonPanelBottom.AutoSize = true;
      this.kryptonPanelBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.kryptonPanelBottom.Controls.Add(this.cloaseButtonContainerPanel);
      this.kryptonPanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.kryptonPanelBottom.Location = new System.Drawing.Point(3, 508);
      this.kryptonPanelBottom.Name = "kryptonPanelBottom";
      this.kryptonPanelBottom.Size = new System.Drawing.Size(938, 30);
      this.kryptonPanelBottom.TabIndex = 13;
      // 
      // cloaseButtonContainerPanel
      // 
      this.cloaseButtonContainerPanel.AutoSize = true;
      this.cloaseButtonContainerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.cloaseButtonContainerPanel.BackColor = System.Drawing.Color.Transparent;
      this.cloaseButtonContainerPanel.Controls.Add(this.buttonClose);
      this.cloaseButtonContainerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.cloaseButtonContainerPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      this.cloaseButtonContainerPanel.Location = new System.Drawing.Point(0, 0);
      this.cloaseButtonContainerPanel.Name = "cloaseButtonContainerPanel";
      this.cloaseButtonContainerPanel.Size = new System.Drawing.Size(938, 30);
      this.cloaseButtonContainerPanel.TabIndex = 14;
      // 
      // buttonClose
      // 
      this.buttonClose.AutoSize = true;
      this.buttonClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonClose.Location = new System.Drawing.Point(885, 3);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(50, 24);
      this.buttonClose.StateCommon.Content.Padding = new System.Windows.Forms.Padding(6, -1, 6, -1);
      this.buttonClose.TabIndex = 15;
      this.buttonClose.Values.Text = "&Close";
      // 
      // kryptonPanelRight
      // 
      this.kryptonPanelRight.Controls.Add(this.kryptonSplitContainerMain);
      this.kryptonPanelRight.Controls.Add(this.kryptonPanelBottom);
      this.kryptonPanelRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this.kryptonPanelRight.Location = new System.Drawing.Point(0, 0);
      this.kryptonPanelRight.Name = "kryptonPanelRight";
      this.kryptonPanelRight.Padding = new System.Windows.Forms.Padding(3);
      this.kryptonPanelRight.Size = new System.Drawing.Size(944, 541);
      this.kryptonPanelRight.TabIndex = 0;
      // 
      // ShapeLibraryDownloadForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonClose;
      this.ClientSize = new System.Drawing.Size(944, 541);
      this.Controls.Add(this.kryptonPanelRight);
      this.MinimumSize = new System.Drawing.Size(600, 400);
      this.Name = "ShapeLibraryDownloadForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Download shapes";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler((object e, System.Windows.Forms.FormClosedEventArgs m) => {
          AbortDownload();
          SetBrowserState(false);
      });
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain.Panel1)).EndInit();
      this.kryptonSplitContainerMain.Panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain.Panel2)).EndInit();
      this.kryptonSplitContainerMain.Panel2.ResumeLayout(false);
      this.kryptonSplitContainerMain.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainerMain)).EndInit();
      this.kryptonSplitContainerMain.ResumeLayout(false);
      this.tableLayoutPanelLeft.ResumeLayout(false);
      this.tableLayoutPanelLeft.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBoxWhite.Panel)).EndInit();
      this.kryptonGroupBoxWhite.Panel.ResumeLayout(false);
      this.kryptonGroupBoxWhite.Panel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBoxWhite)).EndInit();
      this.kryptonGroupBoxWhite.ResumeLayout(false);
      this.tableLayoutPanelCenter.ResumeLayout(false);
      this.tableLayoutPanelCenter.PerformLayout();
      this.kryptonGroupButtonRetryDownload.ResumeLayout(false);
      this.kryptonGroupButtonRetryDownload.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonPanelBottom)).EndInit();
      this.kryptonPanelBottom.ResumeLayout(false);
      this.kryptonPanelBottom.PerformLayout();
      this.cloaseButtonContainerPanel.ResumeLayout(false);
      this.cloaseButtonContainerPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kryptonPanelRight)).EndInit();
      this.kryptonPanelRight.ResumeLayout(false);
      this.kryptonPanelRight.PerformLayout();
      this.ResumeLayout(false);

    }

    private IContainer                                     components;
    private KryptonSplitContainer                          kryptonSplitContainerMain;
    private SearchTextBox                                  textBoxSearch;
    private Controls.ShapeLibraryListView                  shapeLibraryListView;
    private KryptonBorderEdge                              kryptonBorderEdgeTop;
    private KryptonBorderEdge                              kryptonBorderEdgeRight;
    private KryptonBorderEdge                              kryptonBorderEdgeLeft;
    private KryptonBorderEdge                              kryptonBorderEdgeBottom;
    private KryptonPanel                                   kryptonPanelBottom;
    private System.Windows.Forms.FlowLayoutPanel           cloaseButtonContainerPanel;
    private KryptonButton                                  buttonClose;
    private KryptonPanel                                   kryptonPanelRight;
    private Controls.WebBrowser.CategoryWebBrowser         shapeLibraryCategoryWebBrowser;
    /// <summary>
    /// Overlay above the category browser that shows download status and buttons; SetBrowserState
    /// toggles it.
    /// </summary>
    private KryptonGroup                                   kryptonGroupBoxWhite;
    /// <summary>
    /// Holds the Download and Continue browsing buttons that appear after a successful download.
    /// </summary>
    private System.Windows.Forms.FlowLayoutPanel           kryptonGroupButtonRetryDownload;
    private KryptonButton                                  kryptonButtonDownload;
    private KryptonButton                                  kryptonButtonContinueBrowsing;
    private KryptonButton                                  kryptonButtonAbort;
    private KryptonWrapLabel                               kryptonLabelWrapNormalText;
    /// <summary>
    /// Shown only after a failed download; its click returns to browsing.
    /// </summary>
    private KryptonButton                                  kryptonButtonRetryDownload;
    private ButtonTablePanel                               tableLayoutPanelCenter;
    private ButtonTablePanel                               tableLayoutPanelLeft;
  }
}
