using System;

namespace Lantevex.QuataTor.Common.Utilities.Requests
{
    /// <summary>A request that runs a delegate; its abort delegate stops the work. The creator reports progress through OnProgress.</summary>
    public class Request : RequestBase<object>, IRequest
    {
        private readonly Action execute;

        public Request(Action execute, Action abort)
            : base(abort)
        {
            this.execute = execute;
        }

        public void Execute()
        {
            // Adapts the Action to the Func<object> that RequestBase runs, and discards the null
            // result.
            Execute(() => { execute(); return null; });
        }

        public void ExecuteAsync(Action onSuccess, Action<Exception> onError)
        {
            // onSuccess gets no argument; every failure, RequestAbortedException included, goes to
            // onError.
            ExecuteAsync(() => { execute(); return null; }, _ => onSuccess?.Invoke(), onError);
        }
    }

    public class Request<T> : RequestBase<T>, IRequest<T>
    {
        private readonly Func<T> execute;

        public Request(Func<T> execute, Action abort)
            : base(abort)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Throws RequestAbortedException when aborted; Complete fires either way.
        /// </summary>
        public T Execute()
        {
            return Execute(execute);
        }

        public void ExecuteAsync(Action<T> onSuccess, Action<Exception> onError)
        {
            ExecuteAsync(execute, onSuccess, onError);
        }
    }
}
