/*
 * Execute creates a client from the options under lockToken, wires its three progress events into
 * the base OnProgress callback, runs the caller's function and turns WebApiRequestException into
 * RequestAbortedException, all inside the base RequestBase.Execute. Abort goes through onAbort to
 * AbortApiClient, which takes the same lock, so it sees either no client or the one just created.
 * ExecuteAsync runs Execute through delegate BeginInvoke and reports through the optional
 * handlers.
 */
using System;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;

/// <summary>
/// Runs a function against a fresh ApiClient taken from the options, mapping the client's upload,
/// response and download progress phases onto one 0..1 progress range.
/// </summary>
internal abstract class ApiRequestBase<T> : RequestBase<T>
{
    public ApiRequestBase(RequestOptions options, double uploadProgressWidth = 0.45f, double responseProgressWidth = 0.1f)
        : base(null)
    {
        if (options == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128347508));
        }
        // Each width must lie in 0..1, and so must their sum, so the download phase gets the
        // non-negative remainder 1 - upload - response; with the defaults 0.45 and 0.1 that
        // remainder is 0.45.
        if (uploadProgressWidth < 0.0 || uploadProgressWidth > 1.0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.sn(1128339250));
        }
        if (responseProgressWidth < 0.0 || responseProgressWidth > 1.0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.sn(1128339446));
        }
        if (uploadProgressWidth + responseProgressWidth > 1.0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings.sn(1128339379));
        }
        this.clientFactory = options;
        this.uploadProgressWidth = uploadProgressWidth;
        this.responseProgressWidth = responseProgressWidth;
        // Stored in the base's onAbort field, so aborting through it reaches the client of the
        // current Execute.
        this.onAbort = new Action(this.AbortApiClient);
    }

    protected T Execute(Func<ApiClient, T> func)
    {
        if (func == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128339034));
        }
        return base.Execute(delegate
        {
            lock (this.lockToken)
            {
                // Each call replaces the field with a new client; AbortApiClient takes the same
                // lock, so it reads either the previous value or this new client.
                this.apiClient = this.clientFactory.CreateClient();
            }
            ProgressDelegate method = new ProgressDelegate(base.OnProgress);
            // num carries the value returned by each ProgressDelegateExtensions.Invoke call into
            // the next one and is shared by all three handlers.
            double num = 0.0;
            this.apiClient.AddUploadProgressHandler(delegate(object sender, ProgressEventArgs args)
            {
                // Every phase is scaled by 0.99 so progress stays below 1 until the request itself
                // completes; e.g. upload at 50% with width 0.45 reports about 0.223.
                num = ProgressDelegateExtensions.Invoke(method, args.Progress * this.uploadProgressWidth * 0.99f, num);
            });
            this.apiClient.AddResponseProgressHandler(delegate(object sender, ProgressEventArgs args)
            {
                // Response progress starts after the whole upload width; with the defaults,
                // response at 50% reports (0.45 + 0.05) * 0.99 = 0.495.
                num = ProgressDelegateExtensions.Invoke(method, (this.uploadProgressWidth + args.Progress * this.responseProgressWidth) * 0.99f, num);
            });
            this.apiClient.AddDownloadProgressHandler(delegate(object sender, ProgressEventArgs args)
            {
                // Download fills the remaining width, so at 100% it reports exactly 0.99 whatever
                // the two widths are.
                num = ProgressDelegateExtensions.Invoke(method, (this.uploadProgressWidth + this.responseProgressWidth + (1.0 - this.uploadProgressWidth - this.responseProgressWidth) * args.Progress) * 0.99f, num);
            });
            T result;
            try
            {
                result = func(this.apiClient);
            }
            catch (WebApiRequestException innerException)
            {
                throw new RequestAbortedException(innerException);
            }
            return result;
        });
    }

    protected void ExecuteAsync(Func<ApiClient, T> func, Action<T> resultHandler, Action<Exception> exceptionHandler)
    {
        Action action = delegate
        {
            T result;
            try
            {
                result = this.Execute(func);
            }
            catch (Exception ex)
            {
                // With a handler, every exception goes to it and the result handler is skipped;
                // without one it is rethrown and then swallowed by the EndInvoke callback.
                if (exceptionHandler != null)
                {
                    exceptionHandler(ex);
                    return;
                }
                throw;
            }
            if (resultHandler != null)
            {
                resultHandler(result);
            }
        };

        action.BeginInvoke(delegate(IAsyncResult ar)
        {
            try
            {
                action.EndInvoke(ar);
            }
            catch (Exception)
            {
                // An exception left unhandled on the pool thread would end the process.
            }
        }, null);
    }

    private void AbortApiClient()
    {
        lock (this.lockToken)
        {
            if (this.apiClient != null)
            {
                this.apiClient.Abort();
            }
        }
    }

    private double uploadProgressWidth;

    private RequestOptions clientFactory;

    protected ApiClient apiClient;

    private double responseProgressWidth;
}
