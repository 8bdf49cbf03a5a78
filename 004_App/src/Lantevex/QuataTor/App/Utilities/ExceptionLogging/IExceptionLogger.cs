/*
 * Contract for recording an exception from its type, message and stack trace.
 */
namespace Lantevex.QuataTor.App.Utilities.ExceptionLogging
{
    public interface IExceptionLogger
    {
        void Log(string exceptionType, string exceptionMessage, string exceptionStackTrace);
    }
}
