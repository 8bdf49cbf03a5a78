using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;

/// <summary>
/// Represents a labelled Krypton text box hosted in a table layout panel.
/// </summary>
internal sealed class LabeledTextBox : ControlBase, IDisposable, IControl, ITextBox {
    #region Members
    private TableLayoutPanel base_layout_panel;
    private KryptonLabel base_lbl;
    private KryptonTextBox base_txt;
    private Timer base_timer;
    private string hint;
    #endregion

    /// <summary>
    /// Initializes new instance of LabeledTextBox.
    /// </summary>
    /// <param name="layoutPanel">Parent layout panel of our base componenets.</param>
    public LabeledTextBox(TableLayoutPanel layoutPanel) {
        if (layoutPanel == null)
        {
            throw new ArgumentNullException(nameof(layoutPanel));
        }

        // Only a panel that is neither one row nor two columns is rejected; the cell lookups below
        // still require a label at (0,0) and a text box at (1,0).
        if (layoutPanel.RowCount != 1 && layoutPanel.ColumnCount != 2)
        {
            throw new ArgumentException("Layout panel must be made up of 1 row and 2 columns.");
        }

        KryptonLabel label = layoutPanel.GetControlFromPosition(0, 0) as KryptonLabel;
        if (label == null)
        {
            throw new ArgumentException("Label is not found in layout panel.");
        }

        KryptonTextBox textBox = layoutPanel.GetControlFromPosition(1, 0) as KryptonTextBox;
        if (textBox == null)
        {
            throw new ArgumentException("TextBox is not found in layout panel.");
        }

        this.base_layout_panel = layoutPanel;
        this.base_lbl = label;
        this.base_txt = textBox;
        // The label is hidden when its design-time text is empty, so the text box keeps the row to
        // itself.
        base_lbl.Visible = base_lbl.Text != string.Empty;

        // Edits are reported 300 ms after the last keystroke, so a burst of typing raises
        // TextChanged once instead of per character.
        base_timer = new Timer {
            Interval = 300
        };
        // The timer is stopped before raising so one pause yields exactly one event; the next edit
        // restarts it.
        base_timer.Tick += (sender, args) => {
            base_timer.Stop();
            RaiseTextChanged();
        };

        textBox.TextChanged += OnTextBoxChanged;
    }

    /// <summary>
    /// Occurs when Text property is changed.
    /// </summary>
    public event EventHandler TextChanged;

    /// <summary>
    /// Gets or sets the space between controls.
    /// </summary>
    public Padding Margin {
        get => this.base_layout_panel.Margin;
        set => this.base_layout_panel.Margin = value;
    }

    /// <summary>
    /// Gets or sets the text associated with this field.
    /// </summary>
    public string Text
    {
        get => this.base_txt.Text;
        set => this.base_txt.Text = value;
    }

    /// <summary>
    /// Gets or sets width of text box field.
    /// </summary>
    public int Width {
        get => this.base_txt.Width;
        set {
            // Width is enforced through MinimumSize so the layout panel cannot shrink the box
            // below the requested width; height is kept as it was.
            this.base_txt.MinimumSize = new System.Drawing.Size(value, this.base_txt.MinimumSize.Height);
            this.base_txt.Size = this.base_txt.MinimumSize;
        }
    }

    /// <summary>
    /// Gets or sets whether to resize Control to always fit parent's width.
    /// </summary>
    public bool AutoWidth {
        get => this.base_layout_panel.Dock == DockStyle.Top;
        // Docking to the top makes the panel follow the parent's width; turning it off leaves the
        // panel at its current size.
        set => this.base_layout_panel.Dock = value ? DockStyle.Top : DockStyle.None;
    }

    /// <summary>
    /// Gets or sets text of label which is a field name.
    /// </summary>
    public string LabelText
    {
        get => this.base_lbl.Text;
        set {
            // An empty label is hidden rather than left taking space in the first column.
            this.base_lbl.Visible = value != string.Empty;
            // Toggling AutoSize off and on forces the label to be measured again for the new text.
            this.base_lbl.AutoSize = false;
            this.base_lbl.Text = value;
            this.base_lbl.AutoSize = true;
        }
    }

    /// <summary>
    /// Gets or sets max length of text box  input.
    /// </summary>
    public int MaxLength {
        get => this.base_txt.MaxLength;
        set => this.base_txt.MaxLength = value;
    }

    /// <summary>
    /// Gets or sets whether the field is in error state, shown by a red border.
    /// </summary>
    public bool HasError {
        // Error state is read back from the border colour, so any non-empty colour set elsewhere
        // also counts as an error.
        get => this.base_txt.StateCommon.Border.Color1 != System.Drawing.Color.Empty;
        set => this.base_txt.StateCommon.Border.Color1 = value ? System.Drawing.Color.Red : default;
    }

    /// <summary>
    /// Gets or sets text box hint.
    /// </summary>
    public string Hint {
        get => this.hint;
        set {
            this.hint = value;
        }
    }

    public override void Dispose() {
        // Unhooked first so an edit during teardown cannot restart a timer that is about to be
        // disposed.
        this.base_txt.TextChanged -= OnTextBoxChanged;

        if (base_timer != null)
        {
            this.base_timer.Dispose();
            this.base_timer = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Raises the <see cref="E:TextChanged" /> event.
    /// </summary>
    protected void RaiseTextChanged() {
        if (TextChanged != null)
        {
            try
            {
                // Handler exceptions are logged and swallowed because this runs from a timer tick,
                // where nothing upstream could handle them.
                TextChanged(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Unhandled exception occured while executing TextChanged event.", ex);
            }
        }
    }

    /// <summary>
    /// Restarts timer to postpone event triggering until user pauses between keystrokes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnTextBoxChanged(object sender, EventArgs e) {
        // Stop then Start restarts the full 300 ms wait on every edit.
        base_timer.Stop();
        base_timer.Start();
    }
}
