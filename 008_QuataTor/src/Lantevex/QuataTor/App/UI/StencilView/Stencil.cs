/*
 * Adapts an IStencil model to a StencilButton shown in the stencil list. The constructor
 * subscribes to the button's events and re-raises each one as an internal event of this class,
 * with the Stencil itself as sender. The Model setter subscribes to the model's name, icon, tag
 * and category change events and pushes the current values onto the button. FilterStrings combines
 * the model's name and tags for IFilterable searching, and FilterStringsChanged fires when the
 * tags change. Dispose detaches from the model, then disposes and releases the button.
 */
namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Lantevex.QuataTor.App.Common.Utilities;
    using Lantevex.QuataTor.App.UI.StencilView.Model;
    using Lantevex.QuataTor.App.Utilities;

    /// <summary>
    /// A stencil bar item for displaying a stencil pack in
    /// a stencil list.
    /// </summary>
    public class Stencil : IDisposable, IFilterable
    {
        private IStencil model;

        /// <summary>
        /// The button is created and wired before Model is assigned, because the Model setter
        /// writes the image, text and edit flag onto innerButton.
        /// </summary>
        internal Stencil(IStencil model)
        {
            this.innerButton = new StencilButton(this);
            this.innerButton.Execute += this.InnerButton_Execute;
            this.innerButton.BeginEditText += this.InnerButton_BeginEditText;
            this.innerButton.DragBegin += this.InnerButton_DragBegin;
            this.innerButton.DeleteStencilClick += this.KryptonContextMenuDeleteStencil_Click;
            this.innerButton.ShowStencilPropertiesClick += this.KryptonContextMenuShowStencilProperties_Click;
            this.innerButton.QueryContinueDrag += this.InnerButton_QueryContinueDrag;
            this.innerButton.GotFocus += this.InnerButton_GotFocus;

            this.Model = model;
        }

        internal StencilButton InnerButton
        {
            get { return this.innerButton; }
        }

        private void InnerButton_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Only a completed drop raises ButtonDragEnd; other drag actions, such as a cancel,
            // raise nothing here.
            if(e.Action == DragAction.Drop)
                this.OnButtonDragEnd();
        }

        private void Model_NameChanged(object sender, EventArgs e)
        {
            this.InnerButton.Text = this.Model.Name;
        }

        private void Model_IconChanged(object sender, EventArgs e)
        {
            // The button receives a copy of the icon, as in the Model setter, rather than the
            // model's own Image.
            this.InnerButton.Image = new Bitmap(this.Model.Icon);
        }

        private void Model_TagsChanged(object sender, EventArgs e)
        {
            this.OnFilterStringsChanged();
        }

        private void Category_IsUserDefinedChanged(object sender, EventArgs e)
        {
            // The button's edit flag follows the category's IsEditable whenever the category
            // reports an IsUserDefined change.
            this.InnerButton.CanEdit = this.Model.Category.IsEditable;
        }

        /// <summary>
        /// Raised when the button executes; as with the other relayed events, the sender is this
        /// Stencil, not the button.
        /// </summary>
        internal event EventHandler ButtonPressed;
        protected void OnButtonPressed()
        {
            if(this.ButtonPressed != null)
                this.ButtonPressed(this, EventArgs.Empty);
        }

        internal event EventHandler ButtonDragStart;
        protected void OnButtonDragStart()
        {
            if (this.ButtonDragStart != null)
                this.ButtonDragStart(this, EventArgs.Empty);
        }

        internal event EventHandler ButtonDragEnd;
        protected void OnButtonDragEnd()
        {
            if (this.ButtonDragEnd != null)
                this.ButtonDragEnd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised whenever the button gains focus, including focus given by Select.
        /// </summary>
        internal event EventHandler ButtonSelected;
        protected void OnButtonSelected()
        {
            if (this.ButtonSelected != null)
                this.ButtonSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raised here; any deletion is left to subscribers.
        /// </summary>
        internal event EventHandler BeforeDeleteStencil;
        protected void OnDeleteStencilSelected()
        {
            if (this.BeforeDeleteStencil != null)
                this.BeforeDeleteStencil(this, EventArgs.Empty);
        }

        internal event EventHandler BeforeShowStencilProperties;
        protected void OnShowStencilPropertiesSelected()
        {
            if (this.BeforeShowStencilProperties != null)
                this.BeforeShowStencilProperties(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the filter strings have been changed.
        /// </summary>
        public event EventHandler FilterStringsChanged;
        protected void OnFilterStringsChanged()
        {
            if (this.FilterStringsChanged != null)
                this.FilterStringsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the <see cref="IStencil"/> model that this
        /// bar item represents.
        /// </summary>
        public IStencil Model
        {
            get { return this.model; }
            private set
            {
                // Uses a reference comparison, so assigning the current model again does nothing
                // and handlers are never attached twice.
                if(value != this.model)
                {
                    // Detaches from the old model and its category so they no longer update this
                    // button.
                    if (this.model != null)
                    {
                        this.model.NameChanged -= new EventHandler(this.Model_NameChanged);
                        this.model.IconChanged -= new EventHandler(this.Model_IconChanged);
                        this.model.TagsChanged -= new EventHandler(this.Model_TagsChanged);
                        this.model.Category.IsUserDefinedChanged -= new EventHandler(this.Category_IsUserDefinedChanged);
                    }
                    this.model = value;
                    if (this.model != null)
                    {
                        this.model.NameChanged += new EventHandler(this.Model_NameChanged);
                        this.model.IconChanged += new EventHandler(this.Model_IconChanged);
                        this.model.TagsChanged += new EventHandler(this.Model_TagsChanged);
                        this.model.Category.IsUserDefinedChanged += new EventHandler(this.Category_IsUserDefinedChanged);
                    }

                    // Refreshes the button for the new model; a null model leaves it with no
                    // image, empty text and editing off, through the null checks in IconImage,
                    // Name and CanEdit.
                    this.innerButton.Image = this.IconImage == null ? null : new Bitmap(this.IconImage);
                    this.innerButton.Text = this.Name;
                    this.innerButton.CanEdit = this.CanEdit;
                }
            }
        }

        /// <summary>
        /// Created in the constructor and set to null by Dispose.
        /// </summary>
        private StencilButton innerButton;

        /// <summary>
        /// Gets the name of the stencil, or an empty string when there is no model.
        /// </summary>
        internal string Name
        {
            get
            {
                if (this.model == null)
                    return string.Empty;
                return this.Model.Name;
            }
        }

        /// <summary>
        /// Gets the icon of the stencil, or null when there is no model.
        /// </summary>
        internal Image IconImage
        {
            get
            {
                if (this.model == null)
                    return null;
                return this.model.Icon;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stencil's category can be edited.
        /// </summary>
        internal bool CanEdit
        {
            get
            {
                if (this.model == null)
                    return false;
                return this.model.Category.IsEditable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user can
        /// work with the control or is it disabled/unavailable.
        /// </summary>
        public bool IsAvailable
        {
            get { return this.innerButton.IsAvailable; }
        }

        internal void SetIsAvailable(bool value)
        {
            this.innerButton.IsAvailable = value;
        }

        internal bool GetUseMultiLineText()
        {
            return this.innerButton.UseMultiLineText;
        }

        internal void SetUseMultiLineText(bool value)
        {
            this.innerButton.UseMultiLineText = value;
        }

        /// <summary>
        /// Gets the filter strings associated with this object.
        /// </summary>
        public IEnumerable<string> FilterStrings
        {
            get
            {
                // Builds a new list on each call: the tags, with the name put first unless it is
                // already a tag. Tags ["round","red"] with the name "Circle" give
                // ["Circle","round","red"], while the name "red" leaves ["round","red"].
                var list = new List<string>(this.Model.Tags);
                if (!list.Contains(this.Model.Name))
                    list.Insert(0, this.Model.Name);
                return list;
            }
        }

        internal ContextMenuStrip GetContextMenuStrip()
        {
            return this.innerButton.ContextMenuStrip;
        }

        internal void SetContextMenuStrip(ContextMenuStrip value)
        {
            this.innerButton.ContextMenuStrip = value;
        }

        private void InnerButton_BeginEditText(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Writes the button's current text into the model name; if the model throws, the
                // edit is cancelled and an error message is shown.
                this.Model.Name = this.innerButton.Text;
            }
            catch
            {
                e.Cancel = true;
                Dialogs.ShowErrorMessage(Strings.UpdateStencilNameFailed);
            }
        }

        private void InnerButton_Execute(object sender, EventArgs e)
        {
            this.OnButtonPressed();
        }

        private void InnerButton_DragBegin(object sender, EventArgs e)
        {
            this.OnButtonDragStart();
        }

        private void KryptonContextMenuDeleteStencil_Click(object sender, EventArgs e)
        {
            this.OnDeleteStencilSelected();
        }

        private void KryptonContextMenuShowStencilProperties_Click(object sender, EventArgs e)
        {
            this.OnShowStencilPropertiesSelected();
        }

        private void InnerButton_GotFocus(object sender, EventArgs e)
        {
            this.OnButtonSelected();
        }

        /// <summary>
        /// Gets a value indicating whether the user is allowed to
        /// rename this stencil.
        /// </summary>
        internal Control Control
        {
            // Returns the same button as InnerButton, typed as Control.
            get { return this.innerButton; }
        }

        internal bool IsModifyable
        {
            // IsModifyable and GetDisplayName simply return CanEdit and Name.
            get { return this.CanEdit; }
        }

        internal string GetDisplayName()
        {
            return this.Name;
        }

        internal void SetSelectionVisible(bool value)
        {
            // When selected, the button uses the system highlight colours; otherwise it gets a
            // transparent background and normal control text.
            this.innerButton.BackColor = value ? SystemColors.Highlight : Color.Transparent;
            this.innerButton.ForeColor = value ? SystemColors.HighlightText : SystemColors.ControlText;
        }

        public bool CanRename
        {
            get
            {
                // Reads the button's flag, which the Model setter and the category handler keep
                // equal to the category's IsEditable.
                return this.InnerButton.CanEdit;
            }
        }

        /// <summary>
        /// Renames the stencil bar item.
        /// </summary>
        public void Rename()
        {
            // Starts in-place editing on the button; the new name reaches the model through the
            // BeginEditText handler.
            this.InnerButton.StartEditText();
        }

        /// <summary>
        /// Selects the bar item.
        /// </summary>
        public bool Select()
        {
            // Returns whether the button took focus; gaining focus raises ButtonSelected through
            // the GotFocus handler.
            return this.InnerButton.Focus();
        }

        /// <summary>
        /// Performs a, possibly expensive, dispose method
        /// on this object.
        /// </summary>
        public void Dispose()
        {
            // A second call finds innerButton null and does nothing.
            if(this.InnerButton != null)
            {
                if (this.model != null)
                {
                    this.model.NameChanged -= new EventHandler(this.Model_NameChanged);
                    this.model.IconChanged -= new EventHandler(this.Model_IconChanged);
                    this.model.TagsChanged -= new EventHandler(this.Model_TagsChanged);
                    this.model.Category.IsUserDefinedChanged -= new EventHandler(this.Category_IsUserDefinedChanged);
                }
                this.InnerButton.Dispose();
                this.innerButton = null;
            }
        }
    }
}
