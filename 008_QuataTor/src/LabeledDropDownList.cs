/*
 * Adapts a one-row table layout, with a label in its first cell and a combo box in its second, to
 * the drop-down interface used by extensions. The constructor checks the two cells and keeps all
 * three controls. Margin and auto-width act on the whole panel, while width, items, selection and
 * the error border act on the combo box alone. Each SelectedIndexChanged from the combo box is
 * passed on at once as SelectionChanged, with subscriber exceptions logged, and Dispose removes
 * that handler.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Utilities.Logging;

internal sealed class LabeledDropDownList : ControlBase, Lantevex.QuataTor.SmartExtension.Interface.Controls.IDropDownList
{
    #region Constructors

    public LabeledDropDownList(TableLayoutPanel control)
    {
        if (control == null)
            throw new ArgumentNullException("control");
        if (control.RowCount != 1 && control.ColumnCount != 2)
        {
            throw new ArgumentException("Invalid TableLayoutPanel. Must be exactly 2 columns and 1 row.");
        }
        // GetControlFromPosition takes column then row. The `as` cast yields null for any other
        // control type, which leads to the exception below.
        KryptonLabel label = control.GetControlFromPosition(0, 0) as KryptonLabel;
        if (label == null)
        {
            throw new ArgumentException("Invalid TableLayoutPanel.The first control must be a KryptonLabel.");
        }
        KryptonComboBox comboBox = control.GetControlFromPosition(1, 0) as KryptonComboBox;
        if (comboBox == null)
        {
            throw new ArgumentException("Invalid TableLayoutPanel.The second control must be a KryptonComboBox.");
        }

        this._layout = control;
        this._label = label;
        this._comboBox = comboBox;
        // A label with no text is hidden from the start so it shows nothing beside the combo box.
        label.Visible = label.Text != String.Empty;
        comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
    }

    #endregion //Constructors

    public event EventHandler SelectionChanged;

    public Padding Margin
    {
        get
        {
            return _layout.Margin;
        }
        set
        {
            _layout.Margin = value;
        }
    }

    public int Width
    {
        get
        {
            return _comboBox.Width;
        }

        set
        {
            // Only the combo box is resized, keeping its minimum height. The panel's own size is
            // left to the layout.
            _comboBox.MinimumSize = new Size(value, _comboBox.MinimumSize.Height);
            _comboBox.Size = _comboBox.MinimumSize;
        }
    }

    public bool AutoWidth
    {
        get
        {
            // Auto-width docks the whole panel to the top so the row spans its parent. Any other
            // dock style reads as false.
            return _layout.Dock == DockStyle.Top;
        }
        set
        {
            _layout.Dock = value ? DockStyle.Top : DockStyle.None;
        }
    }

    public IList Items
    {
        get
        {
            // This returns the combo box's own item collection, so items added or removed through
            // it change the list directly.
            return _comboBox.Items;
        }
    }

    public int SelectedIndex
    {
        get
        {
            return _comboBox.SelectedIndex;
        }
        set
        {
            _comboBox.SelectedIndex = value;
        }
    }

    public string LabelText
    {
        get
        {
            return _label.Text;
        }
        set
        {
            // The label is shown or hidden to match whether the new text is empty. AutoSize is
            // switched off and back on around the assignment so the label measures itself again
            // for the new text.
            _label.Visible = value != String.Empty;
            _label.AutoSize = false;
            _label.Text = value;
            _label.AutoSize = true;
        }
    }

    public bool HasError
    {
        get
        {
            // The error state is read back from the combo box's border colour, and Color.Empty
            // counts as no error.
            return _comboBox.StateCommon.ComboBox.Border.Color1 != Color.Empty;
        }
        set
        {
            _comboBox.StateCommon.ComboBox.Border.Color1 = value ? Color.Red : Color.Empty;
        }
    }

    public string Hint
    {
        get
        {
            return _hint;
        }
        set
        {
            _hint = value;
        }
    }

    public override void Dispose()
    {
        // Unhooking stops selection changes in the still-living combo box from reaching this
        // disposed wrapper.
        _comboBox.SelectedIndexChanged -= comboBox_SelectedIndexChanged;

        base.Dispose();
    }

    #region Event Raisers

    protected void RaiseSelectionChanged()
    {
        // Subscriber exceptions are logged and not rethrown, so a failing handler does not break
        // the combo box's event.
        if (SelectionChanged != null)
        {
            try
            {
                SelectionChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.Error("[OnSelectedIndexChanged] Respected extensions should not throw exceptions.", e);
            }
        }
    }

    #endregion //Event Raisers

    #region Control Event Handlers

    private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        RaiseSelectionChanged();
    }

    #endregion //Control Event Handlers

    private TableLayoutPanel _layout;
    private KryptonLabel _label;
    private KryptonComboBox _comboBox;
    private string _hint;
}
