/*
 * Schedules downloads of root-category icons and screenshots through the RequestRunner base. Each
 * Download call queues a closure under syncRoot and then calls StartNextWork, and CreateWork hands
 * out one queued closure at a time, with screenshots always taken before icons. A queued closure
 * builds its repository request and calls ExecuteRequest only when it runs, using the category and
 * credentials it captured when it was queued. Cancelling by category removes that category's
 * pending entries from both queues, and a null key clears both queues.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

/// <summary>
/// Queues and manages background downloads of root category images.
/// </summary>
internal sealed class RootCategoryImageQueue : RequestRunner, IDisposable, ICategoryDownloader
{
    #region Variables

    /// <summary>
    /// Icon downloads.
    /// </summary>
    private readonly List<KeyValuePair<OnlineCategory, Action>> _iconsQueue = new List<KeyValuePair<OnlineCategory, Action>>();

    /// <summary>
    /// Screenshot downloads, which take priority.
    /// </summary>
    private readonly List<KeyValuePair<OnlineCategory, Action>> _screenshotsQueue = new List<KeyValuePair<OnlineCategory, Action>>();

    #endregion

    #region Functions

    public RootCategoryImageQueue(IShapeLibraryManager manager, IShapeLibraryRepository repository)
        : base(manager, repository)
    {
    }

    public void CancelCategoryDownload(OnlineCategory category = null)
    {
        AbortRequests(category);
    }

    public void DownloadCategoryIcon(OnlineCategory category, Action<System.IO.Stream> readAction,
        Action doneAction, Action<Exception> error, AccountCredentials credentials)
    {
        // Only icons are restricted to root categories; screenshot requests are queued for any
        // category.
        if (category.RootCategory != category)
            throw new ArgumentException(StringTable.ni(-456606405), StringTable.ni(-456612468));

        lock (syncRoot)
            _iconsQueue.Add(new KeyValuePair<OnlineCategory, Action>(category, () =>
            {
                // The cast to OnlineShapeLibrary happens when the closure runs, so a category from
                // another library type fails at download time rather than when it is queued.
                IRequest<System.IO.Stream> request = repository.GetRootCategoryIconFile(((OnlineShapeLibrary)category.ShapeLibrary).Id, category.Id, credentials);
                // The abort check is evaluated when the request runs, not when it is
                // queued.
                Func<bool> shouldAbortDownloadIcon = () => { var downloadManager = manager as FileDownloadManager; return downloadManager != null && downloadManager.ShouldAbortDownloadIcon(category); };
                ExecuteRequest<System.IO.Stream>(category, request, shouldAbortDownloadIcon, readAction, doneAction, error);
            }));
        StartNextWork();
    }

    public void DownloadCategoryScreenshot(OnlineCategory category, Action<System.IO.Stream> readAction, 
        Action doneAction, Action<Exception> error, AccountCredentials credentials)
    {
        lock (syncRoot)
            _screenshotsQueue.Add(new KeyValuePair<OnlineCategory, Action>(category, () =>
            {
                IRequest<System.IO.Stream> request = repository.GetRootCategoryScreenshotFile(((OnlineShapeLibrary)category.ShapeLibrary).Id, category.Id, credentials);
                // Screenshot downloads pass an abort predicate that is always false, unlike icons,
                // which ask a FileDownloadManager when the manager is one.
                ExecuteRequest<System.IO.Stream>(category, request, () => false,
                    readAction, doneAction, error);
            }));
        StartNextWork();
    }

    protected override Action CreateWork()
    {
        Action action = null;
        // Returns null when both queues are empty. Screenshots are checked first, so a steady
        // stream of screenshot requests keeps icons waiting.
        lock (syncRoot)
            if (_screenshotsQueue.Count > 0)
            {
                var _user = _screenshotsQueue[0];
                action = _user.Value;
                _screenshotsQueue.RemoveAt(0);
            }
            else if (_iconsQueue.Count > 0)
            {
                action = _iconsQueue[0].Value;
                _iconsQueue.RemoveAt(0);
            }

        return action;
    }

    protected override void OnCancelling(object key)
    {
        lock (syncRoot)
            if (key != null)
            {
                // Entries are matched by reference, because p.Key is compared with a key typed as
                // object.
                _iconsQueue.RemoveAll(p => p.Key == key);
                _screenshotsQueue.RemoveAll(p => p.Key == key);
            }
            else
            {
                _iconsQueue.Clear();
                _screenshotsQueue.Clear();
            }
    }

    #endregion
}
