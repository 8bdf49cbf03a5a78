namespace Lantevex.QuataTor.Common.Utilities
{
    public static class ProgressDelegateExtensions
    {
        /// <summary>
        /// Reports <paramref name="progress"/> if it moves forward from <paramref name="lastProgress"/> (NaN: nothing
        /// reported yet) and returns it; otherwise reports nothing and returns <paramref name="lastProgress"/>.
        /// A null delegate is allowed.
        /// </summary>
        public static double Invoke(this ProgressDelegate progressDelegate, double progress, double lastProgress)
        {
            if (!double.IsNaN(lastProgress) && !(progress > lastProgress))
                return lastProgress;
            progressDelegate?.Invoke(progress);
            return progress;
        }
    }
}
