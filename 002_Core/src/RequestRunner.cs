/*
 * Runs request work on background delegates and keeps the requests in flight listed per key so
 * they can be aborted. StartNextWork takes one work item from the subclass's CreateWork and
 * invokes it asynchronously, and each item's completion calls StartNextWork again, so a chain
 * continues until CreateWork returns null or the connection limit is reached. ExecuteRequest lists
 * a request under its key in pendingRequests while it executes and removes it afterward.
 * AbortRequests aborts the listed requests for one key, or for all keys when the key is null, then
 * waits until they are gone from the list. All shared state is guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

internal abstract class RequestRunner : IDisposable
{
    protected readonly object syncRoot = new object();
    protected IShapeLibraryManager manager;
    /// <summary>
    /// Maps each key to the requests currently executing under it, and a key is removed once its
    /// list becomes empty, which is what the wait loop in AbortRequests polls for.
    /// </summary>
    protected IDictionary<object, IList<IRequestBase>> pendingRequests = new Dictionary<object, IList<IRequestBase>>();
    protected IShapeLibraryRepository repository;
    // Work taken from the queues and not yet ended, and the keys cancelled meanwhile (syncRoot for all), so work
    // taken before a cancel does not start its request after it.
    int runningWork;
    readonly HashSet<object> cancelledKeys = new HashSet<object>();

    public RequestRunner(IShapeLibraryManager requestMan, IShapeLibraryRepository repo)
    {
        manager = requestMan;
        repository = repo;
    }

    public IShapeLibraryManager Manager
    {
        get
        {
            return manager;
        }
    }

    protected void AbortRequests(object key)
    {
        IList<IRequestBase> reqs = null;

        lock (syncRoot)
        {
            OnCancelling(key);

            if (runningWork > 0)
            {
                // A null key means cancel everything, so syncRoot itself is stored as the marker
                // that ExecuteRequest checks for.
                cancelledKeys.Add(key ?? syncRoot);
            }

            reqs = null;

            if (key != null)
            {
                pendingRequests.TryGetValue(key, out reqs);
            }
            else
            {
                reqs = (from kvp in pendingRequests
                        from req in kvp.Value
                        select req).ToList();
            }

            if (reqs != null)
            {
                foreach (var req in reqs)
                {
                    req.Abort(true);
                }
            }
        }

        // Blocks the caller, sleeping 1 ms between checks, until every aborted request's finally
        // block in ExecuteRequest has removed it; for a null key it waits until the whole map is
        // empty.
        while (true)
        {
            lock (syncRoot)
            {
                if (key == null && pendingRequests.Count == 0)
                {
                    break;
                }
                else if (key != null && !pendingRequests.ContainsKey(key))
                {
                    break;
                }
            }

            System.Threading.Thread.Sleep(1);
        }
    }

    public void Dispose()
    {
        AbortRequests(null);
    }

    /// <summary>
    /// finallyCallback runs on every path, including the early returns. An exception thrown by
    /// successCallback is also passed to exceptionCallback, and RequestAbortedException is
    /// swallowed without calling exceptionCallback.
    /// </summary>
    protected void ExecuteRequest<T>(object key, IRequest<T> request, Func<bool> checkAbort, Action<T> successCallback, Action finallyCallback, Action<Exception> exceptionCallback)
    {
        try
        {
            if (request.IsAborted)
            {
                return;
            }

            if (checkAbort())
            {
                return;
            }

            try
            {
                IList<IRequestBase> list = null;

                lock (syncRoot)
                {
                    // This check and the registration below sit in one lock, so a request is
                    // either aborted by AbortRequests or refused here, and a cancel cannot fall in
                    // between.
                    if (cancelledKeys.Contains(key) || cancelledKeys.Contains(syncRoot))
                    {
                        return;
                    }

                    if (pendingRequests.TryGetValue(key, out list))
                    {
                        list.Add(request);
                    }
                    else
                    {
                        pendingRequests.Add(key, new List<IRequestBase>
                            {
                                request
                            });
                    }
                }

                T result;

                try
                {
                    result = request.Execute();
                }
                finally
                {
                    // Deregistration sits in a finally so that an aborted or failing request still
                    // leaves the map, letting AbortRequests stop waiting.
                    lock (syncRoot)
                    {
                        list = null;

                        if (pendingRequests.TryGetValue(key, out list))
                        {
                            list.Remove(request);

                            if (list.Count == 0)
                            {
                                pendingRequests.Remove(key);
                            }
                        }
                    }
                }

                successCallback(result);
            }
            catch (Exception ex)
            {
                if (!(ex is RequestAbortedException))
                {
                    exceptionCallback(ex);
                    return;
                }
            }
        }
        finally
        {
            finallyCallback();
        }
    }

    protected void StartNextWork()
    {
        lock (syncRoot)
        {
            // Counts requests across all keys; for example, with a limit of 4 and 4 requests
            // executing, no new work starts until a completion calls this method again.
            if (pendingRequests.SelectMany(kvp => kvp.Value).Count() >= manager.GetMaxConcurrentConnections())
            {
                return;
            }

            var action = CreateWork();

            if (action != null)
            {
                runningWork++;
                action.BeginInvoke(new AsyncCallback(res =>
                    {
                        try
                        {
                            action.EndInvoke(res);
                        }
                        catch (Exception)
                        {
                        }
                        lock (syncRoot)
                        {
                            // Once no work is running, nothing remains that was taken before a
                            // cancel, so the cancelled keys are cleared and new work for those
                            // keys can run.
                            if (--runningWork == 0)
                            {
                                cancelledKeys.Clear();
                            }
                        }
                        StartNextWork();
                    }), null);
            }
        }
    }

    protected abstract Action CreateWork();
    protected abstract void OnCancelling(object key);
}
