/*
 * Adapts an Action<ApiClient> to the function-based ApiRequestBase: Invoke runs the action and
 * yields a null object result, which ExecuteAsync drops before calling the argument-free result
 * handler.
 */
using System;
using Lantevex.QuataTor.Common.Utilities.Requests;

internal sealed class ActionRequest : ApiRequestBase<object>, IRequest, IRequestBase
{
    protected Action<ApiClient> action;

    public ActionRequest(RequestOptions clientFactory, Action<ApiClient> action, double uploadProgressWidth = 0.45f, double responseProgressWidth = 0.1f)
        : base(clientFactory, uploadProgressWidth, responseProgressWidth)
    {
        if (action == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128339234));
        }
        this.action = action;
    }

    public void Execute()
    {
        base.Execute((ApiClient a) => this.Invoke(a));
    }

    public void ExecuteAsync(Action resultHandler, Action<Exception> exceptionHandler)
    {
        base.ExecuteAsync(delegate(ApiClient a)
        {
            return this.Invoke(a);
        }, delegate(object _)
        {
            // The null result from Invoke is never passed on; callers only learn that the action
            // finished.
            resultHandler();
        }, exceptionHandler);
    }

    private object Invoke(ApiClient apiClient)
    {
        this.action(apiClient);
        return null;
    }
}
