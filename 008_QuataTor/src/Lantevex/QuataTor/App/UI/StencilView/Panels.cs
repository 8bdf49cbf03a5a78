namespace Lantevex.QuataTor.App.UI.StencilView
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The stencil view's scrolling area; the categories stack in categoriesContainer.</summary>
    public class ScrollablePanel : Panel
    {
        internal readonly FlowLayoutPanel categoriesContainer = new BorderedPanel { BorderColor = Color.Empty };

        public ScrollablePanel()
        {
            this.AutoScroll = true;
            this.Controls.Add(this.categoriesContainer);
        }
    }

    /// <summary>A top-down stack of controls with a thin border; a category's panel carries the category in Tag.</summary>
    public class BorderedPanel : FlowLayoutPanel
    {
        public BorderedPanel()
        {
            this.FlowDirection = FlowDirection.TopDown;
            this.WrapContents = false;
            this.AutoSize = true;
        }

        public Color BorderColor { get; set; } = SystemColors.ControlDark;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.BorderColor != Color.Empty)
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, this.BorderColor, ButtonBorderStyle.Solid);
        }
    }

    /// <summary>A label that shows a stencil.</summary>
    public class ModelItemLabel : Label
    {
        public ModelItemLabel(Stencil stencil)
        {
            this.Stencil = stencil;
        }

        public Stencil Stencil { get; }
    }

    /// <summary>Edits a text in place: a box inside the control, committed with Enter or on leaving, dropped with Esc.</summary>
    internal static class InPlaceEditor
    {
        internal static void Edit(Control over, Action<string> commit)
        {
            var box = new TextBox { Text = over.Text, Dock = DockStyle.Fill };
            bool done = false;
            Action<bool> end = accept =>
            {
                if (done)
                    return;
                done = true;
                over.Controls.Remove(box);
                if (accept)
                    commit(box.Text);
                box.Dispose();
            };
            box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) end(e.KeyCode == Keys.Enter); };
            box.Leave += (s, e) => end(true);
            over.Controls.Add(box);
            box.Focus();
        }
    }
}
