using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;

/// <summary>
/// Base of the option controls handed to a smart extension across the remoting boundary: it lives until
/// disposed, and disposing disconnects it.
/// </summary>
internal abstract class ControlBase : MarshalByRefObject, IDisposable
{
    public override object InitializeLifetimeService()
    {
        return null;
    }

    public virtual void Dispose()
    {
        System.Runtime.Remoting.RemotingServices.Disconnect(this);
    }
}

/// <summary>
/// A column of radio buttons that form one choice.
/// </summary>
internal sealed class RadioButtonGroupWrapper : ControlBase, IRadioButtonGroup
{
    private readonly TableLayoutPanel layout;

    public RadioButtonGroupWrapper(TableLayoutPanel layout)
    {
        if (layout == null)
            throw new ArgumentNullException("layout");
        this.layout = layout;
    }

    public Padding Margin
    {
        get { return layout.Margin; }
        set { layout.Margin = value; }
    }

    public IRadioButton AddRadioButton(string text)
    {
        KryptonRadioButton radioButton = new KryptonRadioButton();
        radioButton.Text = text;
        radioButton.AutoSize = true;
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(radioButton, 0, layout.RowStyles.Count - 1);
        return new RadioButtonAdapter(radioButton);
    }
}
