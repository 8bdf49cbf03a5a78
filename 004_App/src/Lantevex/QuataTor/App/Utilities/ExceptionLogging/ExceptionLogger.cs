/*
 * Holds exception records (type, message, stack trace) in a private list and implements the
 * logging contract.
 */
using System.Collections.Generic;

namespace Lantevex.QuataTor.App.Utilities.ExceptionLogging
{
    public class ExceptionLogger : IExceptionLogger
    {
        public class LogEntry {
            public string ExceptionType;
            public string ExceptionMessage;
            public string ExceptionStackTrace;
        }
        List<LogEntry> logEntries = new List<LogEntry>();

        /// <summary>
        /// Each read builds a new array, so callers cannot add or remove entries in the internal
        /// list.
        /// </summary>
        public LogEntry[] LogEntries {
            get { return logEntries.ToArray(); }
        }

        public void ShowExceptions() {
        }

        public void Log(string exceptionType, string exceptionMessage, string exceptionStackTrace) {
        }
    }
}
