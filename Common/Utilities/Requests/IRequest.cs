using System;

namespace Lantevex.QuataTor.Common.Utilities.Requests
{
    /// <summary>What every request offers besides running: abort, progress and completion.</summary>
    public interface IRequestBase
    {
        bool IsAborted { get; }

        event EventHandler<ProgressEventArgs> Progress;

        event EventHandler Complete;

        /// <summary>Marks the request aborted and runs its abort action, at once when <paramref name="wait"/> is true, else on the thread pool.</summary>
        void Abort(bool wait);
    }

    public interface IRequest : IRequestBase
    {
        void Execute();

        void ExecuteAsync(Action onSuccess, Action<Exception> onError);
    }

    public interface IRequest<T> : IRequestBase
    {
        T Execute();

        void ExecuteAsync(Action<T> onSuccess, Action<Exception> onError);
    }
}
