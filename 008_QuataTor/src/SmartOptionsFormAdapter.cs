/*
 * Exposes a SmartOptionsForm to code in another application domain through .NET remoting. Each Add
 * method passes its arguments to the wrapped form and returns the control the form creates.
 * Dispose only disconnects this object from remoting and leaves the form as it is.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.SmartExtension.Interface;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;
using Lantevex.QuataTor.UI.SmartExtension.SmartOptions;

[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "The form isn't disposable.")]
internal sealed class SmartOptionsFormAdapter : MarshalByRefObject, IDisposable, ISmartOptionsForm
{
	private SmartOptionsForm ourForm;
	
	public SmartOptionsFormAdapter(SmartOptionsForm smartOptionsForm)
	{
		// A null form is rejected at construction, so every forwarding call has a form to use.
		if (smartOptionsForm == null)
		{
			throw new ArgumentNullException(Strings.InvalidExtensionData);
		}
		
		this.ourForm = smartOptionsForm;
	}
	
	/// <summary>
	/// Returning null gives this remoting object an unlimited lease, so it stays reachable until
	/// Dispose disconnects it.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		return null;
	}
	
	public ILabel AddLabel(string localizableText)
	{
		return this.ourForm.AddLabel(localizableText);
	}
	
	public ITextBox AddTextBox(string localizableText, string text)
	{
		return this.ourForm.AddTextBox(localizableText, text);
	}
	
	public ITextArea AddTextArea(string localizableText, int height)
	{
		return this.ourForm.AddTextArea(localizableText, height);
	}
	
	public IDropDownList AddDropDownList()
	{
		return this.ourForm.AddDropDownList();
	}
	
	public ICheckBox AddCheckBox(string localizableText)
	{
		return this.ourForm.AddCheckBox(localizableText);
	}
	
	public IRadioButtonGroup AddRadioButtonGroup()
	{
		return this.ourForm.AddRadioButtonGroup();
	}
	
	public void Dispose()
	{
		RemotingServices.Disconnect(this);
	}
}
