using System;

namespace Lantevex.QuataTor.Common.Utilities.Requests
{
    /// <summary>Thrown by a request that was aborted; what failed because of the abort is the inner exception.</summary>
    public class RequestAbortedException : Exception
    {
        public RequestAbortedException()
        {
        }

        public RequestAbortedException(Exception innerException)
            : base(null, innerException)
        {
        }
    }
}
