/*
 * Keeps one category's header and stencil buttons in a bordered panel and keeps their visibility
 * and availability in step with the model. SetModel fills the list from the model's stencils and
 * listens for additions, removals and renames. Every change to the list, the filter, trial mode,
 * the trial count or the expanded state runs Refresh, which recomputes visibility and availability
 * for each stencil. Events from each stencil are raised again by the category with that stencil as
 * argument.
 */
namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Lantevex.QuataTor.App.UI.Properties;
    using Lantevex.QuataTor.App.UI.StencilView.Model;

    /// <summary>
    /// A category in the stencil view: a header that expands and collapses it (Delete asks to delete it) above its
    /// stencils' buttons. The filter hides stencils none of whose names and tags contain it; in trial mode only the
    /// first TrialStencils stay available.
    /// </summary>
    public class StencilCategory
    {
        private readonly BorderedPanel panel;
        /// <summary>
        /// The left padding leaves room for the expand or collapse icon drawn at the left edge.
        /// </summary>
        private readonly Label header = new Label { AutoSize = true, ImageAlign = System.Drawing.ContentAlignment.MiddleLeft, Padding = new Padding(16, 2, 2, 2), TabStop = true };
        private readonly ContextMenuStrip stencilMenu;
        private readonly List<Stencil> stencils = new List<Stencil>();
        private string filter = string.Empty;
        private bool isTrialMode;
        private int trialStencils;
        /// <summary>
        /// A new category starts expanded, matching the icon set in the constructor.
        /// </summary>
        private bool expanded = true;

        public StencilCategory(ContextMenuStrip categoryMenu, ContextMenuStrip stencilMenu)
        {
            this.stencilMenu = stencilMenu;
            // The panel holds the category in Tag and shows the category menu, while each stencil
            // gets the stencil menu in Add.
            this.panel = new BorderedPanel { Tag = this, ContextMenuStrip = categoryMenu };
            this.header.Image = Resources.icon_category_expanded;
            this.header.Click += (s, e) => this.SetExpanded(!this.expanded);
            // Delete on the header only raises CategoryRemoved; the listener decides whether the
            // category goes.
            this.header.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete) this.CategoryRemoved?.Invoke(this, EventArgs.Empty); };
            this.panel.Controls.Add(this.header);
        }

        public event EventHandler<StencilEventArgs> StencilButtonPressed, StencilButtonDragStart, StencilButtonDragEnd, StencilSelectedChanged,
            StencilRemoved, ShowStencilProperties, StencilAdded;

        public event EventHandler SelectedChanged, VisibleChanged, CategoryRemoved;

        public Control Control => this.panel;

        public IStencilCategory Model { get; private set; }

        public bool IsUserDefined => this.Model.IsUserDefined;

        public bool IsModifyable => this.Model.IsEditable;

        public IEnumerable<Stencil> Stencils => this.stencils;

        public IEnumerable<Stencil> VisibleStencils => this.stencils.Where(s => s.Control.Visible);

        public int TrialStencils
        {
            get { return this.trialStencils; }
            // Setting the count refreshes at once, so the available stencils change without
            // waiting for another event.
            set { this.trialStencils = value; this.Refresh(); }
        }

        public string GetDisplayName() => this.Model.Name;

        /// <summary>
        /// Stencils already in the model are added without raising StencilAdded; only those the
        /// model adds later raise it.
        /// </summary>
        public void SetModel(IStencilCategory model)
        {
            this.Model = model;
            this.header.Text = model.Name;
            model.NameChanged += (s, e) => this.header.Text = model.Name;
            model.StencilAdded += (s, e) => this.StencilAdded?.Invoke(this, new StencilEventArgs(this.Add(e.Stencil)));
            model.StencilRemoved += this.Model_StencilRemoved;
            foreach (IStencil stencil in model.Stencils)
                this.Add(stencil);
        }

        public void SetFilter(string value)
        {
            // Null becomes empty, so Refresh can test Length and an empty filter shows every
            // stencil.
            this.filter = value ?? string.Empty;
            this.Refresh();
        }

        public void SetIsTrialMode(bool value)
        {
            this.isTrialMode = value;
            this.Refresh();
        }

        public void ShowRenameBox() => InPlaceEditor.Edit(this.header, text => this.Model.Name = text);

        /// <summary>
        /// Appends the stencil to both the list and the panel, so list order is display order and
        /// the index Refresh uses for trial mode follows it. A change to its name or tags runs
        /// Refresh, since the filter match may change.
        /// </summary>
        private Stencil Add(IStencil model)
        {
            var stencil = new Stencil(model);
            stencil.SetContextMenuStrip(this.stencilMenu);
            stencil.ButtonPressed += (s, e) => this.Raise(this.StencilButtonPressed, stencil);
            stencil.ButtonDragStart += (s, e) => this.Raise(this.StencilButtonDragStart, stencil);
            stencil.ButtonDragEnd += (s, e) => this.Raise(this.StencilButtonDragEnd, stencil);
            stencil.ButtonSelected += (s, e) => this.Raise(this.StencilSelectedChanged, stencil);
            stencil.BeforeDeleteStencil += (s, e) => this.Raise(this.StencilRemoved, stencil);
            stencil.BeforeShowStencilProperties += (s, e) => this.Raise(this.ShowStencilProperties, stencil);
            stencil.FilterStringsChanged += (s, e) => this.Refresh();
            this.stencils.Add(stencil);
            this.panel.Controls.Add(stencil.Control);
            this.Refresh();
            return stencil;
        }

        /// <summary>
        /// The wrapper is found by its model; a model this category does not hold is ignored.
        /// Refreshing afterwards moves trial availability: with TrialStencils 3 and five stencils,
        /// removing the first makes the former fourth index 2 and so available.
        /// </summary>
        private void Model_StencilRemoved(object sender, Model.StencilEventArgs e)
        {
            Stencil stencil = this.stencils.FirstOrDefault(s => s.Model == e.Stencil);
            if (stencil == null)
                return;
            this.stencils.Remove(stencil);
            this.panel.Controls.Remove(stencil.Control);
            stencil.Dispose();
            this.Refresh();
        }

        private void Raise(EventHandler<StencilEventArgs> handler, Stencil stencil) => handler?.Invoke(this, new StencilEventArgs(stencil));

        private void SetExpanded(bool value)
        {
            // Refresh runs before the events so listeners already see the new visibility of the
            // stencils.
            this.expanded = value;
            this.header.Image = value ? Resources.icon_category_expanded : Resources.icon_category_collapsed;
            this.Refresh();
            this.VisibleChanged?.Invoke(this, EventArgs.Empty);
            this.SelectedChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Refresh()
        {
            for (int i = 0; i < this.stencils.Count; i++)
            {
                Stencil stencil = this.stencils[i];
                // Visible when expanded and the filter is empty or any filter string contains it,
                // case ignored in the current culture; e.g. filter "arr" matches a tag "Arrow".
                stencil.Control.Visible = this.expanded &&
                    (this.filter.Length == 0 || stencil.FilterStrings.Any(f => f.IndexOf(this.filter, StringComparison.CurrentCultureIgnoreCase) >= 0));
                // Availability uses the index in the full list, not among visible stencils: with
                // TrialStencils 2, indexes 0 and 1 stay available even while the filter hides
                // them.
                stencil.SetIsAvailable(!this.isTrialMode || i < this.trialStencils);
            }
        }
    }
}
