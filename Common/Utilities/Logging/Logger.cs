using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Lantevex.QuataTor.Common.Utilities.Logging
{
    /// <summary>Writes messages at or below <see cref="LogLevel"/> to the listeners added.</summary>
    public static class Logger
    {
        private static readonly List<FileLogListener> listeners = new List<FileLogListener>();

        public static TraceLevel LogLevel { get; set; } = Consts.DefaultLogLevel;

        public static void AddListener(FileLogListener listener)
        {
            lock (listeners)
                listeners.Add(listener);
        }

        public static void Error(string format, params object[] args) => Write(TraceLevel.Error, format, null, args);

        public static void Error(string format, Exception ex, params object[] args) => Write(TraceLevel.Error, format, ex, args);

        public static void Warn(string format, params object[] args) => Write(TraceLevel.Warning, format, null, args);

        public static void Warn(string format, Exception ex, params object[] args) => Write(TraceLevel.Warning, format, ex, args);

        public static void Info(string format, params object[] args) => Write(TraceLevel.Info, format, null, args);

        public static void Info(string format, Exception ex, params object[] args) => Write(TraceLevel.Info, format, ex, args);

        public static void Verbose(string format, params object[] args) => Write(TraceLevel.Verbose, format, null, args);

        public static void Verbose(string format, Exception ex, params object[] args) => Write(TraceLevel.Verbose, format, ex, args);

        private static void Write(TraceLevel level, string format, Exception ex, object[] args)
        {
            // TraceLevel runs from Off (0) to Verbose (4), so a larger level is more detailed and
            // is dropped when above LogLevel.
            if (level > LogLevel)
                return;
            string message = format;
            // Without args the format is used as is, so braces in a plain message need no
            // escaping.
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(CultureInfo.InvariantCulture, format, args);
                }
                catch (FormatException)
                {
                    // A format that does not match its args is still logged, with the args
                    // appended after " | ".
                    message = format + " | " + string.Join(" | ", args);
                }
            }
            if (ex != null)
                message += Environment.NewLine + ex;
            // Formatted before taking the lock; only the listener writes are serialized.
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, message);
            // All listeners get each line in the same order; a listener that throws skips the rest
            // and the exception reaches the logging caller.
            lock (listeners)
                foreach (var listener in listeners)
                    listener.Write(line);
        }
    }
}
