/*
 * Declares an exception that wraps a WebException under a fixed message, and a plain holder for an
 * account's email address, name and password.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using Lantevex.QuataTor.Data;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;

internal sealed class WebApiRequestException : WebApiException
{
    public WebApiRequestException(System.Net.WebException ex)
        : base("Web Api Exception", ex)
    {
    }
}

internal sealed class AccountInfo
{
    public string EmailAddress { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
}
