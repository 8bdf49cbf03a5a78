using System;

namespace Lantevex.QuataTor.Common.Utilities
{
    /// <summary>Reports progress, from 0 to 1.</summary>
    public delegate void ProgressDelegate(double progress);

    /// <summary>Event data of a progress report, from 0 to 1.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }
}
