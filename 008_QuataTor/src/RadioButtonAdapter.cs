/*
 * Exposes a KryptonRadioButton through the adapter interfaces, passing Margin, Text and Checked
 * straight to it and re-raising its CheckedChanged with the adapter as sender.
 */
using System;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;

internal sealed class RadioButtonAdapter : ControlBase, IDisposable, IControl, IRadioButton
{
  private readonly KryptonRadioButton radioButton;

  public RadioButtonAdapter(KryptonRadioButton radioButton)
  {
    if (radioButton == null)
    {
      throw new ArgumentNullException("radioButton");
    }

    this.radioButton = radioButton;
    radioButton.CheckedChanged += this.RadioButtonCheckedChanged;
  }

  public event EventHandler CheckedChanged;

  public Padding Margin
  {
    get { return this.radioButton.Margin; }
    set { this.radioButton.Margin = value; }
  }

  public string Text
  {
    get { return this.radioButton.Text; }
    set { this.radioButton.Text = value; }
  }

  public bool Checked
  {
    get { return this.radioButton.Checked; }
    set { this.radioButton.Checked = value; }
  }

  /// <summary>
  /// A handler's exception is logged and swallowed, so it does not escape into the radio button's
  /// own event. With several handlers, one that throws stops those after it from running.
  /// </summary>
  protected void OnCheckedChanged()
  {
    if (this.CheckedChanged != null)
    {
      try
      {
        this.CheckedChanged(this, EventArgs.Empty);
      }
      catch (Exception e)
      {
        Logger.Error("CheckedChanged handler failed.", e);
      }
    }
  }

  private void RadioButtonCheckedChanged(object sender, EventArgs e)
  {
    this.OnCheckedChanged();
  }
}
