using System;

using Lantevex.QuataTor.Common.Utilities.Requests;

/// <summary>
/// Request that runs a given delegate against the API client.
/// </summary>
/// <typeparam name="T">Type of the request result.</typeparam>
internal sealed class DelegateRequest<T> : ApiRequestBase<T>, IRequest<T>, IRequestBase
{
    #region Fields

    /// <summary>
    /// Set only by the constructor, which rejects null, so it is never null afterwards.
    /// </summary>
    protected Func<ApiClient, T> executor;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegateRequest{T}"/> class.
    /// </summary>
    /// <param name="options">Options of the request.</param>
    /// <param name="executor">Delegate that performs the request.</param>
    /// <param name="uploadProgressWidth">Share of the progress range given to the upload.</param>
    /// <param name="responseProgressWidth">Share of the progress range given to the response.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="executor"/> is NULL.</exception>
    public DelegateRequest(
        RequestOptions options,
        Func<ApiClient, T> executor,
        double uploadProgressWidth = 0.44999998807907104,
        double responseProgressWidth = 0.10000000149011612
    )
        : base(options, uploadProgressWidth, responseProgressWidth)
    {
        if (executor == null)
        {
            throw new ArgumentNullException(ResourceStrings.Get(1128339234));
        }
        this.executor = executor;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Executes the request synchronously.
    /// </summary>
    /// <returns>The result of the request.</returns>
    public T Execute()
    {
        // Run forwards to the same executor used by ExecuteAsync, so both paths run identical
        // client code.
        return Execute(Run);
    }

    /// <summary>
    /// Executes the request asynchronously.
    /// </summary>
    /// <param name="onSuccess">Called with the result.</param>
    /// <param name="onError">Called with the error.</param>
    public void ExecuteAsync(Action<T> onSuccess, Action<Exception> onError)
    {
        // Results and errors arrive through the callbacks instead of a return value or exception.
        ExecuteAsync(client => executor(client), onSuccess, onError);
    }

    #endregion

    #region Private Methods

    private T Run(ApiClient client)
    {
        return executor(client);
    }

    #endregion
}
