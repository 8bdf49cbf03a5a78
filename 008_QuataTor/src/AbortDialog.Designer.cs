using System;
using System.ComponentModel;
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;
using System.Windows.Forms;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;

sealed partial class AbortDialog
{
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true to release both managed and the unmanaged code, false to release only unmanaged code.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Designed Code

    private void InitializeComponent()
    {
        this.m_pnlMain = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
        this.m_tlMain = new ButtonTablePanel();
        this.m_btnAbort = new ComponentFactory.Krypton.Toolkit.KryptonButton();
        this.m_lblText = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
        ((System.ComponentModel.ISupportInitialize)(this.m_pnlMain)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.m_pnlMain.Panel)).BeginInit();
        this.m_pnlMain.Panel.SuspendLayout();
        this.m_pnlMain.SuspendLayout();
        this.m_tlMain.SuspendLayout();
        this.SuspendLayout();
        // 
        // m_pnlMain
        // 
        this.m_pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_pnlMain.Location = new System.Drawing.Point(0, 0);
        this.m_pnlMain.Name = "m_pnlMain";
        this.m_pnlMain.Panel.Controls.Add(this.m_tlMain);
        this.m_pnlMain.Size = new System.Drawing.Size(265, 50);
        this.m_pnlMain.TabIndex = 0;
        // 
        // m_tlMain
        // 
        this.m_tlMain.BackColor = System.Drawing.Color.Transparent;
        this.m_tlMain.ColumnCount = 2;
        this.m_tlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.m_tlMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.m_tlMain.Controls.Add(this.m_btnAbort, 1, 0);
        this.m_tlMain.Controls.Add(this.m_lblText, 0, 0);
        this.m_tlMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_tlMain.Location = new System.Drawing.Point(0, 0);
        this.m_tlMain.Name = "m_tlMain";
        this.m_tlMain.RowCount = 1;
        this.m_tlMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.m_tlMain.Size = new System.Drawing.Size(263, 48);
        this.m_tlMain.TabIndex = 0;
        // 
        // m_btnAbort
        // 
        this.m_btnAbort.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.m_btnAbort.AutoSize = true;
        this.m_btnAbort.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.m_btnAbort.Location = new System.Drawing.Point(219, 12);
        this.m_btnAbort.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
        this.m_btnAbort.Name = "m_btnAbort";
        this.m_btnAbort.Size = new System.Drawing.Size(41, 24);
        this.m_btnAbort.TabIndex = 16;
        this.m_btnAbort.Values.Text = "Abort";
        this.m_btnAbort.Click += new System.EventHandler(this.m_btnAbort_Click);
        // 
        // m_lblText
        // 
        this.m_lblText.AutoEllipsis = true;
        this.m_lblText.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_lblText.Font = new System.Drawing.Font("Segoe UI", 9F);
        this.m_lblText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
        this.m_lblText.Location = new System.Drawing.Point(3, 0);
        this.m_lblText.Name = "m_lblText";
        this.m_lblText.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
        this.m_lblText.Size = new System.Drawing.Size(213, 48);
        this.m_lblText.Text = "   ...";
        this.m_lblText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // ProgressForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(265, 50);
        this.ControlBox = false;
        this.Controls.Add(this.m_pnlMain);
        this.Cursor = System.Windows.Forms.Cursors.AppStarting;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ProgressForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "  ";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressForm_FormClosing);
        ((System.ComponentModel.ISupportInitialize)(this.m_pnlMain.Panel)).EndInit();
        this.m_pnlMain.Panel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.m_pnlMain)).EndInit();
        this.m_pnlMain.ResumeLayout(false);
        this.m_tlMain.ResumeLayout(false);
        this.m_tlMain.PerformLayout();
        this.ResumeLayout(false);

    }

    #endregion

    #region Localized Strings

    /// <summary>
    /// Sets the caption text for this control
    /// </summary>
    private void AssignLocalizedStrings()
    {
        this.m_btnAbort.Text = Strings.AbortButton;
    }

    #endregion

    #region Windows Form Designer generated code
    
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private KryptonGroup m_pnlMain;
    private ButtonTablePanel m_tlMain;
    private KryptonButton m_btnAbort;
    private KryptonWrapLabel m_lblText;

    
    #endregion
}
