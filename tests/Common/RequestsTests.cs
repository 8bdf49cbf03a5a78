/*
 * Checks the request classes. A RequestWithProgressManager wrapping a Request forwards only rising
 * progress and ends with 1.0. Aborting either interrupts running work, turning its failure into
 * RequestAbortedException, or keeps work that has not started from running. The abort test uses
 * two events so that Abort is called only while the work is blocked inside its function.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Xunit;

namespace Lantevex.QuataTor.Tests.Common
{
    public class RequestsTests
    {
        // As the online classes do: a Request reports the inner request's progress, and the caller gets it wrapped.
        [Fact]
        public void WrappedRequestReportsRisingProgressAndCompletes()
        {
            // Declared first so that the work function can report progress through the very
            // request that runs it.
            Request<string> inner = null;
            inner = new Request<string>(() =>
            {
                inner.OnProgress(0.5);
                inner.OnProgress(0.25);
                inner.OnProgress(0.5);
                return "done";
            }, null);
            var request = new RequestWithProgressManager<string>(inner);
            var reported = new List<double>();
            bool completed = false;
            request.Progress += (s, e) => reported.Add(e.Progress);
            request.Complete += (s, e) => completed = true;

            Assert.Equal("done", request.Execute());
            // 0.25 falls below 0.5 and the second 0.5 only repeats it, so neither is reported.
            Assert.Equal(new[] { 0.5, 1.0 }, reported);
            Assert.True(completed);
        }

        // As ApiRequestBase and the online classes do: the abort action stops the running work, which fails.
        [Fact]
        public void AbortWhileRunningMakesExecuteThrowAborted()
        {
            var stop = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            var request = new Request(() =>
            {
                started.Set();
                stop.Wait();
                throw new InvalidOperationException("connection closed");
            }, () => stop.Set());
            bool completed = false;
            request.Complete += (s, e) => completed = true;

            Exception error = null;
            var done = new ManualResetEventSlim();
            request.ExecuteAsync(() => { }, ex => { error = ex; done.Set(); });
            Assert.True(started.Wait(5000));
            request.Abort(true);

            Assert.True(done.Wait(5000));
            Assert.True(request.IsAborted);
            Assert.IsType<RequestAbortedException>(error);
            Assert.IsType<InvalidOperationException>(error.InnerException);
            Assert.True(completed);
        }

        [Fact]
        public void AbortedRequestDoesNotRunItsWork()
        {
            bool ran = false;
            var request = new Request<int>(() => { ran = true; return 1; }, null);
            // Aborted before Execute, so the function is never run.
            request.Abort(false);

            Assert.Throws<RequestAbortedException>(() => request.Execute());
            Assert.False(ran);
        }
    }
}
