/*
 * Sealed AppException subtype whose constructors forward to AppException, so AppException handlers
 * also catch it.
 */
using System;

internal sealed class AppStateException : AppException
{
	public AppStateException()
	{
	}

	public AppStateException(string message) : base(message)
	{
	}

	public AppStateException(string message, Exception exception) : base(message, exception)
	{
	}
}
