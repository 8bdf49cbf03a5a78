/*
 * Lays itself out in code as a two-column table of labels and inputs, with the buttons spanning
 * the last row. Every edit of the tabs box rebuilds the selection list from the non-blank lines,
 * keeps the chosen position where it still exists and enables OK only when a tab remains. The
 * public properties read the controls live, so the caller takes them after ShowDialog returns OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Lantevex.QuataTor.App.StencilManager.StencilOptions
{
    /// <summary>
    /// Edits a tabs stencil: the file tab's text, the tabs' texts (one a line) and the tab that is selected.
    /// OK needs at least one tab.
    /// </summary>
    internal sealed class EditRibbonTabsForm : Form
    {
        private readonly TextBox fileTabBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox tabsBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
        private readonly ComboBox selectedBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

        public EditRibbonTabsForm(string fileTabText, string[] tabTexts, int selectedTabIndex)
        {
            Text = "Edit Tabs";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(320, 260);
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            // With a right-to-left flow, the first control added, Cancel, sits rightmost, and OK
            // appears to its left.
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "File tab:", AutoSize = true }, 0, 0);
            table.Controls.Add(fileTabBox, 1, 0);
            table.Controls.Add(new Label { Text = "Tabs:", AutoSize = true }, 0, 1);
            table.Controls.Add(tabsBox, 1, 1);
            table.Controls.Add(new Label { Text = "Selected tab:", AutoSize = true }, 0, 2);
            table.Controls.Add(selectedBox, 1, 2);
            table.Controls.Add(buttons, 0, 3);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            // Because the tabs box accepts Return, Enter there adds a line instead of pressing OK.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            fileTabBox.Text = fileTabText;
            tabsBox.Lines = tabTexts;
            // Passes the current position so that editing keeps it where possible. An empty list
            // has SelectedIndex -1, which FillSelectedBox clamps.
            tabsBox.TextChanged += (s, e) => FillSelectedBox(selectedBox.SelectedIndex);
            FillSelectedBox(selectedTabIndex);
        }

        public string FileTabText => fileTabBox.Text;

        /// <summary>
        /// Lines that are blank or only whitespace are dropped, but kept lines are not trimmed, so
        /// " Home" keeps its space. The indexes count non-blank lines only.
        /// </summary>
        public string[] TabTexts => tabsBox.Lines.Where(line => line.Trim().Length > 0).ToArray();

        public int SelectedTabIndex => selectedBox.SelectedIndex;

        private void FillSelectedBox(int index)
        {
            selectedBox.Items.Clear();
            selectedBox.Items.AddRange(TabTexts);
            // Clamps the index into the list: 5 with three tabs becomes 2, and -1 becomes 0. With
            // no tabs, Min(0, -1) gives -1, meaning no selection, and OK is disabled.
            selectedBox.SelectedIndex = Math.Min(Math.Max(index, 0), selectedBox.Items.Count - 1);
            okButton.Enabled = selectedBox.Items.Count > 0;
        }
    }
}
