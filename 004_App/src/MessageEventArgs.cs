/*
 * Holds a title and a message, plus a handled flag that a receiver can set and the sender can read
 * back through IsHandled.
 */
using System;

internal sealed class MessageEventArgs : EventArgs
{
	private string title;

	private string message;

	private bool handled;

	public MessageEventArgs(string title, string message)
	{
		this.title = title;
		this.message = message;
	}

	public string GetTitle()
	{
		return title;
	}

	public string GetMessage()
	{
		return message;
	}

	public bool IsHandled()
	{
		return handled;
	}

	public void SetHandled(bool value)
	{
		handled = value;
	}
}
