using System;
using System.Windows.Forms;

using Lantevex.QuataTor.App.StencilManager.SmartResize;



/// <summary>
/// This class implements a dialog for editing user anchor properties.
/// </summary>
sealed partial class AnchorDialog
	: Form
{
	/// <summary>
	/// Constructs a new instance.
	/// </summary>
	public AnchorDialog()
	{
		// The combo boxes must exist before their default selections are set below.
		this.InitializeComponent();

		// Index 1 selects the second item, Proportional, so each edge starts out proportional
		// unless a caller sets it.
		this.leftAnchorComboBox.SelectedIndex = 1;
		this.topAnchorComboBox.SelectedIndex = 1;
		this.rightAnchorComboBox.SelectedIndex = 1;
		this.bottomAnchorComboBox.SelectedIndex = 1;
	}

	/// <summary>
	/// Gets or sets the top anchor type.
	/// </summary>
	public AnchorType TopAnchor
	{
		// The selected index is cast straight to AnchorType, so the combo item order Absolute,
		// Proportional, Keep must match the enum's numeric values.
		get { return (AnchorType)this.topAnchorComboBox.SelectedIndex; }
		// A value outside the three item indexes makes the combo box throw
		// ArgumentOutOfRangeException.
		set { this.topAnchorComboBox.SelectedIndex = (int)value; }
	}

	/// <summary>
	/// Gets or sets the right anchor type.
	/// </summary>
	public AnchorType RightAnchor
	{
		get { return (AnchorType)this.rightAnchorComboBox.SelectedIndex; }
		set { this.rightAnchorComboBox.SelectedIndex = (int)value; }
	}

	/// <summary>
	/// Gets or sets the bottom anchor type.
	/// </summary>
	public AnchorType BottomAnchor
	{
		get { return (AnchorType)this.bottomAnchorComboBox.SelectedIndex; }
		set { this.bottomAnchorComboBox.SelectedIndex = (int)value; }
	}

	/// <summary>
	/// Gets or sets the left anchor type.
	/// </summary>
	public AnchorType LeftAnchor
	{
		get { return (AnchorType)this.leftAnchorComboBox.SelectedIndex; }
		set { this.leftAnchorComboBox.SelectedIndex = (int)value; }
	}

	/// <summary>
	/// Setting DialogResult closes the dialog when it is shown modally.
	/// </summary>
	void onOkButton_Click(object sender, EventArgs e)
	{
		this.DialogResult = DialogResult.OK;
	}

	void onCancelButton_Click(object sender, EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
	}
}
