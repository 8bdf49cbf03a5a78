/*
 * Collects a username and serial number in a modal form and hands them to whatever listeners are
 * registered through the AddSubmittedHandler and RemoveSubmittedHandler pair, because the
 * Submitted event itself is private. Pressing OK runs TrySubmit. It shows a wait cursor, pauses
 * briefly while pumping messages, raises Submitted with a MessageEventArgs carrying both values,
 * and then reads the outcome back from those same args. A handled result shows a confirmation and
 * closes the dialog with OK. Otherwise the error state held by the StrategySelector singleton
 * picks which message to show, and the dialog stays open. Every control is built in code by
 * Locale, called once from the constructor.
 */
using System;
using ComponentFactory.Krypton.Toolkit;
using System.Windows.Forms;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.App.Utilities;

/// <summary>
/// This is a dialog that is displayed when the user wants
/// to restore a purchased license.
/// </summary>
internal sealed class ActivationDialog : Form
{
    #region Fields

    private System.ComponentModel.IContainer components;
    private KryptonPanel ControlFlowPanel;
    private KryptonButton btnCancel;
    private KryptonButton btnOK;
    private KryptonPanel PanelInfo;
    private KryptonBorderEdge liMainBorder;
    private KryptonLabel lblUsername;
    private KryptonWrapLabel lblInfo;
    private KryptonLabel lblSerialnumber;
    private KryptonTextBox txtSerialnumber;
    private KryptonTextBox txtUsername;
    private FlowLayoutPanel FlowPanel;

    #endregion

    #region Events

    /// <summary>
    /// Kept private so outside code can only subscribe or unsubscribe through the two methods
    /// below, and only OnSubmitted raises it.
    /// </summary>
    private event EventHandler<MessageEventArgs> Submitted;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    public ActivationDialog()
    {
        // Builds and lays out every control. All control fields are null until this has run.
        this.Locale();
    }

    #endregion

    #region Methods

    public void AddSubmittedHandler(EventHandler<MessageEventArgs> handler)
    {
        this.Submitted += handler;
    }

    public void RemoveSubmittedHandler(EventHandler<MessageEventArgs> handler)
    {
        this.Submitted -= handler;
    }

    protected void OnSubmitted(MessageEventArgs e)
    {
        // With no subscribers nothing is raised, and TrySubmit then judges the result from the
        // args exactly as it created them.
        this.Submitted?.Invoke(this, e);
    }

    /// <summary>
    /// Blocks the caller for the given time while processing pending window messages on each pass,
    /// so the form can repaint (for example the new cursor) during the wait. Zero or negative
    /// values return at once, because the elapsed time is never below them.
    /// </summary>
    private void WaitForMilliseconds(int milliseconds)
    {
        DateTime _wait = DateTime.Now;

        while((DateTime.Now - _wait).TotalMilliseconds < milliseconds)
        {
            Application.DoEvents();
        }
    }

    /// <summary>
    /// Returns true only when the args report being handled after the listeners have run. Every
    /// other path that finishes shows exactly one message and returns false. Both strings are
    /// passed on as typed, with no trimming or empty check here.
    /// </summary>
    protected bool TrySubmit(string userName, string serialNumber)
    {
        MessageEventArgs _e = new MessageEventArgs(userName, serialNumber);
        
        // Show the wait cursor to avoid the impression that the
        // UI has frozen for slow computers
        this.Cursor = Cursors.WaitCursor;
        
        // Delay for 250 ms to make sure the new cursor is
        // displayed before we start heavy processing
        this.WaitForMilliseconds(250);
        
        // Notify the listeners
        try
        {
            // If a listener throws, the finally block still restores the cursor, but the exception
            // leaves TrySubmit before any message is shown.
            this.OnSubmitted(_e);
        }
        finally
        {
            // Reset the cursor
            this.Cursor = Cursors.Default;
        }

        // Was the restoration completed
        if(_e.IsHandled())
        {
            // The outcome is read back from the same args object the listeners received, so
            // anything they recorded on it decides this branch.
            Dialogs.ShowInfoMessage(Strings.LicenseKey_RestoreCompleted);
            return true;
        }
        
        // Did something go wrong?
        if(StrategySelector.GetInstance().HasGeneralDataAccessException())
        {
            // The checks run in a fixed order: a general data access problem wins over a license
            // key service problem, and the generic unknown-problem text appears only when neither
            // is reported.
            Dialogs.ShowErrorMessage(Strings.LicenseKey_RestoreProblem_ServerConnectionProblem);
        }
        else if(StrategySelector.GetInstance().HasLicenseKeyServiceException())
        {
            string _strInfo = Strings.LicenseKey_RestoreProblem_ServerException;
            // The current key decides how the service error is presented. With no key, the plain
            // server-exception text is shown.
            ActivationKey _license = StrategySelector.GetInstance().ActivationKey;

            if(_license != null)
            {
                // For Invalid or Upgrade terms, the user gets a yes/no question made of the
                // server-exception text with the online shop suggestion appended. Yes opens
                // RuntimePaths.StatusUrl via ArrayExtremes.StartProcess, and either answer still
                // returns false. Any other terms type gets the plain error.
                if(_license.LicenseTermsType == PurchaseType.Invalid ||
                   _license.LicenseTermsType == PurchaseType.Upgrade)
                {
                    if(Dialogs.ShowQuestionMessage(_strInfo+Strings.LicenseKey_RestoreProblem_VisitOnlineShop, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        ArrayExtremes.StartProcess(RuntimePaths.StatusUrl);
                    }
                }
                else
                {
                    Dialogs.ShowErrorMessage(_strInfo);
                }
            }
            else
            {
                Dialogs.ShowErrorMessage(_strInfo);
            }
        }
        else
        {
            Dialogs.ShowErrorMessage(Strings.LicenseKey_RestoreProblem_Unknown);
        }
        
        return false;
    }

    /// <summary>
    /// Setting DialogResult closes a modally shown form with OK. On failure nothing is set, so the
    /// dialog stays open with the entered text for another attempt. btnOK has no DialogResult of
    /// its own, which is what keeps a failed attempt from closing the form.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        // Perform the actual restoration
        if(this.TrySubmit(this.txtUsername.Text, this.txtSerialnumber.Text))
        {
            // Exit the dialog with an OK result
            this.DialogResult = DialogResult.OK;
        }
    }

