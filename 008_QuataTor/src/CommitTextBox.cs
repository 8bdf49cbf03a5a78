using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

/// <summary>
/// Allows inline editing of a symbol text
/// </summary>
sealed class CommitTextBox : KryptonTextBox
{
    /// <summary>
    /// Common Event for when a user entered something
    /// </summary>
    private EventHandler<MessageEventArgs> _textCommitted;

    /// <summary>
    /// Event for when nothing was entered
    /// </summary>
    private EventHandler _cancelled;

    /// <summary>
    /// Create new instance
    /// </summary>
    public CommitTextBox()
        : base()
    {
    }

    /// <summary>
    /// Register to receive the event
    /// </summary>
    /// <param name="e">Delegate to notify</param>
    public void AddTextCommitted(EventHandler<MessageEventArgs> e)
    {
        // Hook thread safe
        EventHandler<MessageEventArgs> currentEventHandler = _textCommitted;
        // Lock-free add: retries until no other thread replaced the delegate between the read and
        // the swap, so no subscription is lost.
        EventHandler<MessageEventArgs> tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler<MessageEventArgs> newEventHandler = (EventHandler<MessageEventArgs>)Delegate.Combine(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _textCommitted, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Remove delegate from notification list
    /// </summary>
    /// <param name="e"></param>
    public void RemoveTextCommitted(EventHandler<MessageEventArgs> e)
    {
        // Hook thread safe
        EventHandler<MessageEventArgs> currentEventHandler = _textCommitted;
        // Same retry loop for removal; removing an unknown handler leaves the list as it was.
        EventHandler<MessageEventArgs> tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler<MessageEventArgs> newEventHandler = (EventHandler<MessageEventArgs>)Delegate.Remove(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _textCommitted, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Register to receive the event
    /// </summary>
    /// <param name="e">Delegate to notify</param>
    public void AddCancelled(EventHandler e)
    {
        // Hook thread safe
        EventHandler currentEventHandler = _cancelled;
        EventHandler tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler newEventHandler = (EventHandler)Delegate.Combine(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _cancelled, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Remove delegate from notification list
    /// </summary>
    /// <param name="e"></param>
    public void RemoveCancelled(EventHandler e)
    {
        // Hook thread safe
        EventHandler currentEventHandler = _cancelled;
        EventHandler tempEventHandler;
        do
        {
            tempEventHandler = currentEventHandler;
            EventHandler newEventHandler = (EventHandler)Delegate.Remove(tempEventHandler, e);
            currentEventHandler = System.Threading.Interlocked.CompareExchange(ref _cancelled, newEventHandler, tempEventHandler);
        }
        while (currentEventHandler != tempEventHandler);
    }

    /// <summary>
    /// Commits the text on Enter or Tab, cancels on Escape
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // KeyData includes modifiers, so Shift+Tab or Ctrl+Enter are not treated as a commit.
        if (e.KeyData == Keys.Enter || e.KeyData == Keys.Tab)
        {
            e.Handled = true;
            // Suppressing the key press stops the Enter or Tab character from reaching the text
            // box.
            e.SuppressKeyPress = true;
            this.CommitText();
        }
        else if (e.KeyData == Keys.Escape)
        {
            // The key press is not suppressed here, only marked handled, before cancelling.
            e.Handled = true;

            // Discard changes
            this.CancelEdit();
        }

        // Forward
        base.OnKeyDown(e);
    }

    /// <summary>
    /// Commits the text if lost focus while visible
    /// </summary>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected override void OnLostFocus(EventArgs e)
    {
        // Losing focus while hidden does nothing, so hiding the box after a commit or cancel does
        // not commit again.
        if (this.Visible)
        {
            this.CommitText();
        }
        // Forward
        base.OnLostFocus(e);
    }

    /// <summary>
    /// Notifies subscribers that the edit is complete
    /// </summary>
    protected void OnTextCommitted(string newName)
    {
        // The field is read twice, so a handler removed on another thread in between could leave
        // it null.
        if (this._textCommitted != null)
        {
            this._textCommitted(this, new MessageEventArgs(newName));
        }
    }

    /// <summary>
    /// Notifies subscribers that the edit was aborted
    /// </summary>
    protected void OnCancelled()
    {
        if (this._cancelled != null)
        {
            this._cancelled(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Checks if there is something in the editor that should be saved.
    /// </summary>
    private void CommitText()
    {
        // What did the user enter?
        string text = this.Text.Trim();

        // Was the box left, but the name emptied?
        if (text != String.Empty)
        {
            // Notify other objects a change was made
            this.OnTextCommitted(text);
            // A non-empty trimmed text commits; whitespace-only text falls through to cancel, so
            // an empty name is never reported.
            return;
        }

        // Interpret text left as cancel
        this.CancelEdit();
    }

    /// <summary>
    /// Discards the edit
    /// </summary>
    private void CancelEdit()
    {
        this.OnCancelled();
    }
}
