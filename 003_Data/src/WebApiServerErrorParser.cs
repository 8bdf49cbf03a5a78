/*
 * Maps a server error name to WebApiServerError case-insensitively; unmatched names make
 * Enum.Parse throw.
 */
using System;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;

internal static class WebApiServerErrorParser
{
    public static WebApiServerError Parse(string str)
    {
        return (WebApiServerError)Enum.Parse(typeof(WebApiServerError), str, true);
    }
}
