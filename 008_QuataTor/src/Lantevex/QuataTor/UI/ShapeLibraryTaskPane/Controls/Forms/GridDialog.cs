/*
 * The constructor builds a fixed, auto-sizing form with a two-column Grid filling it and a button
 * bar docked at the bottom. OK and Cancel carry DialogResults, and AcceptButton and CancelButton
 * bind them to Enter and Esc. A click on either closes a modal dialog unless a subclass changes
 * the result, as AddUserForm does with OK. Subclasses call AddRow from their constructors to
 * append rows in order; Grid and OkButton are protected for that.
 */
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Localization;

namespace Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms
{
    /// <summary>
    /// A fixed dialog with labelled rows above its OK and Cancel buttons.
    /// </summary>
    internal class GridDialog : Form
    {
        protected readonly ButtonTablePanel Grid = new ButtonTablePanel();
        protected readonly KryptonButton OkButton = new KryptonButton();
        private readonly KryptonButton cancelButton = new KryptonButton();

        public GridDialog(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            // With AutoSize, the form grows and shrinks to fit its rows and buttons, and the user
            // cannot resize it.
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(8);

            Grid.ColumnCount = 2;
            Grid.AutoSize = true;
            Grid.Dock = DockStyle.Fill;
            OkButton.Text = Strings.OkButton;
            OkButton.DialogResult = DialogResult.OK;
            cancelButton.Text = Strings.CancelButton;
            cancelButton.DialogResult = DialogResult.Cancel;
            AcceptButton = OkButton;
            CancelButton = cancelButton;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            // Right-to-left flow puts Cancel, added first, at the right edge with OK to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(OkButton);
            // The Fill-docked grid is added before the bottom-docked button bar, so the bar takes
            // its height first and the grid fills the rest.
            Controls.Add(Grid);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Adds a row; a row without a label spans both columns.
        /// </summary>
        protected void AddRow(string label, Control control)
        {
            // The post-increment returns the old count as the new row's index. With three rows
            // present, the control goes to row 3 and RowCount becomes 4.
            int row = Grid.RowCount++;
            // Every row control is 240 pixels wide, which sets the dialog's width together with
            // the caption column.
            control.Width = 240;
            if (label == null)
            {
                Grid.Controls.Add(control, 0, row);
                Grid.SetColumnSpan(control, 2);
                return;
            }
            KryptonLabel caption = new KryptonLabel();
            caption.Text = label;
            caption.Anchor = AnchorStyles.Left;
            Grid.Controls.Add(caption, 0, row);
            Grid.Controls.Add(control, 1, row);
        }
    }
}
