/*
 * Checks the Invoke extension on ProgressDelegate. It calls the delegate only when the new value
 * rises past the last one, which starts as NaN, and it returns the value to pass on, even when the
 * delegate is null.
 */
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Utilities;
using Xunit;

namespace Lantevex.QuataTor.Tests.Common
{
    public class ProgressDelegateTests
    {
        [Fact]
        public void ReportsOnlyForwardMovesAndReturnsTheLastReported()
        {
            var reported = new List<double>();
            ProgressDelegate progress = p => reported.Add(p);

            // As CategoryArchive.CopyTo and ZipStore chain it: NaN starts, each result is passed back.
            double last = progress.Invoke(0.0, double.NaN);
            last = progress.Invoke(0.5, last);
            last = progress.Invoke(0.5, last);
            // 0.3 is below the 0.5 already reported, so nothing is added and 0.5 comes back.
            last = progress.Invoke(0.3, last);
            Assert.Equal(0.5, last);
            last = progress.Invoke(1.0, last);

            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, reported);
            Assert.Equal(1.0, last);
        }

        [Fact]
        public void NullDelegateStillCarriesTheValue()
        {
            ProgressDelegate progress = null;

            Assert.Equal(0.25, progress.Invoke(0.25, double.NaN));
        }
    }
}
