/*
 * Shows the categories of an IStencilManager as a scrolling list of StencilCategory views inside a
 * ScrollablePanel, and turns their events and context-menu choices into this control's public
 * events. Assigning Model detaches from the old manager, drops every category view, then
 * subscribes to the new manager and builds one view per category. Later CategoryAdded and
 * CategoryRemoved events are run through the manager's SynchronizationContext. The stencils list
 * is kept sorted with user-defined categories first, then by display name. Filter, IsTrialMode and
 * the trial limits are pushed to every view when they change and to each new view as it is built,
 * while selection is tracked here across all categories.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.App.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Collections;
using Lantevex.QuataTor.App.Utilities;
using Lantevex.QuataTor.App.UI.StencilView.Model;

namespace Lantevex.QuataTor.App.UI.StencilView
{
  /// <summary>
  /// Represents a view and UI for IStencilManager model.
  /// </summary>
  public class StencilView : UserControl
  {
    #region FIELDS

    /// <summary>
    /// The manager currently shown; null until Model is set, and every category view in stencils
    /// belongs to it.
    /// </summary>
    private IStencilManager stencilManager;
    /// <summary>
    /// One view per manager category, re-sorted by ReorderStencilCollection after each add, rename
    /// or user-defined change, so Categories and SelectFirstStencil see that order.
    /// </summary>
    private List<StencilCategory> stencils = new List<StencilCategory>();
    private string filter = string.Empty;
    private bool keyPreview;
    private ScrollablePanel scrollablePanel;
    /// <summary>
    /// The global Krypton palette whose PalettePaint event this control listens to; it is swapped
    /// in KryptonManager_GlobalPaletteChanged and released in Dispose.
    /// </summary>
    private IPalette currentPalette;
    /// <summary>
    /// paletteRedirect wraps currentPalette, and borderInheritedRedirect reads border settings
    /// through it, so retargeting paletteRedirect is enough to make OnPaint use a new palette.
    /// </summary>
    private PaletteRedirect paletteRedirect;
    private PaletteBorderInheritRedirect borderInheritedRedirect;
    private bool hideSelection;
    private bool isAdminMode;
    private bool isTrialMode;
    /// <summary>
    /// Trial limits handed to each category: 5 for categories that are not user-defined and 3 for
    /// user-defined ones; only the first can be changed through a property.
    /// </summary>
    private int trialStencilsPerCategory = 5;
    private int trialUserDefinedStencilsPerCategory = 3;
    /// <summary>
    /// Selection spans all categories; these fields change only through setSelectedStencil and
    /// setSelectedCategory, from the selection and visibility handlers.
    /// </summary>
    private Stencil selectedStencil;
    private StencilCategory selectedCategory;

    private IContainer components;
    private ContextMenuStrip contextMenuStrip;
    private ToolStripMenuItem addStencilToolStripMenuItem;
    private ToolStripMenuItem updateStencilToolStripMenuItem;
    private ToolStripMenuItem editStencilToolStripMenuItem;
    private ToolStripMenuItem removeStencilToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem2;
    private ToolStripMenuItem addCategoryToolStripMenuItem;
    private ToolStripMenuItem importStencilsToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem propertiesToolStripMenuItem;
    private ContextMenuStrip categoryMenu;
    private ToolStripMenuItem addStencilToolStripMenuItem1;
    private ToolStripSeparator toolStripMenuItem4;
    private ToolStripMenuItem categoryToolStripMenuItem;
    private ToolStripMenuItem importStencilsToolStripMenuItem1;
    private ToolStripMenuItem renameCategoryToolStripMenuItem;
    private ToolStripMenuItem removeCategoryToolStripMenuItem;
    private ToolStripMenuItem exportCategoryToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem5;
    private ToolStripMenuItem categoryPropertiesToolStripMenuItem;
    private ContextMenuStrip componentMenu;
    private ToolStripMenuItem addCategoryToolStripMenuItem1;
    private ToolStripMenuItem importStencilsToolStripMenuItem2;

    #endregion

    public StencilView()
    {
      SetStyle(ControlStyles.AllPaintingInWmPaint |
        ControlStyles.OptimizedDoubleBuffer |
        ControlStyles.ResizeRedraw,
        true);

      // The palette subscription and redirect chain are set up before InitializeComponent, so they
      // exist for any paint that follows.
      currentPalette = KryptonManager.CurrentGlobalPalette;
      if (currentPalette != null)
        currentPalette.PalettePaint += currentPalette_PalettePaint;
      KryptonManager.GlobalPaletteChanged += KryptonManager_GlobalPaletteChanged;
      paletteRedirect = new PaletteRedirect(currentPalette);
      borderInheritedRedirect = new PaletteBorderInheritRedirect(paletteRedirect);

      // Must run before the image assignments below, because those menu items are created here; it
      // also sets the designer size that ClientSize reports next.
      InitializeComponent();

      SuspendLayout();

      scrollablePanel = new ScrollablePanel();
      scrollablePanel.SuspendLayout();
      scrollablePanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
      // With a major version of 14 or lower, the panel is inset by one pixel on each side so the
      // border drawn in OnPaint stays visible; with the designer size of 250 by 400 it becomes 248
      // by 398 at (1, 1).
      if (VersionManager.PowerPointMajorVersion <= 14)
      {
        scrollablePanel.Location = new Point(1, 1);
        scrollablePanel.Size = new Size(ClientSize.Width - 2, ClientSize.Height - 2);
      }
      else
      {
        scrollablePanel.Location = new Point(0, 0);
        scrollablePanel.Size = ClientSize;
      }
      Controls.Add(scrollablePanel);
      scrollablePanel.ResumeLayout();

      ResumeLayout(false);

      if (VersionManager.PowerPointMajorVersion < 15)
      {
        this.addStencilToolStripMenuItem.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_add_stencil_16_o2010;
        this.addStencilToolStripMenuItem1.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_add_stencil_16_o2010;
        this.removeStencilToolStripMenuItem.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_delete_stencil_16_o2010;
      }
      else
      {
        this.addStencilToolStripMenuItem.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_add_stencil_16_o2013;
        this.addStencilToolStripMenuItem1.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_add_stencil_16_o2013;
        this.removeStencilToolStripMenuItem.Image = global::Lantevex.QuataTor.App.UI.Properties.Resources.icon_delete_stencil_16_o2013;
      }
    }
    #region PROPERTIES

    /// <summary>
    /// Gets selected stencil.
    /// </summary>
    public Stencil SelectedStencil
    {
      get { return selectedStencil; }
    }
    /// <summary>
    /// Plain setter with no side effects; the callers show and hide the selection highlight
    /// themselves.
    /// </summary>
    private void setSelectedStencil(Stencil value)
    {
      selectedStencil = value;
    }

    /// <summary>
    /// Gets selected category.
    /// </summary>
    public StencilCategory SelectedCategory
    {
      get { return selectedCategory; }
    }

    private void setSelectedCategory(StencilCategory value)
    {
      selectedCategory = value;
    }

    /// <summary>
    /// Gets or sets items model.
    /// </summary>
    public IStencilManager Model
    {
      get { return this.stencilManager; }
      set
      {
        // Assigning the same manager again does nothing, so views are not rebuilt needlessly.
        if (value != this.stencilManager)
        {
          // Layout of the category container is held off while views are torn down and rebuilt,
          // then resumed once at the end.
          this.scrollablePanel.categoriesContainer.SuspendLayout();
          if (this.stencilManager != null)
          {
            this.stencilManager.CategoryAdded -= this.stencilManager_CategoryAdded;
            this.stencilManager.CategoryRemoved -= this.stencilManager_CategoryRemoved;
          }

          // Walks backwards because StencilCategoryRemoved removes the entry from stencils, and a
          // forward index would skip items. Passing the view's Model also detaches that category's
          // model events.
          for (var i = this.stencils.Count - 1; i >= 0; i--)
            this.StencilCategoryRemoved(this.stencils[i].Model);

          this.stencilManager = value;

          if (this.stencilManager != null)
          {
            // Subscribing and reading Categories under SyncRoot means code that also locks
            // SyncRoot cannot add or remove a category between the two steps.
            lock (this.stencilManager.SyncRoot)
            {
              this.stencilManager.CategoryAdded += this.stencilManager_CategoryAdded;
              this.stencilManager.CategoryRemoved += this.stencilManager_CategoryRemoved;

              foreach (var category in this.stencilManager.Categories)
                this.StencilCategoryAdded(category);
            }
          }

          this.scrollablePanel.categoriesContainer.ResumeLayout();
        }
      }
    }

    /// <summary>
    /// Returns a snapshot array in the current sorted order; changing the array does not change the
    /// view.
    /// </summary>
    public StencilCategory[] Categories
    {
      get
      {
        return this.stencils.ToArray();
      }
    }

    [Browsable(true)]
    [Localizable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [RefreshProperties(RefreshProperties.All)]
    public string Filter
    {
      get
      {
        return this.filter;
      }
      set
      {
        // Only a real change reaches the categories. Layout is suspended while each category
        // applies the filter, then resumed and performed once so the container reflows for the new
        // visible heights.
        if (value != this.filter)
        {
          this.scrollablePanel.categoriesContainer.SuspendLayout();
          this.filter = value;

          foreach (var category in this.stencils)
            category.SetFilter(this.Filter);

          this.scrollablePanel.categoriesContainer.ResumeLayout(true);
          this.scrollablePanel.categoriesContainer.PerformLayout();
        }
      }
    }

    /// <summary>
    /// Read by ProcessKeyPreview to decide whether key messages are raised as this control's key
    /// events before the focused child handles them.
    /// </summary>
    public bool KeyPreview
    {
      get
      {
        return this.keyPreview;
      }
      set
      {
        this.keyPreview = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the selection is hidden when control loses focus.
    /// </summary>
    public bool HideSelection
    {
      get
      {
        return this.hideSelection;
      }
      set
      {
        // Turning the option on hides the current selection's highlight at once. Turning it off
        // does not show it again; the next selection change does that.
        if (this.hideSelection != value)
        {
          this.hideSelection = value;

          if (this.hideSelection && this.SelectedStencil != null)
            this.SelectedStencil.SetSelectionVisible(false);
        }
      }
    }

    /// <summary>
    /// Gets or sets whether the control is in administrative mode.
    /// </summary>
    public bool IsAdminMode
    {
      get
      {
        return this.isAdminMode;
      }
      set
      {
        // Shows or hides the import items in all three menus, which start hidden. Admin mode also
        // lets contextMenuStrip_Opening enable edit items for stencils that are not modifiable.
        if (value != this.isAdminMode)
        {
          this.isAdminMode = value;

          this.importStencilsToolStripMenuItem1.Visible = this.isAdminMode;
          this.importStencilsToolStripMenuItem.Visible = this.isAdminMode;
          this.importStencilsToolStripMenuItem2.Visible = this.isAdminMode;
        }
      }
    }

    /// <summary>
    /// Gets or sets whether the control is in trial mode.
    /// </summary>
    public bool IsTrialMode
    {
      get
      {
        return this.isTrialMode;
      }
      set
      {
        if (value != this.isTrialMode)
        {
          this.isTrialMode = value;

          // Every existing category view receives the new flag; views built later get it in
          // StencilCategoryAdded.
          foreach (var category in this.stencils)
            category.SetIsTrialMode(this.isTrialMode);
        }
      }
    }

    public int TrialStencilsPerCategory
    {
      get
      {
        return this.trialStencilsPerCategory;
      }
      set
      {
        // Only the limit for categories that are not user-defined changes. Setting 8, for example,
        // gives those categories 8 while user-defined ones keep
        // trialUserDefinedStencilsPerCategory, which is 3.
        if (value != this.trialStencilsPerCategory)
        {
          this.trialStencilsPerCategory = value;

          foreach (var category in this.stencils)
          {
            category.TrialStencils = category.IsUserDefined
                                          ? this.trialUserDefinedStencilsPerCategory
                                          : this.trialStencilsPerCategory;
          }
        }
      }
    }
    #endregion

    #region METHODS

    /// <summary>
    /// Builds the view for one manager category. It listens to the model for rename and
    /// user-defined changes, since both alter sort order, and gives the view both context menus so
    /// its panel and labels share them.
    /// </summary>
    private void StencilCategoryAdded(IStencilCategory category)
    {
      category.NameChanged += category_NameChanged;
      category.IsUserDefinedChanged += category_IsUserDefinedChanged;
      category.StencilRemoved += StencilRemoved;

      this.scrollablePanel.categoriesContainer.SuspendLayout();

      var treeViewStencil = new StencilCategory(categoryMenu, contextMenuStrip);
      treeViewStencil.Control.SuspendLayout();
      treeViewStencil.StencilButtonPressed += stencilButton_StencilButtonPressed;
      treeViewStencil.StencilButtonDragStart += stencilButton_StencilButtonDragStart;
      treeViewStencil.StencilButtonDragEnd += stencilButton_StencilButtonDragEnd;
      treeViewStencil.StencilSelectedChanged += stencilButton_StencilSelectedChanged;
      treeViewStencil.SelectedChanged += treeViewStencil_SelectedChanged;
      treeViewStencil.VisibleChanged += treeViewStencil_VisibleChanged;
      treeViewStencil.StencilRemoved += treeViewStencil_StencilRemoved;
      treeViewStencil.CategoryRemoved += treeViewStencil_Category_Removed;
      treeViewStencil.ShowStencilProperties += treeViewStencil_ShowStencilProperties;


      // The model is set first, then filter, trial mode and trial limit, so a category added later
      // looks the same as those already shown. IsUserDefined is read only after SetModel.
      treeViewStencil.SetModel(category);
      treeViewStencil.SetFilter(this.Filter);
      treeViewStencil.SetIsTrialMode(this.IsTrialMode);
      treeViewStencil.TrialStencils = treeViewStencil.IsUserDefined
                                            ? this.trialUserDefinedStencilsPerCategory
                                            : this.trialStencilsPerCategory;

      // The view joins the list and the container before the re-sort, so ReorderStencilCollection
      // places it among the others.
      this.stencils.Add(treeViewStencil);
      this.scrollablePanel.categoriesContainer.Controls.Add(treeViewStencil.Control);

      this.ReorderStencilCollection(true);
      treeViewStencil.Control.ResumeLayout();
      this.scrollablePanel.categoriesContainer.ResumeLayout();
    }

    /// <summary>
    /// Undoes StencilCategoryAdded. When no view matches, only the model events are detached and
    /// nothing else changes.
    /// </summary>
    private void StencilCategoryRemoved(IStencilCategory category)
    {
      category.NameChanged -= category_NameChanged;
      category.IsUserDefinedChanged -= category_IsUserDefinedChanged;
      category.StencilRemoved -= StencilRemoved;

      // Views are matched by their Model, so exactly one view is removed for a category even if
      // the list is in a new order.
      var treeViewStencil = stencils.FirstOrDefault(c => c.Model == category);
      if (treeViewStencil != null)
      {
        var removed = this.stencils.Remove(treeViewStencil);
        if (removed)
        {
          treeViewStencil.StencilButtonPressed -= stencilButton_StencilButtonPressed;
          treeViewStencil.StencilButtonDragStart -= stencilButton_StencilButtonDragStart;
          treeViewStencil.StencilButtonDragEnd -= stencilButton_StencilButtonDragEnd;
          treeViewStencil.StencilSelectedChanged -= stencilButton_StencilSelectedChanged;
          treeViewStencil.SelectedChanged -= treeViewStencil_SelectedChanged;
          treeViewStencil.VisibleChanged -= treeViewStencil_VisibleChanged;
          treeViewStencil.StencilRemoved -= treeViewStencil_StencilRemoved;
          treeViewStencil.CategoryRemoved -= treeViewStencil_Category_Removed;
          treeViewStencil.ShowStencilProperties -= treeViewStencil_ShowStencilProperties;

          this.scrollablePanel.categoriesContainer.Controls.Remove(treeViewStencil.Control);
        }
      }
    }

    /// <summary>
    /// Send runs the add on the manager's context and waits for it, so a view for the new category
    /// exists when the event returns. When the manager has no SynchronizationContext, the event
    /// changes nothing here.
    /// </summary>
    private void stencilManager_CategoryAdded(object sender, Model.StencilCategoryEventArgs e)
    {
      if (this.Model.SynchronizationContext != null)
        this.Model.SynchronizationContext.Send((_) => this.StencilCategoryAdded(e.StencilCategory), null);
    }

    /// <summary>
    /// Same as the add handler: the removal runs through Send, and with no SynchronizationContext
    /// the view stays.
    /// </summary>
    private void stencilManager_CategoryRemoved(object sender, Model.StencilCategoryEventArgs e)
    {
      if (this.Model.SynchronizationContext != null)
        this.Model.SynchronizationContext.Send((_) => this.StencilCategoryRemoved(e.StencilCategory), null);
    }

    /// <summary>
    /// A rename can move the category in the sorted list, so the list is re-sorted and a layout is
    /// requested.
    /// </summary>
    private void category_NameChanged(object sender, EventArgs e)
    {
      this.ReorderStencilCollection(true);
    }

    private void category_IsUserDefinedChanged(object sender, EventArgs e)
    {
      this.ReorderStencilCollection(true);
    }

    private void StencilRemoved(object sender, Model.StencilEventArgs e)
    {
    }

    #endregion

    #region EVENTS

    public event EventHandler<StencilEventArgs> ShowStencilPropertiesSelected;

    public event EventHandler<StencilCategoryEventArgs> ShowStencilCategoryPropertiesSelected;

    public event EventHandler<StencilEventArgs> StencilButtonPressed;

    public event EventHandler<StencilButtonDragStartEventArgs> StencilButtonDragStart;

    public event EventHandler<StencilEventArgs> StencilButtonDragEnd;

    public event CancelEventHandler EnablingAddStencilMenuItem;

    public event CancelEventHandler EnablingUpdateStencilMenuItem;

    public event EventHandler<StencilCategoryEventArgs> AddStencilSelected;

    public event EventHandler<StencilEventArgs> UpdateStencilSelected;

    public event EventHandler<StencilCategoryEventArgs> ExportStencilCategorySelected;

    protected void OnShowStencilPropertiesSelected(Stencil stencil)
    {
      if (this.ShowStencilPropertiesSelected != null)
        this.ShowStencilPropertiesSelected(this, new StencilEventArgs(stencil));
    }

    protected void OnShowStencilCategoryPropertiesSelected(StencilCategory stencilCategory)
    {
      if (this.ShowStencilCategoryPropertiesSelected != null)
        this.ShowStencilCategoryPropertiesSelected(this, new StencilCategoryEventArgs(stencilCategory));        
    }

    protected void OnStencilButtonPressed(Stencil stencil)
    {
      if (this.StencilButtonPressed != null)
        this.StencilButtonPressed(this, new StencilEventArgs(stencil));
    }

    protected void OnStencilButtonDragStart(Stencil stencil)
    {
      // Drag subscribers also receive the stencil's control, as the drag source.
      if (this.StencilButtonDragStart != null)
        this.StencilButtonDragStart(this, new StencilButtonDragStartEventArgs(stencil, stencil.Control));
    }

    protected void OnStencilButtonDragEnd(Stencil stencil)
    {
      if (this.StencilButtonDragEnd != null)
        this.StencilButtonDragEnd(this, new StencilEventArgs(stencil));
    }

    protected void OnAddStencilSelected(StencilCategory stencilCategory)
    {
      if (this.AddStencilSelected != null)
      {
        // The StencilAdded handler is attached only while AddStencilSelected subscribers run. A
        // stencil added during that call goes straight into rename mode, and detaching
        // afterwards keeps later additions from doing the same.
        stencilCategory.StencilAdded += addedStencil_StartRename;
        this.AddStencilSelected(this, new StencilCategoryEventArgs(stencilCategory));
        stencilCategory.StencilAdded -= addedStencil_StartRename;
      }
    }

    void addedStencil_StartRename(object sender, StencilEventArgs e)
    {
      e.Stencil.Rename();
    }

    protected void OnUpdateStencilSelected(Stencil stencil)
    {
      if (this.UpdateStencilSelected != null)
        this.UpdateStencilSelected(this, new StencilEventArgs(stencil));
    }

    protected void OnExportStencilCategorySelected(StencilCategory stencilCategory)
    {
      if (this.ExportStencilCategorySelected != null)
        this.ExportStencilCategorySelected(this, new StencilCategoryEventArgs(stencilCategory));
    }

    /// <summary>
    /// Returns true when a subscriber sets Cancel, which disables the Add item. All subscribers
    /// share one CancelEventArgs that starts at false, so any one of them can veto. With no
    /// subscribers the result is false and the item stays enabled.
    /// </summary>
    protected bool OnEnablingAddStencilMenuItem()
    {
      var result = false;
      if (this.EnablingAddStencilMenuItem != null)
      {
        var arg = new CancelEventArgs(result);
        this.EnablingAddStencilMenuItem(this, arg);
        result = arg.Cancel;
      }
      return result;
    }

    /// <summary>
    /// Same pattern as OnEnablingAddStencilMenuItem, but for the Update item.
    /// </summary>
    protected bool OnEnablingUpdateStencilMenuItem()
    {
      var result = false;
      if (this.EnablingUpdateStencilMenuItem != null)
      {
        var arg = new CancelEventArgs(result);
        this.EnablingUpdateStencilMenuItem(this, arg);
        result = arg.Cancel;
      }
      return result;
    }
    #endregion

    #region EVENT HANDLERS
    /// <summary>
    /// Occurs when the component must be painted.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      // Drawn only on a major version of 14 or lower with a palette present, matching the
      // one-pixel inset made in the constructor. The Graphics state is saved and restored so the
      // border drawing leaves nothing behind for base.OnPaint.
      if (VersionManager.PowerPointMajorVersion <= 14 && this.currentPalette != null)
      {
        GraphicsState gs = e.Graphics.Save();
        IRenderer renderer = currentPalette.GetRenderer();
        using (RenderContext context = new RenderContext(this, e.Graphics, e.ClipRectangle, renderer))
        {
          // Setting the style to ControlClient makes the redirect answer with the palette's border
          // settings for that style; the border is drawn only if the palette says so for the
          // Normal state.
          borderInheritedRedirect.Style = PaletteBorderStyle.ControlClient;

          if (borderInheritedRedirect.GetBorderDraw(PaletteState.Normal) == InheritBool.True)
          {
            // We can only draw the border again, as otherwise we erase the thumbnail
            renderer.RenderStandardBorder.DrawBorder(context, e.ClipRectangle, borderInheritedRedirect, VisualOrientation.Top, PaletteState.Normal);
          }
        }
        e.Graphics.Restore(gs);
      }
      base.OnPaint(e);
    }

    /// <summary>
    /// Moves the PalettePaint subscription from the old global palette to the new one and retargets
    /// paletteRedirect, so the border in OnPaint uses the new palette. The repaint picks it up at
    /// once.
    /// </summary>
    void KryptonManager_GlobalPaletteChanged(object sender, EventArgs e)
    {
      if (currentPalette != null)
      {
        currentPalette.PalettePaint -= currentPalette_PalettePaint;
      }

      currentPalette = KryptonManager.CurrentGlobalPalette;
      paletteRedirect.Target = currentPalette;

      if (currentPalette != null)
      {
        currentPalette.PalettePaint += currentPalette_PalettePaint;
      }
      this.Invalidate();
    }

    /// <summary>
    /// Any palette repaint request redraws the border.
    /// </summary>
    void currentPalette_PalettePaint(object sender, PaletteLayoutEventArgs e)
    {
      Invalidate();
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      // Lays out the panel first so the category views reflow before the base layout runs.
      this.scrollablePanel.PerformLayout();
      base.OnLayout(e);
    }

    protected override bool ProcessKeyPreview(ref Message m)
    {
      // With KeyPreview on, ProcessKeyEventArgs raises this control's key events; if one of them
      // handles the key, true stops further processing. Otherwise the base handles it as usual.
      return this.KeyPreview && ProcessKeyEventArgs(ref m) || base.ProcessKeyPreview(ref m);
    }

    private void ReorderStencilCollection(bool reorderUi)
    {
      // OrderBy on !IsUserDefined puts false first, so user-defined categories come before the
      // others, then each group is ordered by display name with NaturalSortComparer. Only the
      // stencils list is rebuilt; the container's Controls collection is not reordered here.
      this.stencils = this.stencils.OrderBy(s => !s.IsUserDefined).ThenBy(s => s.GetDisplayName(), new NaturalSortComparer()).ToList();

      if (reorderUi)
        this.PerformLayout();
    }

    void treeViewStencil_SelectedChanged(object sender, EventArgs e)
    {
      // A category's selected state can change its size, so the container is laid out again.
      this.scrollablePanel.categoriesContainer.PerformLayout();
    }
    void stencilButton_StencilButtonPressed(object sender, StencilEventArgs e)
    {
      this.OnStencilButtonPressed(e.Stencil);
    }

    void stencilButton_StencilButtonDragStart(object sender, StencilEventArgs e)
    {
      this.OnStencilButtonDragStart(e.Stencil);
    }

    void stencilButton_StencilButtonDragEnd(object sender, StencilEventArgs e)
    {
      this.OnStencilButtonDragEnd(e.Stencil);
    }

    void stencilButton_StencilSelectedChanged(object sender, StencilEventArgs e)
    {
      // Selecting the stencil that is already selected does nothing. The old highlight is cleared
      // first so that only the new stencil shows as selected. When HideSelection is on, neither
      // call is made.
      if (e.Stencil != this.SelectedStencil)
      {
        if (this.SelectedStencil != null && !this.hideSelection)
          this.SelectedStencil.SetSelectionVisible(false);

        this.setSelectedStencil(e.Stencil);
        // The stencil must not be null here, since its Model.Category is read to find the owning
        // category view.
        this.setSelectedCategory(this.FindStencilCategoryByModel(e.Stencil.Model.Category));

        if (this.SelectedStencil != null && !this.hideSelection)
          this.SelectedStencil.SetSelectionVisible(true);
      }
    }
    void treeViewStencil_VisibleChanged(object sender, EventArgs e)
    {
      // Any visibility change of a category view makes it the selected category and clears the
      // stencil selection, hiding the old highlight unless HideSelection is on.
      var category = sender as StencilCategory;
      if (category != null)
      {
        this.setSelectedCategory(category);
        if (this.SelectedStencil != null && !this.hideSelection)
          this.SelectedStencil.SetSelectionVisible(false);
        this.setSelectedStencil(null);
      }
    }

    /// <summary>
    /// Asks first, then captures the control before the category in tab order while it still
    /// exists. The view is removed through the manager's CategoryRemoved handler, not here. On
    /// failure an error is shown and focus is left alone; on success focus moves on from the
    /// captured control, or falls back to selecting it directly.
    /// </summary>
    private void confirmRemoveCategory(StencilCategory categoryControl)
    {
      if (Dialogs.ShowQuestionMessage(string.Format(Strings.DeleteCategoryConfirmation, categoryControl.GetDisplayName()), MessageBoxButtons.YesNo) == DialogResult.Yes)
      {
        Control nextControl = this.scrollablePanel.GetNextControl(categoryControl.Control, false);
        try
        {
          this.Model.RemoveCategory(categoryControl.Model);
        }
        catch (Exception ex)
        {
          Dialogs.ShowErrorMessage(Strings.DeleteCategoryFailed, ex.Message);
          return;
        }
        if (nextControl != null && !this.scrollablePanel.SelectNextControl(nextControl, true, true, true, false))
          nextControl.Select();
      }
    }

    /// <summary>
    /// Works like confirmRemoveCategory for one stencil; the stencil is removed through its own
    /// category model.
    /// </summary>
    private void confirmRemoveStencil(Stencil stencil)
    {
      if (Dialogs.ShowQuestionMessage(string.Format(Strings.DeleteStencilConfirmation, stencil.GetDisplayName()), MessageBoxButtons.YesNo) == DialogResult.Yes)
      {
        Control nextControl = this.scrollablePanel.GetNextControl(stencil.Control, false);
        try
        {
          stencil.Model.Category.RemoveStencil(stencil.Model);
        }
        catch (Exception ex)
        {
          Dialogs.ShowErrorMessage(Strings.DeleteStencilFailed, ex.Message);
          return;
        }
        if (nextControl != null && !this.scrollablePanel.SelectNextControl(nextControl, true, true, true, false))
          nextControl.Select();
      }
    }

    void treeViewStencil_Category_Removed(object sender, EventArgs e)
    {
      StencilCategory categoryControl = sender as StencilCategory;
      if (categoryControl != null)
        this.confirmRemoveCategory(categoryControl);
    }

    void treeViewStencil_StencilRemoved(object sender, StencilEventArgs e)
    {
      this.confirmRemoveStencil(e.Stencil);
    }

    void treeViewStencil_ShowStencilProperties(object sender, StencilEventArgs e)
    {
      if (e.Stencil != null)
        this.OnShowStencilPropertiesSelected(e.Stencil);
    }
    #endregion

    #region STENCIL METHODS
    /// <summary>
    /// Selects the first stencil.
    /// </summary>
    public bool SelectFirstStencil()
    {
      // Result starts true, so it is true when no category has a visible stencil. Categories are
      // tried in sorted order, moving on when Select returns false. For example, if the only
      // visible stencil refuses selection, the result is false.
      bool result = true;
      foreach (var category in this.stencils)
      {
        Stencil stencil = category.VisibleStencils.FirstOrDefault();
        if (stencil != null)
        {
          result = stencil.Select();
          if (result)
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Finds the stencil by its model.
    /// </summary>
    /// <param name="stencilModel">The model object.</param>
    /// <returns>Stencil object or null, if not found.</returns>
    public Stencil FindStencilByModel(IStencil stencilModel)
    {
      // Linear search over every stencil of every category; the first stencil whose Model matches
      // is returned.
      foreach (var category in stencils)
      {
        foreach (var stencil in category.Stencils)
        {
          if (stencil.Model == stencilModel)
            return stencil;
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the stencil category by its model.
    /// </summary>
    /// <param name="stencilCategoryModel">The model object.</param>
    /// <returns>StencilCategory object or null, if not found.</returns>
    public StencilCategory FindStencilCategoryByModel(IStencilCategory stencilCategoryModel)
    {
      foreach (var category in stencils)
      {
        if (category.Model == stencilCategoryModel)
          return category;
      }
      return null;
    }
    #endregion

    #region DISPOSE

    /// <summary>
    /// KryptonManager.GlobalPaletteChanged is a static event, so it must be detached here or it
    /// keeps this control reachable after disposal.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        if (currentPalette != null)
        {
          currentPalette.PalettePaint -= currentPalette_PalettePaint;
          currentPalette = null;
        }
        KryptonManager.GlobalPaletteChanged -= KryptonManager_GlobalPaletteChanged;
      }
      base.Dispose(disposing);
    }
#endregion
#region UI BUILDER
    /// <summary>
    /// Builds three menus: contextMenuStrip for stencil labels and categoryMenu for category
    /// panels, both handed to each StencilCategory, and componentMenu as this control's own menu.
    /// Stencil and category edit items start disabled and are enabled in the Opening handlers, and
    /// the import items start hidden until IsAdminMode is set.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.contextMenuStrip = new ContextMenuStrip(this.components);
      this.addStencilToolStripMenuItem = new ToolStripMenuItem();
      this.updateStencilToolStripMenuItem = new ToolStripMenuItem();
      this.editStencilToolStripMenuItem = new ToolStripMenuItem();
      this.removeStencilToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripMenuItem2 = new ToolStripSeparator();
      this.addCategoryToolStripMenuItem = new ToolStripMenuItem();
      this.importStencilsToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripMenuItem1 = new ToolStripSeparator();
      this.propertiesToolStripMenuItem = new ToolStripMenuItem();
      this.categoryMenu = new ContextMenuStrip(this.components);
      this.addStencilToolStripMenuItem1 = new ToolStripMenuItem();
      this.toolStripMenuItem4 = new ToolStripSeparator();
      this.categoryToolStripMenuItem = new ToolStripMenuItem();
      this.importStencilsToolStripMenuItem1 = new ToolStripMenuItem();
      this.renameCategoryToolStripMenuItem = new ToolStripMenuItem();
      this.removeCategoryToolStripMenuItem = new ToolStripMenuItem();
      this.exportCategoryToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripMenuItem5 = new ToolStripSeparator();
      this.categoryPropertiesToolStripMenuItem = new ToolStripMenuItem();
      this.componentMenu = new ContextMenuStrip(this.components);
      this.addCategoryToolStripMenuItem1 = new ToolStripMenuItem();
      this.importStencilsToolStripMenuItem2 = new ToolStripMenuItem();
      this.contextMenuStrip.SuspendLayout();
      this.categoryMenu.SuspendLayout();
      this.componentMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // contextMenuStrip
      // 
      this.contextMenuStrip.Font = new Font("Microsoft Sans Serif", 9F);
      this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.addStencilToolStripMenuItem,
            this.updateStencilToolStripMenuItem,
            this.editStencilToolStripMenuItem,
            this.removeStencilToolStripMenuItem,
            this.toolStripMenuItem2,
            this.addCategoryToolStripMenuItem,
            this.importStencilsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.propertiesToolStripMenuItem});
      this.contextMenuStrip.Name = "contextMenuStrip1";
      this.contextMenuStrip.Size = new Size(189, 170);
      this.contextMenuStrip.Opening += this.contextMenuStrip_Opening;
      // 
      // addStencilToolStripMenuItem
      // 
      this.addStencilToolStripMenuItem.Enabled = false;
      this.addStencilToolStripMenuItem.Name = "addStencilToolStripMenuItem";
      this.addStencilToolStripMenuItem.Size = new Size(188, 22);
      this.addStencilToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Add;
      this.addStencilToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Add_ToolTip;
      this.addStencilToolStripMenuItem.Click += this.addStencilToolStripMenuItem_Click;
      // 
      // updateStencilToolStripMenuItem
      // 
      this.updateStencilToolStripMenuItem.Enabled = false;
      this.updateStencilToolStripMenuItem.Name = "updateStencilToolStripMenuItem";
      this.updateStencilToolStripMenuItem.Size = new Size(188, 22);
      this.updateStencilToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Update;
      this.updateStencilToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Update_ToolTip;
      this.updateStencilToolStripMenuItem.Click += this.updateStencilToolStripMenuItem_Click;
      // 
      // editStencilToolStripMenuItem
      // 
      this.editStencilToolStripMenuItem.Enabled = false;
      this.editStencilToolStripMenuItem.Name = "editStencilToolStripMenuItem";
      this.editStencilToolStripMenuItem.Size = new Size(188, 22);
      this.editStencilToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Rename;
      this.editStencilToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Rename_ToolTip;
      this.editStencilToolStripMenuItem.Click += this.RenameStencilToolStripMenuItem_Click;
      // 
      // removeStencilToolStripMenuItem
      // 
      this.removeStencilToolStripMenuItem.Enabled = false;
      this.removeStencilToolStripMenuItem.Name = "removeStencilToolStripMenuItem";
      this.removeStencilToolStripMenuItem.Size = new Size(188, 22);
      this.removeStencilToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Delete;
      this.removeStencilToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Delete_ToolTip;
      this.removeStencilToolStripMenuItem.Click += this.DeleteStencilToolStripMenuItem_Click;
      // 
      // toolStripMenuItem2
      // 
      this.toolStripMenuItem2.Name = "toolStripMenuItem2";
      this.toolStripMenuItem2.Size = new Size(185, 6);
      // 
      // addCategoryToolStripMenuItem
      // 
      this.addCategoryToolStripMenuItem.Name = "addCategoryToolStripMenuItem";
      this.addCategoryToolStripMenuItem.Size = new Size(188, 22);
      this.addCategoryToolStripMenuItem.Text = Common.Strings.ItemContextMenu_AddCategory;
      this.addCategoryToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_AddCategory_ToolTip;
      this.addCategoryToolStripMenuItem.Click += this.AddCategoryToolStripMenuItem_Click;
      // 
      // importStencilsToolStripMenuItem
      // 
      this.importStencilsToolStripMenuItem.Name = "importStencilsToolStripMenuItem";
      this.importStencilsToolStripMenuItem.Size = new Size(188, 22);
      this.importStencilsToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Import;
      this.importStencilsToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Import_ToolTip;
      this.importStencilsToolStripMenuItem.Visible = false;
      this.importStencilsToolStripMenuItem.Click += this.ImportStencilsToolStripMenuItem_Click;
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new Size(185, 6);
      // 
      // propertiesToolStripMenuItem
      // 
      this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
      this.propertiesToolStripMenuItem.Size = new Size(188, 22);
      this.propertiesToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Properties;
      this.propertiesToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Properties_ToolTip;
      this.propertiesToolStripMenuItem.Click += this.propertiesToolStripMenuItem_Click;
      // 
      // categoryMenu
      // 
      this.categoryMenu.Font = new Font("Microsoft Sans Serif", 9F);
      this.categoryMenu.Items.AddRange(new ToolStripItem[] {
            this.addStencilToolStripMenuItem1,
            this.toolStripMenuItem4,
            this.categoryToolStripMenuItem,
            this.importStencilsToolStripMenuItem1,
            this.renameCategoryToolStripMenuItem,
            this.removeCategoryToolStripMenuItem,
            this.exportCategoryToolStripMenuItem,
            this.toolStripMenuItem5,
            this.categoryPropertiesToolStripMenuItem});
      this.categoryMenu.Name = "categoryMenu";
      this.categoryMenu.Size = new Size(189, 170);
      this.categoryMenu.Opening += new CancelEventHandler(this.categoryMenu_Opening);
      // 
      // addStencilToolStripMenuItem1
      // 
      this.addStencilToolStripMenuItem1.Enabled = false;
      this.addStencilToolStripMenuItem1.Name = "addStencilToolStripMenuItem1";
      this.addStencilToolStripMenuItem1.Size = new Size(188, 22);
      this.addStencilToolStripMenuItem1.Text = Common.Strings.ItemContextMenu_Add;
      this.addStencilToolStripMenuItem1.ToolTipText = Common.Strings.ItemContextMenu_Add_ToolTip;
      this.addStencilToolStripMenuItem1.Click += new EventHandler(this.addStencilToolStripMenuItem1_Click);
      // 
      // toolStripMenuItem4
      // 
      this.toolStripMenuItem4.Name = "toolStripMenuItem4";
      this.toolStripMenuItem4.Size = new Size(185, 6);
      // 
      // categoryToolStripMenuItem
      // 
      this.categoryToolStripMenuItem.Name = "categoryToolStripMenuItem";
      this.categoryToolStripMenuItem.Size = new Size(188, 22);
      this.categoryToolStripMenuItem.Text = Common.Strings.ItemContextMenu_AddCategory;
      this.categoryToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_AddCategory_ToolTip;
      this.categoryToolStripMenuItem.Click += this.AddCategoryToolStripMenuItem_Click;
      // 
      // importStencilsToolStripMenuItem1
      // 
      this.importStencilsToolStripMenuItem1.Name = "importStencilsToolStripMenuItem1";
      this.importStencilsToolStripMenuItem1.Size = new Size(188, 22);
      this.importStencilsToolStripMenuItem1.Text = Common.Strings.ItemContextMenu_Import;
      this.importStencilsToolStripMenuItem1.ToolTipText = Common.Strings.ItemContextMenu_Import_ToolTip;
      this.importStencilsToolStripMenuItem1.Visible = false;
      this.importStencilsToolStripMenuItem1.Click += this.ImportStencilsToolStripMenuItem_Click;
      // 
      // renameCategoryToolStripMenuItem
      // 
      this.renameCategoryToolStripMenuItem.Enabled = false;
      this.renameCategoryToolStripMenuItem.Name = "renameCategoryToolStripMenuItem";
      this.renameCategoryToolStripMenuItem.Size = new Size(188, 22);
      this.renameCategoryToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Rename;
      this.renameCategoryToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Rename_ToolTip;
      this.renameCategoryToolStripMenuItem.Click += this.RenameCategoryToolStripMenuItem_Click;
      // 
      // removeCategoryToolStripMenuItem
      // 
      this.removeCategoryToolStripMenuItem.Enabled = false;
      this.removeCategoryToolStripMenuItem.Name = "removeCategoryToolStripMenuItem";
      this.removeCategoryToolStripMenuItem.Size = new Size(188, 22);
      this.removeCategoryToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Delete;
      this.removeCategoryToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Delete_ToolTip;
      this.removeCategoryToolStripMenuItem.Click += this.DeleteToolStripMenuItem_Click;
      // 
      // exportCategoryToolStripMenuItem
      // 
      this.exportCategoryToolStripMenuItem.Enabled = false;
      this.exportCategoryToolStripMenuItem.Name = "exportCategoryToolStripMenuItem";
      this.exportCategoryToolStripMenuItem.Size = new Size(188, 22);
      this.exportCategoryToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Export;
      this.exportCategoryToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Export_ToolTip;
      this.exportCategoryToolStripMenuItem.Click += this.exportAllStencilsToolStripMenuItem_Click;
      // 
      // toolStripMenuItem5
      // 
      this.toolStripMenuItem5.Name = "toolStripMenuItem5";
      this.toolStripMenuItem5.Size = new Size(185, 6);
      // 
      // categoryPropertiesToolStripMenuItem
      // 
      this.categoryPropertiesToolStripMenuItem.Name = "categoryPropertiesToolStripMenuItem";
      this.categoryPropertiesToolStripMenuItem.Size = new Size(188, 22);
      this.categoryPropertiesToolStripMenuItem.Text = Common.Strings.ItemContextMenu_Properties;
      this.categoryPropertiesToolStripMenuItem.ToolTipText = Common.Strings.ItemContextMenu_Properties_ToolTip;
      this.categoryPropertiesToolStripMenuItem.Click += this.CategoryPropertiesToolStripMenuItem_Click;
      // 
      // componentMenu
      // 
      this.componentMenu.Font = new Font("Microsoft Sans Serif", 9F);
      this.componentMenu.Items.AddRange(new ToolStripItem[] {
            this.addCategoryToolStripMenuItem1,
            this.importStencilsToolStripMenuItem2});
      this.componentMenu.Name = "componentMenu";
      this.componentMenu.Size = new Size(189, 48);
      // 
      // addCategoryToolStripMenuItem1
      // 
      this.addCategoryToolStripMenuItem1.Name = "addCategoryToolStripMenuItem1";
      this.addCategoryToolStripMenuItem1.Size = new Size(188, 22);
      this.addCategoryToolStripMenuItem1.Text = Common.Strings.ItemContextMenu_AddCategory;
      this.addCategoryToolStripMenuItem1.ToolTipText = Common.Strings.ItemContextMenu_AddCategory_ToolTip;
      this.addCategoryToolStripMenuItem1.Click += this.AddCategoryToolStripMenuItem_Click;
      // 
      // importStencilsToolStripMenuItem2
      // 
      this.importStencilsToolStripMenuItem2.Name = "importStencilsToolStripMenuItem2";
      this.importStencilsToolStripMenuItem2.Size = new Size(188, 22);
      this.importStencilsToolStripMenuItem2.Text = Common.Strings.ItemContextMenu_Import;
      this.importStencilsToolStripMenuItem2.ToolTipText = Common.Strings.ItemContextMenu_Import_ToolTip;
      this.importStencilsToolStripMenuItem2.Visible = false;
      this.importStencilsToolStripMenuItem2.Click += this.ImportStencilsToolStripMenuItem_Click;
      // 
      // StencilView
      // 
      this.BackColor = SystemColors.Window;
      this.ContextMenuStrip = this.componentMenu;
      this.Name = "StencilView";
      this.Size = new Size(250, 400);
      this.contextMenuStrip.ResumeLayout(false);
      this.categoryMenu.ResumeLayout(false);
      this.componentMenu.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    // stencil context menu
    private Stencil GetContextMenuStencil(ContextMenuStrip contextMenuStrip)
    {
      if (contextMenuStrip != null)
      {
        // The stencil menu is opened from a ModelItemLabel, which carries its Stencil; any other
        // source gives null.
        var stencilButton = contextMenuStrip.SourceControl as ModelItemLabel;
        if (stencilButton != null)
          return stencilButton.Stencil;
      }
      return null;
    }

    private Stencil GetStencilMenuStencil(ToolStripMenuItem menu)
    {
      // Menu items reach their menu through Owner, whose SourceControl is the control that was
      // right-clicked.
      var contextMenuStrip = menu.Owner as ContextMenuStrip;
      if (contextMenuStrip != null)
        return this.GetContextMenuStencil(contextMenuStrip);

      return null;
    }

    private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
    {
      var stencil = this.GetContextMenuStencil(sender as ContextMenuStrip);
      // Items need a stencil that is modifiable, or admin mode. For example, a stencil that is not
      // modifiable still gets enabled items in admin mode. Add and Update can also be vetoed by
      // subscribers. Cancel is never set, so the menu always opens.
      var canEdit = stencil != null && (stencil.IsModifyable || this.isAdminMode);
      addStencilToolStripMenuItem.Enabled = canEdit && !this.OnEnablingAddStencilMenuItem();
      updateStencilToolStripMenuItem.Enabled = canEdit && !this.OnEnablingUpdateStencilMenuItem();
      editStencilToolStripMenuItem.Enabled = canEdit;
      removeStencilToolStripMenuItem.Enabled = canEdit;
    }

    private void RenameStencilToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var stencil = this.GetStencilMenuStencil(sender as ToolStripMenuItem);
      if (stencil != null && stencil.CanRename)
      {
        stencil.Rename();
      }
    }

    private void DeleteStencilToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var stencil = this.GetStencilMenuStencil(sender as ToolStripMenuItem);
      if (stencil != null)
        confirmRemoveStencil(stencil);
    }

    private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var stencil = this.GetStencilMenuStencil(sender as ToolStripMenuItem);
      if (stencil != null)
        this.OnShowStencilPropertiesSelected(stencil);
    }

    // category context menu
    private StencilCategory GetContextMenuCategory(ContextMenuStrip contextMenuStrip)
    {
      if (contextMenuStrip != null)
      {
        // Category panels are BorderedPanel controls whose Tag holds their StencilCategory view.
        var panel = contextMenuStrip.SourceControl as BorderedPanel;
        if (panel != null)
          return panel.Tag as StencilCategory;
      }
      return null;
    }

    private StencilCategory GetCategoryMenuStencilCategory(ToolStripMenuItem menu)
    {
      var contextMenuStrip = menu.Owner as ContextMenuStrip;
      if (contextMenuStrip != null)
        return this.GetContextMenuCategory(contextMenuStrip);

      return null;
    }

    private void categoryMenu_Opening(object sender, CancelEventArgs e)
    {
      var categoryControl = this.GetContextMenuCategory(sender as ContextMenuStrip);
      // Here only IsModifyable counts; admin mode plays no part. The add-category, import and
      // properties items are not touched, so their enabled state does not change.
      var canEdit = categoryControl != null && categoryControl.IsModifyable;
      addStencilToolStripMenuItem1.Enabled = canEdit && !this.OnEnablingAddStencilMenuItem();
      renameCategoryToolStripMenuItem.Enabled = canEdit;
      removeCategoryToolStripMenuItem.Enabled = canEdit;
      exportCategoryToolStripMenuItem.Enabled = canEdit;
    }

    private void RenameCategoryToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var category = this.GetCategoryMenuStencilCategory(sender as ToolStripMenuItem);
      if (category != null)
        category.ShowRenameBox();
    }

    private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var category = this.GetCategoryMenuStencilCategory(sender as ToolStripMenuItem);
      if (category != null)
        confirmRemoveCategory(category);
    }

    private void exportAllStencilsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var categoryControl = this.GetCategoryMenuStencilCategory(sender as ToolStripMenuItem);
      if (categoryControl != null)
        this.OnExportStencilCategorySelected(categoryControl);
    }

    private void showCategoryRenameBox(IStencilCategory newCategory)
    {
      // The view is found only if the manager's CategoryAdded has already been handled when
      // AddCategory returns; otherwise no rename box is shown.
      var stencilCategory = stencils.FirstOrDefault(s => s.Model == newCategory);
      if (stencilCategory != null)
        stencilCategory.ShowRenameBox();
    }

    private void AddCategoryToolStripMenuItem_Click(object sender, EventArgs e)
    {
      IStencilCategory newCategory = null;
      // On failure an error is shown and newCategory stays null, so no rename box opens.
      try
      {
        newCategory = this.stencilManager.AddCategory(true);
      }
      catch (Exception ex)
      {
        Dialogs.ShowErrorMessage(Strings.AddCategoryFailed, ex.Message);
      }

      if (newCategory != null)
        this.showCategoryRenameBox(newCategory);
    }

    private void ImportStencilsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      IStencilCategory newCategory = null;
      try
      {
        // Same flow as adding a category, except AddCategory is passed false.
        newCategory = this.stencilManager.AddCategory(false);
      }
      catch (Exception ex)
      {
        Dialogs.ShowErrorMessage(Strings.AddCategoryFailed, ex.Message);
      }

      if (newCategory != null)
        this.showCategoryRenameBox(newCategory);
    }


    private void CategoryPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var category = this.GetCategoryMenuStencilCategory(sender as ToolStripMenuItem);
      if (category != null)
        this.OnShowStencilCategoryPropertiesSelected(category);
    }

    private void addStencilToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      var category = this.GetCategoryMenuStencilCategory(sender as ToolStripMenuItem);
      if (category != null)
      {
        this.OnAddStencilSelected(category);
      }
    }

    private void addStencilToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var toolStripMenuItem = sender as ToolStripMenuItem;
      if (toolStripMenuItem != null)
      {
        var contextMenuStrip = toolStripMenuItem.Owner as ContextMenuStrip;
        if (contextMenuStrip != null)
        {
          // The Add item on a stencil's menu adds to that stencil's category, found by walking
          // from the label to its parent BorderedPanel and reading the panel's Tag.
          var buttonControl = contextMenuStrip.SourceControl as ModelItemLabel;
          if (buttonControl != null)
          {
            var panel = buttonControl.Parent as BorderedPanel;
            if (panel != null)
            {
              var category = panel.Tag as StencilCategory;
              if (category != null)
              {
                this.OnAddStencilSelected(category);
              }
            }
          }
        }
      }
    }

    private void updateStencilToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var stencil = this.GetStencilMenuStencil(sender as ToolStripMenuItem);
      if (stencil != null)
      {
        this.OnUpdateStencilSelected(stencil);
      }
    }
#endregion
  }
}
