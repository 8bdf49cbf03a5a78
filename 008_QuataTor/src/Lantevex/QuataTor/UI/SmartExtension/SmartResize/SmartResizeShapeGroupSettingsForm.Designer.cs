using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace Lantevex.QuataTor.UI.SmartExtension.SmartResize
{
    public partial class SmartResizeShapeGroupSettingsForm : AutoSizeForm
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlTransparent = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tlpMain = new ButtonTablePanel();
            this.grpSmartResize = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
            this.tblSmartResize = new ButtonTablePanel();
            this.numMinHeight = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblMinHeight = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblMinWidth = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.numMinWidth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.cbEnableSmartResize = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.pnlButtons = new FlowLayoutPanel();
            this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pnlMinWidth = new System.Windows.Forms.Panel();
            this.pnlMinHeight = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTransparent)).BeginInit();
            this.pnlTransparent.SuspendLayout();
            this.tlpMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpSmartResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpSmartResize.Panel)).BeginInit();
            this.grpSmartResize.Panel.SuspendLayout();
            this.grpSmartResize.SuspendLayout();
            this.tblSmartResize.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.pnlMinWidth.SuspendLayout();
            this.pnlMinHeight.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTransparent
            // 
            this.pnlTransparent.AutoSize = true;
            this.pnlTransparent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTransparent.Controls.Add(this.tlpMain);
            this.pnlTransparent.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTransparent.Location = new System.Drawing.Point(0, 0);
            this.pnlTransparent.Name = "pnlTransparent";
            this.pnlTransparent.Padding = new System.Windows.Forms.Padding(9);
            this.pnlTransparent.Size = new System.Drawing.Size(264, 150);
            this.pnlTransparent.TabIndex = 1;
            // 
            // tlpMain
            // 
            this.tlpMain.AutoSize = true;
            this.tlpMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpMain.BackColor = System.Drawing.Color.Transparent;
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.grpSmartResize, 0, 0);
            this.tlpMain.Controls.Add(this.pnlButtons, 0, 1);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpMain.Location = new System.Drawing.Point(9, 9);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 2;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.Size = new System.Drawing.Size(246, 132);
            this.tlpMain.TabIndex = 0;
            // 
            // grpSmartResize
            // 
            this.grpSmartResize.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpSmartResize.AutoSize = true;
            this.grpSmartResize.Location = new System.Drawing.Point(3, 3);
            this.grpSmartResize.Name = "grpSmartResize";
            // 
            // grpSmartResize.Panel
            // 
            this.grpSmartResize.Panel.Controls.Add(this.tblSmartResize);
            this.grpSmartResize.Size = new System.Drawing.Size(240, 90);
            this.grpSmartResize.TabIndex = 0;
            // 
            // tblSmartResize
            // 
            this.tblSmartResize.AutoSize = true;
            this.tblSmartResize.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblSmartResize.BackColor = System.Drawing.Color.Transparent;
            this.tblSmartResize.ColumnCount = 2;
            this.tblSmartResize.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSmartResize.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblSmartResize.Controls.Add(this.lblMinHeight, 0, 2);
            this.tblSmartResize.Controls.Add(this.lblMinWidth, 0, 1);
            this.tblSmartResize.Controls.Add(this.cbEnableSmartResize, 0, 0);
            this.tblSmartResize.Controls.Add(this.pnlMinWidth, 1, 1);
            this.tblSmartResize.Controls.Add(this.pnlMinHeight, 1, 2);
            this.tblSmartResize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblSmartResize.Location = new System.Drawing.Point(0, 0);
            this.tblSmartResize.Name = "tblSmartResize";
            this.tblSmartResize.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.tblSmartResize.RowCount = 3;
            this.tblSmartResize.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblSmartResize.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblSmartResize.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblSmartResize.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblSmartResize.Size = new System.Drawing.Size(238, 88);
            this.tblSmartResize.TabIndex = 0;
            // 
            // numMinHeight
            // 
            this.numMinHeight.Dock = System.Windows.Forms.DockStyle.Top;
            this.numMinHeight.Location = new System.Drawing.Point(0, 0);
            this.numMinHeight.Margin = new System.Windows.Forms.Padding(0);
            this.numMinHeight.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numMinHeight.Name = "numMinHeight";
            this.numMinHeight.Size = new System.Drawing.Size(114, 22);
            this.numMinHeight.TabIndex = 16;
            this.numMinHeight.Enter += NumericUpDown_Enter;
            // 
            // lblMinHeight
            // 
            this.lblMinHeight.Location = new System.Drawing.Point(6, 60);
            this.lblMinHeight.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.lblMinHeight.Name = "lblMinHeight";
            this.lblMinHeight.Size = new System.Drawing.Size(106, 20);
            this.lblMinHeight.TabIndex = 15;
            this.lblMinHeight.Values.Text = "Minimum height:";
            // 
            //lblMinWidth
            // 
            this.lblMinWidth.Location = new System.Drawing.Point(6, 32);
            this.lblMinWidth.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.lblMinWidth.Name = "lblMinWidth";
            this.lblMinWidth.Size = new System.Drawing.Size(102, 20);
            this.lblMinWidth.TabIndex = 13;
            this.lblMinWidth.Values.Text = "Minimum width:";
            // 
            // numMinWidth
            // 
            this.numMinWidth.Dock = System.Windows.Forms.DockStyle.Top;
            this.numMinWidth.Location = new System.Drawing.Point(0, 0);
            this.numMinWidth.Margin = new System.Windows.Forms.Padding(0);
            this.numMinWidth.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numMinWidth.Name = "numMinWidth";
            this.numMinWidth.Size = new System.Drawing.Size(114, 22);
            this.numMinWidth.TabIndex = 14;
            this.numMinWidth.Enter += NumericUpDown_Enter;
            // 
            // cbEnableSmartResize
            // 
            this.tblSmartResize.SetColumnSpan(this.cbEnableSmartResize, 2);
            this.cbEnableSmartResize.Location = new System.Drawing.Point(9, 6);
            this.cbEnableSmartResize.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.cbEnableSmartResize.Name = "cbEnableSmartResize";
            this.cbEnableSmartResize.Size = new System.Drawing.Size(129, 20);
            this.cbEnableSmartResize.TabIndex = 17;
            this.cbEnableSmartResize.Values.Text = "Enable Smart Resize";
            // 
            // pnlButtons
            // 
            this.pnlButtons.AutoSize = true;
            this.pnlButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlButtons.Controls.Add(this.btCancel);
            this.pnlButtons.Controls.Add(this.btOk);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.pnlButtons.Location = new System.Drawing.Point(3, 99);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(240, 30);
            this.pnlButtons.TabIndex = 1;
            this.pnlButtons.WrapContents = false;
            // 
            // btnCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btCancel.AutoSize = true;
            this.btCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(180, 3);
            this.btCancel.Name = "btnCancel";
            this.btCancel.Size = new System.Drawing.Size(57, 24);
            this.btCancel.StateCommon.Content.Padding = new System.Windows.Forms.Padding(6, -1, 6, -1);
            this.btCancel.TabIndex = 54;
            this.btCancel.Values.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btOk.AutoSize = true;
            this.btOk.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btOk.Location = new System.Drawing.Point(137, 3);
            this.btOk.Name = "btnOK";
            this.btOk.Size = new System.Drawing.Size(37, 24);
            this.btOk.StateCommon.Content.Padding = new System.Windows.Forms.Padding(6, -1, 6, -1);
            this.btOk.TabIndex = 53;
            this.btOk.Values.Text = "OK";
            this.btOk.Click += ((object sender, EventArgs e) => this.DialogResult = System.Windows.Forms.DialogResult.OK);
            // 
            // pnlMinWidth
            // 
            this.pnlMinWidth.AutoSize = true;
            this.pnlMinWidth.Controls.Add(this.numMinWidth);
            this.pnlMinWidth.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMinWidth.Location = new System.Drawing.Point(121, 32);
            this.pnlMinWidth.Name = "pnlMinWidth";
            this.pnlMinWidth.Size = new System.Drawing.Size(114, 22);
            this.pnlMinWidth.TabIndex = 14;
            // 
            // pnlMinHeight
            // 
            this.pnlMinHeight.AutoSize = true;
            this.pnlMinHeight.Controls.Add(this.numMinHeight);
            this.pnlMinHeight.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMinHeight.Location = new System.Drawing.Point(121, 60);
            this.pnlMinHeight.Name = "pnlMinHeight";
            this.pnlMinHeight.Size = new System.Drawing.Size(114, 22);
            this.pnlMinHeight.TabIndex = 16;

            // 
            // SmartResizeShapeGroupSettingsForm
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(264, 160);
            this.Controls.Add(this.pnlTransparent);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(280, 39);
            this.Name = "SmartResizeShapeGroupSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Smart resize shape group settings";
            ((System.ComponentModel.ISupportInitialize)(this.pnlTransparent)).EndInit();
            this.pnlTransparent.ResumeLayout(false);
            this.pnlTransparent.PerformLayout();
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpSmartResize.Panel)).EndInit();
            this.grpSmartResize.Panel.ResumeLayout(false);
            this.grpSmartResize.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpSmartResize)).EndInit();
            this.grpSmartResize.ResumeLayout(false);
            this.tblSmartResize.ResumeLayout(false);
            this.tblSmartResize.PerformLayout();
            
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.pnlMinWidth.ResumeLayout(false);
            this.pnlMinHeight.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTransparent;
        private ButtonTablePanel tlpMain;
        private ComponentFactory.Krypton.Toolkit.KryptonGroup grpSmartResize;
        private ButtonTablePanel tblSmartResize;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown numMinWidth;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblMinHeight;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblMinWidth;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown numMinHeight;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbEnableSmartResize;
        private FlowLayoutPanel pnlButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btOk;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btCancel;
        private System.Windows.Forms.Panel pnlMinWidth;
        private System.Windows.Forms.Panel pnlMinHeight;

        #endregion
    }
}
