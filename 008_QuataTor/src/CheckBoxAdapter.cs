/*
 * Wraps a KryptonCheckBox so callers see it only through ICheckBox. Margin, Text and Checked read
 * and write the wrapped control directly. The adapter subscribes to the control's CheckedChanged
 * in the constructor and raises its own CheckedChanged, with itself as sender. Dispose removes
 * that subscription before the base disposal runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Resources;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;

[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
internal sealed class CheckBoxAdapter : ControlBase, IDisposable, ICheckBox, IControl
{
    private readonly KryptonCheckBox kryptonCheckBox;

    public CheckBoxAdapter(KryptonCheckBox kryptonCheckBox)
    {
        if (kryptonCheckBox == null)
            throw new ArgumentNullException(StringResources.KryptonCheckBoxWrapper_KryptonCheckBoxWrapper_kryptonCheckBox_should_not_be_null_);

        this.kryptonCheckBox = kryptonCheckBox;
        // This subscription is the only link that forwards check changes, and Dispose removes it
        // again.
        kryptonCheckBox.CheckedChanged += kryptonCheckBox_CheckedChanged;
    }

    public event EventHandler CheckedChanged;

    public Padding Margin
    {
        get
        {
            return kryptonCheckBox.Margin;
        }
        set
        {
            kryptonCheckBox.Margin = value;
        }
    }

    public string Text
    {
        get
        {
            return kryptonCheckBox.Text;
        }
        set
        {
            kryptonCheckBox.Text = value;
        }
    }

    public bool Checked
    {
        get
        {
            return kryptonCheckBox.Checked;
        }
        set
        {
            kryptonCheckBox.Checked = value;
        }
    }

    public override void Dispose()
    {
        kryptonCheckBox.CheckedChanged -= kryptonCheckBox_CheckedChanged;
        base.Dispose();
    }

    protected void OnCheckedChanged()
    {
        if (CheckedChanged != null)
        {
            try
            {
                // Subscribers receive the adapter as sender, not the Krypton control. This lets
                // them cast it back to ICheckBox.
                CheckedChanged(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // An exception from any subscriber is logged and swallowed, so it never escapes
                // into the control's event. Handlers after the failing one in the invocation list
                // are not called.
                Logger.Error(StringResources.KryptonCheckBoxWrapper_OnCheckedChanged_An_error_occurred_in_one_or_more_UI_plugins_, ex);
            }
        }
    }


    private void kryptonCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        OnCheckedChanged();
    }
}
