using System;
using System.Threading;

namespace Lantevex.QuataTor.Common.Utilities.Requests
{
    /// <summary>
    /// Abort, progress and completion of a request. Derived classes run their work through <see cref="Execute(Func{T})"/>:
    /// it throws <see cref="RequestAbortedException"/> when the request is aborted before, during or after the work,
    /// reports progress 1 on success and raises Complete in every case.
    /// </summary>
    public abstract class RequestBase<T> : IRequestBase
    {
        protected readonly object lockToken = new object();

        protected Action onAbort;

        private bool isAborted;

        protected RequestBase(Action onAbort)
        {
            this.onAbort = onAbort;
        }

        public event EventHandler<ProgressEventArgs> Progress;

        public event EventHandler Complete;

        public bool IsAborted
        {
            get { lock (lockToken) return isAborted; }
        }

        public void Abort(bool wait)
        {
            lock (lockToken)
            {
                // Only the first Abort runs onAbort; any later call returns at once.
                if (isAborted)
                {
                    return;
                }
                isAborted = true;
            }
            // Runs after lockToken is released, so a slow abort never blocks IsAborted readers.
            Action action = onAbort;
            if (action == null)
            {
                return;
            }
            if (wait)
            {
                action();
            }
            else
            {
                // With wait false, Abort returns before onAbort has run.
                ThreadPool.QueueUserWorkItem(_ => action());
            }
        }

        public virtual void OnProgress(double progress)
        {
            Progress?.Invoke(this, new ProgressEventArgs(progress));
        }

        protected T Execute(Func<T> func)
        {
            try
            {
                if (IsAborted)
                {
                    throw new RequestAbortedException();
                }
                T result;
                // If an abort has happened, any failure from func is reported as
                // RequestAbortedException wrapping it; with no abort, failures pass through
                // unchanged.
                try
                {
                    result = func();
                }
                catch (Exception ex) when (!(ex is RequestAbortedException) && IsAborted)
                {
                    throw new RequestAbortedException(ex);
                }
                // Work that finishes after an abort still counts as aborted, and its result is
                // dropped.
                if (IsAborted)
                {
                    throw new RequestAbortedException();
                }
                OnProgress(1.0);
                return result;
            }
            finally
            {
                // Fires on success, failure and abort alike; on success it comes after Progress 1.
                Complete?.Invoke(this, EventArgs.Empty);
            }
        }

        protected void ExecuteAsync(Func<T> func, Action<T> onSuccess, Action<Exception> onError)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                T result;
                try
                {
                    result = Execute(func);
                }
                catch (Exception ex)
                {
                    // Runs on the pool thread, and onSuccess is then not called.
                    onError?.Invoke(ex);
                    return;
                }
                // Outside the try, so an exception from onSuccess is not sent to onError.
                onSuccess?.Invoke(result);
            });
        }
    }
}
