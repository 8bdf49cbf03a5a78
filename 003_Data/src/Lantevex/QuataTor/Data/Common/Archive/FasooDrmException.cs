/*
 * Exception with a fixed resource-string message; the public constructors set only the inner
 * exception.
 */
using System;

namespace Lantevex.QuataTor.Data.Common.Archive
{
	public class FasooDrmException : Exception
	{
		public FasooDrmException() : this(null)
		{
		}

		public FasooDrmException(Exception innerException) : this(ResourceStrings.ResolveString(1128347093), innerException)
		{
		}

		protected FasooDrmException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
