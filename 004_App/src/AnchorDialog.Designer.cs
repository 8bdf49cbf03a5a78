using Lantevex.QuataTor.App.StencilManager.SmartResize;
using Properties = Lantevex.QuataTor.App.Properties;

sealed partial class AnchorDialog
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
        if (disposing && (components != null))
        {
            components.Dispose();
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
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.leftAnchorLabel = new System.Windows.Forms.Label();
        this.leftAnchorComboBox = new System.Windows.Forms.ComboBox();
        this.topAnchorComboBox = new System.Windows.Forms.ComboBox();
        this.topAnchorLabel = new System.Windows.Forms.Label();
        this.rightAnchorComboBox = new System.Windows.Forms.ComboBox();
        this.rightAnchorLabel = new System.Windows.Forms.Label();
        this.bottomAnchorComboBox = new System.Windows.Forms.ComboBox();
        this.bottomAnchorLabel = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // okButton
        // 
        this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.okButton.Location = new System.Drawing.Point(116, 120);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 8;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.onOkButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(197, 120);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 9;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler(this.onCancelButton_Click);
        // 
        // leftAnchorLabel
        // 
        this.leftAnchorLabel.AutoSize = true;
        this.leftAnchorLabel.Location = new System.Drawing.Point(12, 9);
        this.leftAnchorLabel.Name = "leftAnchorLabel";
        this.leftAnchorLabel.Size = new System.Drawing.Size(25, 13);
        this.leftAnchorLabel.TabIndex = 0;
        this.leftAnchorLabel.Text = Properties.Resources.Left;
        // 
        // leftAnchorComboBox
        // 
        this.leftAnchorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.leftAnchorComboBox.FormattingEnabled = true;
        this.leftAnchorComboBox.Items.AddRange(new object[] {
        Properties.Resources.Absolute,
        Properties.Resources.Proportional,
        Properties.Resources.Keep});
        this.leftAnchorComboBox.Location = new System.Drawing.Point(84, 6);
        this.leftAnchorComboBox.Name = "leftAnchorComboBox";
        this.leftAnchorComboBox.Size = new System.Drawing.Size(188, 21);
        this.leftAnchorComboBox.TabIndex = 1;
        // 
        // topAnchorComboBox
        // 
        this.topAnchorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.topAnchorComboBox.FormattingEnabled = true;
        this.topAnchorComboBox.Items.AddRange(new object[] {
        Properties.Resources.Absolute,
        Properties.Resources.Proportional,
        Properties.Resources.Keep});
        this.topAnchorComboBox.Location = new System.Drawing.Point(84, 33);
        this.topAnchorComboBox.Name = "topAnchorComboBox";
        this.topAnchorComboBox.Size = new System.Drawing.Size(188, 21);
        this.topAnchorComboBox.TabIndex = 3;
        // 
        // topAnchorLabel
        // 
        this.topAnchorLabel.AutoSize = true;
        this.topAnchorLabel.Location = new System.Drawing.Point(12, 36);
        this.topAnchorLabel.Name = "topAnchorLabel";
        this.topAnchorLabel.Size = new System.Drawing.Size(26, 13);
        this.topAnchorLabel.TabIndex = 2;
        this.topAnchorLabel.Text = Properties.Resources.Top;
        // 
        // rightAnchorComboBox
        // 
        this.rightAnchorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.rightAnchorComboBox.FormattingEnabled = true;
        this.rightAnchorComboBox.Items.AddRange(new object[] {
        Properties.Resources.Absolute,
        Properties.Resources.Proportional,
        Properties.Resources.Keep});
        this.rightAnchorComboBox.Location = new System.Drawing.Point(84, 60);
        this.rightAnchorComboBox.Name = "rightAnchorComboBox";
        this.rightAnchorComboBox.Size = new System.Drawing.Size(188, 21);
        this.rightAnchorComboBox.TabIndex = 5;
        // 
        // rightAnchorLabel
        // 
        this.rightAnchorLabel.AutoSize = true;
        this.rightAnchorLabel.Location = new System.Drawing.Point(12, 63);
        this.rightAnchorLabel.Name = "rightAnchorLabel";
        this.rightAnchorLabel.Size = new System.Drawing.Size(32, 13);
        this.rightAnchorLabel.TabIndex = 4;
        this.rightAnchorLabel.Text = Properties.Resources.Right;
        // 
        // bottomAnchorComboBox
        // 
        this.bottomAnchorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.bottomAnchorComboBox.FormattingEnabled = true;
        this.bottomAnchorComboBox.Items.AddRange(new object[] {
        Properties.Resources.Absolute,
        Properties.Resources.Proportional,
        Properties.Resources.Keep});
        this.bottomAnchorComboBox.Location = new System.Drawing.Point(84, 87);
        this.bottomAnchorComboBox.Name = "bottomAnchorComboBox";
        this.bottomAnchorComboBox.Size = new System.Drawing.Size(188, 21);
        this.bottomAnchorComboBox.TabIndex = 7;
        // 
        // bottomAnchorLabel
        // 
        this.bottomAnchorLabel.AutoSize = true;
        this.bottomAnchorLabel.Location = new System.Drawing.Point(12, 90);
        this.bottomAnchorLabel.Name = "bottomAnchorLabel";
        this.bottomAnchorLabel.Size = new System.Drawing.Size(40, 13);
        this.bottomAnchorLabel.TabIndex = 6;
        this.bottomAnchorLabel.Text = Properties.Resources.Bottom;
        // 
        // AnchorDialog
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(284, 155);
        this.Controls.Add(this.bottomAnchorComboBox);
        this.Controls.Add(this.bottomAnchorLabel);
        this.Controls.Add(this.rightAnchorComboBox);
        this.Controls.Add(this.rightAnchorLabel);
        this.Controls.Add(this.topAnchorComboBox);
        this.Controls.Add(this.topAnchorLabel);
        this.Controls.Add(this.leftAnchorComboBox);
        this.Controls.Add(this.leftAnchorLabel);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "UserAnchorEditForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = Properties.Resources.CornerControl;
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Label leftAnchorLabel;
    private System.Windows.Forms.ComboBox leftAnchorComboBox;
    private System.Windows.Forms.ComboBox topAnchorComboBox;
    private System.Windows.Forms.Label topAnchorLabel;
    private System.Windows.Forms.ComboBox rightAnchorComboBox;
    private System.Windows.Forms.Label rightAnchorLabel;
    private System.Windows.Forms.ComboBox bottomAnchorComboBox;
    private System.Windows.Forms.Label bottomAnchorLabel;
}
