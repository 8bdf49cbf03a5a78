/*
 * Exposes the add-in's static Logger to extensions as an ILogger object they can hold across the
 * remoting boundary. Each of the four levels has the same four overloads, and each overload passes
 * its arguments straight through to the matching Logger call without checking or changing them.
 * The object is meant to live as long as the add-in keeps it, until Dispose is called.
 */
using System;
using System.Runtime.Remoting;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.SmartExtension.Interface;

/// <summary>
/// The add-in's log as extensions see it across the remoting boundary; every call goes to
/// <see cref="Logger"/>. Dispose disconnects it from remoting.
/// </summary>
internal sealed class AppLogger : MarshalByRefObject, ILogger, IDisposable
{
	/// <summary>
	/// The params overloads hand args on as given, so any formatting of message with args happens
	/// inside Logger.
	/// </summary>
	public void Verbose(string message) => Logger.Verbose(message);
	public void Verbose(string message, params object[] args) => Logger.Verbose(message, args);
	public void Verbose(string message, Exception ex) => Logger.Verbose(message, ex);
	public void Verbose(string message, Exception ex, params object[] args) => Logger.Verbose(message, ex, args);

	public void Info(string message) => Logger.Info(message);
	public void Info(string message, params object[] args) => Logger.Info(message, args);
	public void Info(string message, Exception ex) => Logger.Info(message, ex);
	public void Info(string message, Exception ex, params object[] args) => Logger.Info(message, ex, args);

	public void Warn(string message) => Logger.Warn(message);
	public void Warn(string message, params object[] args) => Logger.Warn(message, args);
	public void Warn(string message, Exception ex) => Logger.Warn(message, ex);
	public void Warn(string message, Exception ex, params object[] args) => Logger.Warn(message, ex, args);

	public void Error(string message) => Logger.Error(message);
	public void Error(string message, params object[] args) => Logger.Error(message, args);
	public void Error(string message, Exception ex) => Logger.Error(message, ex);
	public void Error(string message, Exception ex, params object[] args) => Logger.Error(message, ex, args);

	/// <summary>
	/// A null lease means remoting never expires this object on its own, so an extension's proxy
	/// keeps working until Dispose.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		return null;
	}

	public void Dispose()
	{
		// After disconnecting, extensions still holding a proxy get remoting errors instead of
		// reaching Logger.
		RemotingServices.Disconnect(this);
	}
}
