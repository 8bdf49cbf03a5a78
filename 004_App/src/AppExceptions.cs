/*
 * Declares two groups of exception types: two sealed service exceptions deriving from
 * AppException, and a chain running Exception, AppException2, AppDetailException,
 * DetailedAppException. Every type offers the three usual constructors, each passing the message
 * and inner exception unchanged to its base and adding no state, so a catch at any level of a
 * chain takes every type below it.
 */
using System;

internal sealed class ServiceRequestException : AppException
{
    public ServiceRequestException() { }
    public ServiceRequestException(string message) : base(message) { }
    public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
}
internal class AppException2 : Exception
{
    public AppException2() { }
    public AppException2(string message) : base(message) { }
    public AppException2(string message, Exception innerException) : base(message, innerException) { }
}
/// <summary>
/// Left unsealed, so a catch for AppDetailException also takes DetailedAppException.
/// </summary>
internal class AppDetailException : AppException2
{
    public AppDetailException() { }
    public AppDetailException(string message) : base(message) { }
    public AppDetailException(string message, Exception innerException) : base(message, innerException) { }
}
internal sealed class DetailedAppException : AppDetailException
{
    public DetailedAppException() { }
    public DetailedAppException(string message) : base(message) { }
    public DetailedAppException(string message, Exception innerException) : base(message, innerException) { }
}
/// <summary>
/// A sibling of ServiceRequestException, so a catch for AppException takes both.
/// </summary>
internal sealed class ServiceResponseException : AppException
{
    public ServiceResponseException() { }
    public ServiceResponseException(string message) : base(message) { }
    public ServiceResponseException(string message, Exception innerException) : base(message, innerException) { }
}
