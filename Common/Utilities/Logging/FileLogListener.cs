using System;
using System.IO;

namespace Lantevex.QuataTor.Common.Utilities.Logging
{
    /// <summary>When a log file is deleted: never (the log is appended to), or when the listener starts.</summary>
    public enum DeletionMode
    {
        Off,
        Start
    }

    /// <summary>Appends log lines to a file.</summary>
    public class FileLogListener
    {
        private readonly string logFile;

        public FileLogListener(string logFile, DeletionMode deletionMode)
        {
            this.logFile = logFile;
            if (deletionMode == DeletionMode.Start && File.Exists(logFile))
                File.Delete(logFile);
        }

        public void Write(string line)
        {
            try
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
            catch (IOException)
            {
                // Another process holds the file: the line is lost rather than failing the caller.
            }
        }
    }
}
