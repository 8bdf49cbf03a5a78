/*
 * Event data holding one string message, set by the constructor and read back through GetMessage.
 */
using System;

sealed class MessageEventArgs : EventArgs
{
    string message;

    public MessageEventArgs(string message)
    {
        SetMessage(message);
    }

    public string GetMessage()
    {
        return message;
    }

    protected void SetMessage(string value)
    {
        message = value;
    }

}
