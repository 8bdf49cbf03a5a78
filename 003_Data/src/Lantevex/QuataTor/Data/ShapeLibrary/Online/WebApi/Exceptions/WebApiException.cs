using System;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions
{
	/// <summary>
	/// A web API call failed; the message is what the user is shown.
	/// </summary>
	public class WebApiException : Exception
	{
		public WebApiException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// The server answered the call with an error.
	/// </summary>
	public class WebApiServerException : WebApiException
	{
		public WebApiServerException(string message, WebApiServerError error) : base(message, null)
		{
			Error = error;
		}

		public WebApiServerError Error { get; private set; }
	}

	/// <summary>
	/// The server could not be reached, or the connection broke off.
	/// </summary>
	public class WebApiConnectionException : WebApiException
	{
		public WebApiConnectionException(Exception innerException) : base(innerException.Message, innerException)
		{
		}
	}

	/// <summary>
	/// The errors the server names; WebApiServerErrorParser reads them from its replies.
	/// </summary>
	public enum WebApiServerError
	{
		ApplicationError,
		BadToken,
		ExpiredToken,
		ClientMismatch,
		NotAuthorized,
		UserPasswordRequiredError
	}
}
