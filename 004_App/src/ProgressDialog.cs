/*
 * Shows a small fixed-size window with a progress bar above a one-line status message, titled by
 * the constructor argument and without a control box. Outside code drives it through paired get
 * and set methods. Each setter skips work when the value is unchanged and otherwise repaints its
 * control at once.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Represents a very simple process dialog.
/// </summary>
internal sealed class ProgressDialog : Form
{
    #region Fields

    private IContainer components;
    private System.Windows.Forms.TableLayoutPanel tblBody;
    private ComponentFactory.Krypton.Toolkit.KryptonPanel progressPanel;
    private System.Windows.Forms.ProgressBar prbProgress;
    private ComponentFactory.Krypton.Toolkit.KryptonPanel messagePanel;
    private ComponentFactory.Krypton.Toolkit.KryptonWrapLabel lblMessage;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    public ProgressDialog(string strTitle)
    {
        // Initialize component stuff
        this.InitializeComponent();

        // Set properties
        this.Text = strTitle;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get the progress between 0 and 100 percent
    /// </summary>
    public int GetProgress()
    {
        return this.prbProgress.Value;
    }

    /// <summary>
    /// Set the progress between 0 and 100 percent
    /// </summary>
    public void SetProgress(int value)
    {
        // Make sure its correct
        if (value >= 0 && value <= 100)
        {
            // Accepts 0 through 100 inclusive, the bar's default range, since InitializeComponent
            // sets no Minimum or Maximum. For example, 101 or -1 throws, while repeating the
            // current value returns without repainting.
            if (value != this.prbProgress.Value)
            {
                this.prbProgress.Value = value;
                // Refresh repaints the bar immediately instead of waiting for the message loop to
                // reach the paint request.
                this.prbProgress.Refresh();
            }
        }
        else
        {
            // Invalid value
            throw new ArgumentOutOfRangeException("Value", "Progress has to be between 0 and 100");
        }
    }

    /// <summary>
    /// Get the current process description
    /// </summary>
    public string GetMessage()
    {
        return this.lblMessage.Text;
    }

    /// <summary>
    /// Set the current process description
    /// </summary>
    public void SetMessage(string value)
    {
        // Strings are compared by value, so setting the same text again skips the repaint.
        if (value != this.lblMessage.Text)
        {
            this.lblMessage.Text = value;
            this.lblMessage.Refresh();
        }
    }


    #endregion

    #region IDisposable interface

    /// <summary>
    /// Remove any references from this object that could potentially have
    /// memory references.
    /// </summary>
    /// <param name="disposing">Set to true to cleanup managed resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Should managed resources be cleaned up?
        if (disposing)
        {
            // Cleanup all disposable objects
            this.components?.Dispose();
        }

        // Let base class do some cleaning also
        base.Dispose(disposing);
    }

    #endregion

    #region Method Helpers

    /// <summary>
    /// Builds a one-column table with the bar in the top row and the message in the second.
    /// AutoEllipsis on the label cuts off text that does not fit its single line.
    /// </summary>
    private void InitializeComponent()
    {
        this.tblBody = new System.Windows.Forms.TableLayoutPanel();
        this.progressPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
        this.prbProgress = new System.Windows.Forms.ProgressBar();
        this.messagePanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
        this.lblMessage = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
        this.tblBody.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.progressPanel)).BeginInit();
        this.progressPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.messagePanel)).BeginInit();
        this.messagePanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // tblBody
        // 
        this.tblBody.AutoSize = true;
        this.tblBody.ColumnCount = 1;
        this.tblBody.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tblBody.Controls.Add(this.progressPanel, 0, 0);
        this.tblBody.Controls.Add(this.messagePanel, 0, 1);
        this.tblBody.Dock = System.Windows.Forms.DockStyle.Top;
        this.tblBody.Location = new System.Drawing.Point(0, 0);
        this.tblBody.Name = "tblBody";
        this.tblBody.RowCount = 2;
        this.tblBody.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tblBody.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tblBody.Size = new System.Drawing.Size(344, 77);
        this.tblBody.TabIndex = 0;
        // 
        // progressPanel
        // 
        this.progressPanel.AutoSize = true;
        this.progressPanel.Controls.Add(this.prbProgress);
        this.progressPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.progressPanel.Location = new System.Drawing.Point(0, 0);
        this.progressPanel.Margin = new System.Windows.Forms.Padding(0);
        this.progressPanel.Name = "progressPanel";
        this.progressPanel.Padding = new System.Windows.Forms.Padding(12, 12, 12, 0);
        this.progressPanel.Size = new System.Drawing.Size(344, 35);
        this.progressPanel.StateCommon.Color1 = System.Drawing.Color.White;
        this.progressPanel.TabIndex = 13;
        // 
        // prbProgress
        // 
        this.prbProgress.Dock = System.Windows.Forms.DockStyle.Top;
        this.prbProgress.Location = new System.Drawing.Point(12, 12);
        this.prbProgress.Name = "prbProgress";
        this.prbProgress.Size = new System.Drawing.Size(320, 23);
        this.prbProgress.TabIndex = 5;
        // 
        // messagePanel
        // 
        this.messagePanel.AutoSize = true;
        this.messagePanel.Controls.Add(this.lblMessage);
        this.messagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.messagePanel.Location = new System.Drawing.Point(0, 35);
        this.messagePanel.Margin = new System.Windows.Forms.Padding(0);
        this.messagePanel.Name = "messagePanel";
        this.messagePanel.Padding = new System.Windows.Forms.Padding(12);
        this.messagePanel.Size = new System.Drawing.Size(344, 42);
        this.messagePanel.StateCommon.Color1 = System.Drawing.Color.White;
        this.messagePanel.TabIndex = 14;
        // 
        // lblMessage
        // 
        this.lblMessage.AutoEllipsis = true;
        this.lblMessage.AutoSize = false;
        this.lblMessage.Dock = System.Windows.Forms.DockStyle.Top;
        this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
        this.lblMessage.ForeColor = System.Drawing.Color.FromArgb(30, 57, 91);
        this.lblMessage.Location = new System.Drawing.Point(12, 12);
        this.lblMessage.Name = "lblMessage";
        this.lblMessage.Size = new System.Drawing.Size(320, 18);
        this.lblMessage.Text = "Preparing file ...";
        // 
        // ProcessDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.ClientSize = new System.Drawing.Size(344, 77);
        this.ControlBox = false;
        this.Controls.Add(this.tblBody);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ProcessDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Processing";
        this.tblBody.ResumeLayout(false);
        this.tblBody.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.progressPanel)).EndInit();
        this.progressPanel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.messagePanel)).EndInit();
        this.messagePanel.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
