using System;

namespace Lantevex.QuataTor.Common.Utilities.Requests
{
    /// <summary>Wraps a request so that its progress only rises and each value is reported once.</summary>
    public class RequestWithProgressManager<T> : RequestBase<T>, IRequest<T>
    {
        private readonly IRequest<T> request;

        /// <summary>
        /// NaN compares false with everything, so the first report always passes.
        /// </summary>
        private double lastProgress = double.NaN;

        public RequestWithProgressManager(IRequest<T> request)
            : base(() => request.Abort(true))
        {
            this.request = request;
            request.Progress += (s, e) => OnProgress(e.Progress);
        }

        public override void OnProgress(double progress)
        {
            lock (lockToken)
            {
                // Check and store share one lock so concurrent reports cannot both pass; 0.5 after
                // 0.6 or 0.5 is dropped.
                if (progress <= lastProgress)
                {
                    return;
                }
                lastProgress = progress;
            }
            base.OnProgress(progress);
        }

        public T Execute()
        {
            return Execute(request.Execute);
        }

        public void ExecuteAsync(Action<T> onSuccess, Action<Exception> onError)
        {
            ExecuteAsync(request.Execute, onSuccess, onError);
        }
    }

    public class RequestWithProgressManager : RequestWithProgressManager<object>, IRequest
    {
        public RequestWithProgressManager(IRequest request)
            : base(new Request<object>(() => { request.Execute(); return null; }, () => request.Abort(true)))
        {
            // Progress comes from the untyped request itself, not the adapter given to the base.
            request.Progress += (s, e) => OnProgress(e.Progress);
        }

        public new void Execute()
        {
            base.Execute();
        }

        public void ExecuteAsync(Action onSuccess, Action<Exception> onError)
        {
            // The result, always null here, is dropped.
            ExecuteAsync(_ => onSuccess?.Invoke(), onError);
        }
    }
}
