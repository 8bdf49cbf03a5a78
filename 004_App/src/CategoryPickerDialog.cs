/*
 * Shows a drop-down of stencil categories and returns the user's pick. The caller fills
 * Categories, then may preselect with SelectedCategory, and after an OK result reads
 * SelectedCategory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lantevex.QuataTor.App.UI.StencilView.Model;

/// <summary>
/// This class implements a dialog for choosing a stencil category.
/// </summary>
sealed partial class CategoryPickerDialog : Form
{
	#region Constructor

	/// <summary>
	/// Constructs a new instance.
	/// </summary>

	public CategoryPickerDialog()
	{
		this.InitializeComponent();
	}

	#endregion

	#region Interface

	public IStencilCategory[] Categories
	{
		get
		{
			// Builds a fresh array on each read, so editing it does not change the list.
			List<IStencilCategory> categories = new List<IStencilCategory>(
				this.sidebarCombobox.Items.Cast<IStencilCategory>());
			return categories.ToArray();
		}
		set
		{
			// Clearing also drops the selection, so set SelectedCategory after this. A null value
			// leaves the list empty.
			this.sidebarCombobox.Items.Clear();

			if (value != null)
			{
				this.sidebarCombobox.Items.AddRange(value);
			}
		}
	}

	public IStencilCategory SelectedCategory
	{
		// Null when nothing is selected.
		get { return this.sidebarCombobox.SelectedItem as IStencilCategory; }
		set { this.sidebarCombobox.SelectedItem = value; }
	}

	#endregion

	#region UI Events

	void onOkButton_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = DialogResult.OK;
	}

	#endregion
}