    private void VisualPlugin_Load(object sender, EventArgs e)
    {
        // Puts the caret in the username box when the form first loads, so typing can start at
        // once.
        this.txtUsername.Select();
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
    /// Creates every child control, then begins initialization and suspends layout on the
    /// containers before any property is set. It ends and resumes them at the close, so layout runs
    /// after all sizes, docking and children are in place.
    /// </summary>
    private void Locale()
    {
        this.ControlFlowPanel = new KryptonPanel();
        this.btnCancel = new KryptonButton();
        this.btnOK = new KryptonButton();
        this.PanelInfo = new KryptonPanel();
        this.txtSerialnumber = new KryptonTextBox();
        this.txtUsername = new KryptonTextBox();
        this.lblInfo = new KryptonWrapLabel();
        this.liMainBorder = new KryptonBorderEdge();
        this.lblUsername = new KryptonLabel();
        this.lblSerialnumber = new KryptonLabel();
        this.FlowPanel = new FlowLayoutPanel();
        ((System.ComponentModel.ISupportInitialize)(this.ControlFlowPanel)).BeginInit();
        this.ControlFlowPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PanelInfo)).BeginInit();
        this.PanelInfo.SuspendLayout();
        this.FlowPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // ControlFlowPanel
        // 
        this.ControlFlowPanel.AutoSize = true;
        // This strip is docked to the bottom and sized to its contents, and it holds the button
        // row. PanelInfo fills whatever height remains above it.
        this.ControlFlowPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.ControlFlowPanel.Controls.Add(this.FlowPanel);
        this.ControlFlowPanel.Dock = DockStyle.Bottom;
        this.ControlFlowPanel.Location = new System.Drawing.Point(0, 124);
        this.ControlFlowPanel.Name = "ControlFlowPanel";
        this.ControlFlowPanel.Size = new System.Drawing.Size(424, 36);
        this.ControlFlowPanel.TabIndex = 10;
        // 
        // btnCancel
        // 
        this.btnCancel.AutoSize = true;
        this.btnCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Cancel closes the dialog by itself through its DialogResult, and as the form's
        // CancelButton it also answers to Escape.
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(315, 6);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(57, 24);
        this.btnCancel.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
        this.btnCancel.TabIndex = 4;
        this.btnCancel.Values.Text = "Cancel";
        // 
        // btnOK
        // 
        this.btnOK.AutoSize = true;
        this.btnOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.btnOK.Location = new System.Drawing.Point(378, 6);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(37, 24);
        this.btnOK.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
        this.btnOK.TabIndex = 3;
        this.btnOK.Values.Text = "OK";
        // This is the only click handler wired in the form. AcceptButton below routes the Enter
        // key to it as well.
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // PanelInfo
        // 
        this.PanelInfo.Controls.Add(this.txtSerialnumber);
        this.PanelInfo.Controls.Add(this.txtUsername);
        this.PanelInfo.Controls.Add(this.lblInfo);
        this.PanelInfo.Controls.Add(this.liMainBorder);
        this.PanelInfo.Controls.Add(this.lblUsername);
        this.PanelInfo.Controls.Add(this.lblSerialnumber);
        this.PanelInfo.Dock = DockStyle.Fill;
        this.PanelInfo.Location = new System.Drawing.Point(0, 0);
        this.PanelInfo.Name = "PanelInfo";
        this.PanelInfo.Size = new System.Drawing.Size(424, 124);
        this.PanelInfo.StateCommon.Color1 = System.Drawing.Color.White;
        this.PanelInfo.TabIndex = 11;
        // 
        // txtSerialnumber
        // 
        this.txtSerialnumber.Location = new System.Drawing.Point(109, 82);
        this.txtSerialnumber.Name = "txtSerialnumber";
        this.txtSerialnumber.Size = new System.Drawing.Size(220, 20);
        this.txtSerialnumber.TabIndex = 2;
        // 
        // txtUsername
        // 
        this.txtUsername.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
        this.txtUsername.Location = new System.Drawing.Point(109, 53);
        this.txtUsername.Name = "txtUsername";
        this.txtUsername.Size = new System.Drawing.Size(303, 20);
        // The inputs and buttons tab in the order username (0), serial number (2), OK (3), Cancel
        // (4).
        this.txtUsername.TabIndex = 0;
        // 
        // lblInfo
        // 
        this.lblInfo.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
        this.lblInfo.AutoSize = false;
        this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
        this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(30, 57, 91);
        this.lblInfo.Location = new System.Drawing.Point(12, 9);
        this.lblInfo.Name = "lblInfo";
        this.lblInfo.Size = new System.Drawing.Size(400, 36);
        this.lblInfo.Text = "Enter the same username and serialnumber that was used when making the purchase. " +
            "The license key will then be restored to its original content.";
        // 
        // liMainBorder
        // 
        this.liMainBorder.Dock = DockStyle.Bottom;
        this.liMainBorder.Location = new System.Drawing.Point(0, 123);
        this.liMainBorder.Name = "liMainBorder";
        this.liMainBorder.Size = new System.Drawing.Size(424, 1);
        this.liMainBorder.Text = "kryptonBorderEdge1";
        // 
        // lblUsername
        // 
        this.lblUsername.Location = new System.Drawing.Point(12, 53);
        this.lblUsername.Name = "lblUsername";
        this.lblUsername.Size = new System.Drawing.Size(46, 20);
        this.lblUsername.TabIndex = 5;
        this.lblUsername.Values.Text = "Username or Email:";
        // 
        // lblSerialnumber
        // 
        this.lblSerialnumber.Location = new System.Drawing.Point(12, 82);
        this.lblSerialnumber.Name = "lblSerialnumber";
        this.lblSerialnumber.Size = new System.Drawing.Size(85, 20);
        this.lblSerialnumber.TabIndex = 1;
        this.lblSerialnumber.Values.Text = "Serialnumber:";
        // 
        // FlowPanel
        // 
        this.FlowPanel.AutoSize = true;
        this.FlowPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.FlowPanel.BackColor = System.Drawing.Color.Transparent;
        this.FlowPanel.Controls.Add(this.btnOK);
        this.FlowPanel.Controls.Add(this.btnCancel);
        this.FlowPanel.Dock = DockStyle.Top;
        // Right-to-left flow puts the first added control, OK, at the right edge and Cancel to its
        // left, matching the locations 378 and 315 set above.
        this.FlowPanel.FlowDirection = FlowDirection.RightToLeft;
        this.FlowPanel.Location = new System.Drawing.Point(0, 0);
        this.FlowPanel.Name = "FlowPanel";
        this.FlowPanel.Padding = new Padding(3);
        this.FlowPanel.Size = new System.Drawing.Size(424, 36);
        this.FlowPanel.TabIndex = 5;
        // 
        // KeyRestoreDialog
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(424, 160);
        // With Fill and Bottom docking, the 36-pixel button strip sits at the bottom and the
        // 124-pixel info panel above it. Together they make up the 160-pixel client height.
        this.Controls.Add(this.PanelInfo);
        this.Controls.Add(this.ControlFlowPanel);
        // A fixed border and no minimize or maximize buttons keep the hand-placed 424 by 160
        // layout at its set size.
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "KeyRestoreDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Restore Purchased License";
        this.Load += new System.EventHandler(this.VisualPlugin_Load);
        ((System.ComponentModel.ISupportInitialize)(this.ControlFlowPanel)).EndInit();
        this.ControlFlowPanel.ResumeLayout(false);
        this.ControlFlowPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PanelInfo)).EndInit();
        this.PanelInfo.ResumeLayout(false);
        this.PanelInfo.PerformLayout();
        this.FlowPanel.ResumeLayout(false);
        this.FlowPanel.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }


    #endregion
}
