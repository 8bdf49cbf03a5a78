using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;

/// <summary>
/// Used to show progress when perforing a long running task form an external thread
/// </summary>
sealed partial class AbortDialog : Form
{
    /// <summary>
    /// Delegate for when the abort button is hit
    /// </summary>
    EventHandler _aborted;

    /// <summary>
    /// Initializes a new instance of the AbortDialog class.
    /// </summary>
    public AbortDialog()
    {
        // The designer text is replaced afterwards by the localized caption, so changes to the
        // button text belong in the string resources.
        this.InitializeComponent();

        this.m_btnAbort.Values.Image = global::Lantevex.QuataTor.UI.Resources.Resources.SmallAbort;
        this.AssignLocalizedStrings();
    }

    /// <summary>
    /// Hooks up to the abort event handlers
    /// </summary>
    /// <param name="e"></param>
    public void AddAbortedHandler(EventHandler e)
    {
        // Hook thread safe
        EventHandler currentEventHandler = _aborted;
        // Lock-free add: retry until no other thread swapped the delegate between the read and the
        // CompareExchange, otherwise a concurrent add or remove could be lost.
        EventHandler tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler newEventHandler = (EventHandler)Delegate.Combine(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _aborted, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Unhooks up to the abort event handlers
    /// </summary>
    /// <param name="e"></param>
    public void RemoveAbortedHandler(EventHandler e)
    {
        // Hook thread safe
        EventHandler currentEventHandler = _aborted;
        // Same retry loop as adding; removing a handler that was never added leaves the list
        // unchanged and still ends the loop.
        EventHandler tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler newEventHandler = (EventHandler)Delegate.Remove(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _aborted, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Gets the current text of the label
    /// </summary>
    public string GetMessageText()
    {
        return this.m_lblText.Text;
    }

    /// <summary>
    /// Sets the current text of the label
    /// </summary>
    public void SetMessageText(string value)
    {
        this.m_lblText.Text = value;
    }

    /// <summary>
    /// Fires the aborted event
    /// </summary>
    protected void OnAborted()
    {
        // Reads the field twice, so a handler removed from another thread between the check and
        // the call could leave it null.
        if (this._aborted != null)
        {
            this._aborted(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Handles the Click event of the m_btnAbort control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void m_btnAbort_Click(object sender, EventArgs e)
    {
        // Disabled first so a second click cannot raise the aborted event again while the handlers
        // run.
        this.m_btnAbort.Enabled = false;
        this.OnAborted();
    }

    /// <summary>
    /// Prevent the user from closing the form
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
    private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Only closes started by the user are refused; closing from code still works, which is how
        // the dialog is dismissed.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
        }
    }
}
