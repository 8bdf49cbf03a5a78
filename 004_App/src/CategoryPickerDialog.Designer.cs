using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.App.UI.StencilView.Model;

partial class CategoryPickerDialog
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>

	protected override void Dispose(bool disposing)
	{
		if (disposing && (this.components != null))
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
		this.buttonFlow = new System.Windows.Forms.FlowLayoutPanel();
		this.cancelButton_ = new ComponentFactory.Krypton.Toolkit.KryptonButton();
		this.OKButton_ = new ComponentFactory.Krypton.Toolkit.KryptonButton();
		this.descriptionLabel = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
		this.sidebarCombobox = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
		this.kryptonBorderEdge2 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
		this.outerTable = new System.Windows.Forms.TableLayoutPanel();
		this.envelope = new System.Windows.Forms.TableLayoutPanel();
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
		this.kryptonPanel2.SuspendLayout();
		this.buttonFlow.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.sidebarCombobox)).BeginInit();
		this.outerTable.SuspendLayout();
		this.envelope.SuspendLayout();
		this.SuspendLayout();
		// 
		// kryptonPanel2
		// 
		this.kryptonPanel2.AutoSize = true;
		this.kryptonPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.kryptonPanel2.Controls.Add(this.buttonFlow);
		this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.kryptonPanel2.Location = new System.Drawing.Point(0, 78);
		this.kryptonPanel2.Margin = new System.Windows.Forms.Padding(0);
		this.kryptonPanel2.Name = "kryptonPanel2";
		this.kryptonPanel2.Size = new System.Drawing.Size(282, 36);
		this.kryptonPanel2.TabIndex = 12;
		// 
		// buttonFlow
		// 
		this.buttonFlow.AutoSize = true;
		this.buttonFlow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.buttonFlow.BackColor = System.Drawing.Color.Transparent;
		this.buttonFlow.Controls.Add(this.cancelButton_);
		this.buttonFlow.Controls.Add(this.OKButton_);
		this.buttonFlow.Dock = System.Windows.Forms.DockStyle.Top;
		this.buttonFlow.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
		this.buttonFlow.Location = new System.Drawing.Point(0, 0);
		this.buttonFlow.Name = "buttonFlow";
		this.buttonFlow.Padding = new System.Windows.Forms.Padding(3);
		this.buttonFlow.Size = new System.Drawing.Size(282, 36);
		this.buttonFlow.TabIndex = 5;
		// 
		// cancelButton_
		// 
		this.cancelButton_.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.cancelButton_.AutoSize = true;
		this.cancelButton_.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.cancelButton_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton_.Location = new System.Drawing.Point(216, 6);
		this.cancelButton_.Name = "cancelButton_";
		this.cancelButton_.Size = new System.Drawing.Size(57, 24);
		this.cancelButton_.StateCommon.Content.Padding = new System.Windows.Forms.Padding(6, -1, 6, -1);
		this.cancelButton_.TabIndex = 4;
		this.cancelButton_.Values.Text = "&Cancel";
		// 
		// OKButton_
		// 
		this.OKButton_.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.OKButton_.AutoSize = true;
		this.OKButton_.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.OKButton_.Location = new System.Drawing.Point(128, 6);
		this.OKButton_.Name = "OKButton_";
		this.OKButton_.Size = new System.Drawing.Size(82, 24);
		this.OKButton_.StateCommon.Content.Padding = new System.Windows.Forms.Padding(6, -1, 6, -1);
		this.OKButton_.TabIndex = 3;
		this.OKButton_.Values.Text = "&OK";
		this.OKButton_.Click += new System.EventHandler(this.onOkButton_Click);
		// 
		// descriptionLabel
		// 
		this.descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
		this.descriptionLabel.AutoSize = false;
		this.descriptionLabel.Font = new System.Drawing.Font("Tahoma", 9F);
		this.descriptionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
		this.descriptionLabel.Location = new System.Drawing.Point(10, 10);
		this.descriptionLabel.Margin = new System.Windows.Forms.Padding(10, 10, 10, 0);
		this.descriptionLabel.Name = "descriptionLabel";
		this.descriptionLabel.Size = new System.Drawing.Size(262, 36);
		this.descriptionLabel.Text = "descriptionLabel";
		// 
		// sidebarCombobox
		// 
		this.sidebarCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
		this.sidebarCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.sidebarCombobox.DropDownWidth = 260;
		this.sidebarCombobox.Location = new System.Drawing.Point(10, 46);
		this.sidebarCombobox.Margin = new System.Windows.Forms.Padding(10, 0, 10, 10);
		this.sidebarCombobox.Name = "sidebarCombobox";
		this.sidebarCombobox.Size = new System.Drawing.Size(262, 21);
		this.sidebarCombobox.TabIndex = 5;
		// 
		// kryptonBorderEdge2
		// 
		this.kryptonBorderEdge2.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.kryptonBorderEdge2.Location = new System.Drawing.Point(0, 77);
		this.kryptonBorderEdge2.Margin = new System.Windows.Forms.Padding(0);
		this.kryptonBorderEdge2.Name = "kryptonBorderEdge2";
		this.kryptonBorderEdge2.Size = new System.Drawing.Size(282, 1);
		this.kryptonBorderEdge2.Text = "kryptonBorderEdge2";
		// 
		// outerTable
		// 
		this.outerTable.AutoSize = true;
		this.outerTable.ColumnCount = 1;
		this.outerTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.outerTable.Controls.Add(this.envelope, 0, 0);
		this.outerTable.Controls.Add(this.kryptonPanel2, 0, 1);
		this.outerTable.Dock = System.Windows.Forms.DockStyle.Top;
		this.outerTable.Location = new System.Drawing.Point(0, 0);
		this.outerTable.Name = "outerTable";
		this.outerTable.RowCount = 2;
		this.outerTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.outerTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.outerTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.outerTable.Size = new System.Drawing.Size(282, 114);
		this.outerTable.TabIndex = 14;
		// 
		// envelope
		// 
		this.envelope.AutoSize = true;
		this.envelope.BackColor = System.Drawing.Color.White;
		this.envelope.ColumnCount = 1;
		this.envelope.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.envelope.Controls.Add(this.descriptionLabel, 0, 0);
		this.envelope.Controls.Add(this.sidebarCombobox, 0, 1);
		this.envelope.Controls.Add(this.kryptonBorderEdge2, 0, 2);
		this.envelope.Dock = System.Windows.Forms.DockStyle.Top;
		this.envelope.Location = new System.Drawing.Point(0, 0);
		this.envelope.Margin = new System.Windows.Forms.Padding(0);
		this.envelope.Name = "envelope";
		this.envelope.RowCount = 3;
		this.envelope.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.envelope.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.envelope.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.envelope.Size = new System.Drawing.Size(282, 78);
		this.envelope.TabIndex = 8;
		// 
		// CategoryPickerDialog
		// 
		this.AcceptButton = this.OKButton_;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.AutoSize = true;
		this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.CancelButton = this.cancelButton_;
		this.ClientSize = new System.Drawing.Size(282, 120);
		this.Controls.Add(this.outerTable);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(298, 39);
		this.Name = "HideShowSidebarsDialog";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "OK";
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
		this.kryptonPanel2.ResumeLayout(false);
		this.kryptonPanel2.PerformLayout();
		this.buttonFlow.ResumeLayout(false);
		this.buttonFlow.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.sidebarCombobox)).EndInit();
		this.outerTable.ResumeLayout(false);
		this.outerTable.PerformLayout();
		this.envelope.ResumeLayout(false);
		this.envelope.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion

	private KryptonPanel kryptonPanel2;
	private KryptonButton cancelButton_;
	private KryptonButton OKButton_;
	private KryptonWrapLabel descriptionLabel;
	private KryptonComboBox sidebarCombobox;
	private KryptonBorderEdge kryptonBorderEdge2;
	private System.Windows.Forms.FlowLayoutPanel buttonFlow;
	private System.Windows.Forms.TableLayoutPanel outerTable;
	private System.Windows.Forms.TableLayoutPanel envelope;
}
