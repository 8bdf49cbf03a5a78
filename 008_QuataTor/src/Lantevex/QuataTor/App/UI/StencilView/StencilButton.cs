/*
 * Turns a stencil label into a focusable button whose input becomes events for its owner. Mouse
 * down takes focus and marks where a drag starts, later moves decide whether a drag begins, and a
 * click or key press picks which event fires. Availability is checked before Execute and
 * DragBegin, but not before Delete, F2 or Alt+Enter. Renaming runs through InPlaceEditor, and
 * BeginEditText may veto the new text.
 */
namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A stencil's button: a click or Enter executes it, a drag begins a drag, F2 renames it (when it can be edited),
    /// Delete asks to delete it and Alt+Enter shows its properties. An unavailable stencil is greyed and does not execute.
    /// </summary>
    internal class StencilButton : ModelItemLabel
    {
        /// <summary>
        /// Where drag distance is measured from; it is set on mouse down and reset each time
        /// DragBegin fires, so a long drag can raise DragBegin again after moving another drag
        /// size.
        /// </summary>
        private Point dragStart;
        private bool isAvailable = true;

        public StencilButton(Stencil stencil) : base(stencil)
        {
            this.AutoSize = true;
            this.ImageAlign = ContentAlignment.MiddleLeft;
            this.TextAlign = ContentAlignment.MiddleLeft;
            this.Padding = new Padding(20, 2, 2, 2);
            // A Label is not selectable by default; these two lines let the button take focus, so
            // Focus in OnMouseDown and the key handling work.
            this.SetStyle(ControlStyles.Selectable, true);
            this.TabStop = true;
        }

        public event EventHandler Execute;
        public event CancelEventHandler BeginEditText;
        public event EventHandler DragBegin;
        public event EventHandler DeleteStencilClick;
        public event EventHandler ShowStencilPropertiesClick;

        public bool CanEdit { get; set; }

        public bool UseMultiLineText { get; set; }

        public bool IsAvailable
        {
            get { return this.isAvailable; }
            // Enabled follows availability, which greys the text; the isAvailable checks below
            // still block Execute and dragging.
            set
            {
                this.isAvailable = value;
                this.Enabled = value;
            }
        }

        /// <summary>
        /// Does nothing unless CanEdit is set. The editor writes the new text first and only then
        /// raises BeginEditText; a handler that sets Cancel puts back the text from before editing,
        /// e.g. "Box" renamed to "Crate" and cancelled shows "Box" again.
        /// </summary>
        public void StartEditText()
        {
            if (!this.CanEdit)
                return;
            string old = this.Text;
            InPlaceEditor.Edit(this, text =>
            {
                this.Text = text;
                var e = new CancelEventArgs();
                this.BeginEditText?.Invoke(this, e);
                if (e.Cancel)
                    this.Text = old;
            });
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            this.dragStart = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Size drag = SystemInformation.DragSize;
            // Only the left button counts, and only for an available stencil; e.g. with a 4 by 4
            // drag size, down at (10,10) then a move to (15,11) gives 5 > 4, so DragBegin fires.
            if (e.Button == MouseButtons.Left && this.isAvailable &&
                (Math.Abs(e.X - this.dragStart.X) > drag.Width || Math.Abs(e.Y - this.dragStart.Y) > drag.Height))
            {
                this.dragStart = e.Location;
                this.DragBegin?.Invoke(this, EventArgs.Empty);
            }
            base.OnMouseMove(e);
        }

        protected override void OnClick(EventArgs e)
        {
            if (this.isAvailable)
                this.Execute?.Invoke(this, EventArgs.Empty);
            base.OnClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+Enter always asks for properties; plain Enter executes only an available stencil
            // and otherwise does nothing.
            if (e.KeyCode == Keys.Enter)
                (e.Alt ? this.ShowStencilPropertiesClick : this.isAvailable ? this.Execute : null)?.Invoke(this, EventArgs.Empty);
            else if (e.KeyCode == Keys.Delete)
                this.DeleteStencilClick?.Invoke(this, EventArgs.Empty);
            else if (e.KeyCode == Keys.F2)
                this.StartEditText();
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Enter is treated as an input key, so it reaches OnKeyDown instead of being taken as a
        /// dialog key; masking with KeyCode drops the modifiers, so Alt+Enter counts too.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) => (keyData & Keys.KeyCode) == Keys.Enter || base.IsInputKey(keyData);
    }
}
