/*
 * Application base exception whose three constructors pass message and inner exception to
 * Exception.
 */
using System;

internal class AppException : Exception
{
	public AppException()
	{
	}

	public AppException(string message) : base(message)
	{
	}

	public AppException(string message, Exception exception) : base(message, exception)
	{
	}
}
