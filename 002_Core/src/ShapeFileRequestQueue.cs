/*
 * Queues download jobs for the data, preview and icon files of online shapes. Each Download method
 * builds a closure that creates a repository request and hands it to ExecuteRequest. It stores
 * that closure under syncRoot, keyed by the shape, and then calls StartNextWork. CreateWork hands
 * out one closure per call, taking data requests first, then previews, then icons, in arrival
 * order within each list. OnCancelling drops queued closures for one shape, or for all shapes.
 */
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class ShapeFileRequestQueue : RequestRunner, IItemDownloader, IDisposable
{
    /// <summary>
    /// Each closure is keyed by its shape so that OnCancelling can find it; the repository request
    /// is created only when the closure runs, not when it is queued.
    /// </summary>
    List<KeyValuePair<OnlineShape, Action>> iconRequests = new List<KeyValuePair<OnlineShape, Action>>();
    List<KeyValuePair<OnlineShape, Action>> previewRequests = new List<KeyValuePair<OnlineShape, Action>>();
    List<KeyValuePair<OnlineShape, Action>> shapeDataRequests = new List<KeyValuePair<OnlineShape, Action>>();

    public ShapeFileRequestQueue(IShapeLibraryManager shapeLibraryManager, Lantevex.QuataTor.Data.ShapeLibrary.Online.IShapeLibraryRepository shapeLibraryRepository) : base(shapeLibraryManager, shapeLibraryRepository)
    {
    }

    /// <summary>
    /// The optional item defaults to null and is passed on to AbortRequests unchanged.
    /// </summary>
    public void CancelItemDownload(OnlineShape item = null)
    {
        AbortRequests(item);
    }

    public void DownloadItemFile(OnlineShape item, Action<Stream> onLoaded, Action onFinished, Action<Exception> onError, AccountCredentials accountCredentials)
    {
        lock (syncRoot)
        {
            shapeDataRequests.Add(new KeyValuePair<OnlineShape, Action>(item, () =>
            {
                // The casts require the shape's library and categories to be the online types; any
                // other type throws InvalidCastException when the closure runs, not when it is
                // queued.
                var request = repository.GetShapeData(((OnlineShapeLibrary)item.Category.ShapeLibrary).Id, ((OnlineCategory)item.Category.RootCategory).Id, ((OnlineCategory)item.Category).GetCategoryPath(), item.GetShapeId(), accountCredentials);
                // The abort predicate is fixed to false, so this check never cuts a data download
                // short.
                ExecuteRequest(item, request, () => false, onLoaded, onFinished, onError);
            }));
        }
        // StartNextWork is called after the lock has been released.
        StartNextWork();
    }

    public void DownloadItemIcon(OnlineShape item, Action<Stream> onLoaded, Action onFinished, Action<Exception> onError, AccountCredentials accountCredentials)
    {
        lock (syncRoot)
        {
            iconRequests.Add(new KeyValuePair<OnlineShape, Action>(item, delegate
            {
                var request = repository.GetShapeIconFile(((OnlineShapeLibrary)item.Category.ShapeLibrary).Id, ((OnlineCategory)item.Category.RootCategory).Id, ((OnlineCategory)item.Category).GetCategoryPath(), item.GetShapeId(), accountCredentials);
                // This predicate can be true only when the manager is a FileDownloadManager and its
                // ShouldAbortDownloadIcon returns true for the item. Any other manager gets false.
                ExecuteRequest(item, request, () => { FileDownloadManager downloadManager = manager as FileDownloadManager; return (downloadManager != null) && downloadManager.ShouldAbortDownloadIcon(item); }, onLoaded, onFinished, onError);
            }));
        }
        StartNextWork();
    }

    public void DownloadItemPreview(OnlineShape item, Action<Stream> onLoaded, Action onFinished, Action<Exception> onError, AccountCredentials accountCredentials)
    {
        lock (syncRoot)
        {
            previewRequests.Add(new KeyValuePair<OnlineShape, Action>(item, delegate
            {
                var request = repository.GetShapePreviewFile(((OnlineShapeLibrary)item.Category.ShapeLibrary).Id, ((OnlineCategory)item.Category.RootCategory).Id, ((OnlineCategory)item.Category).GetCategoryPath(), item.GetShapeId(), accountCredentials);
                // Like data downloads, previews get an abort predicate that is always false.
                ExecuteRequest(item, request, () => false, onLoaded, onFinished, onError);
            }));
        }
        StartNextWork();
    }

    /// <summary>
    /// Example: with one icon and one preview queued, the first call returns the preview, the next
    /// returns the icon, and a third returns null because every list is empty.
    /// </summary>
    protected override Action CreateWork()
    {
        Action action = null;
        lock (syncRoot)
        {
            if (shapeDataRequests.Count > 0)
            {
                KeyValuePair<OnlineShape, Action> pair = shapeDataRequests[0];
                action = pair.Value;
                shapeDataRequests.RemoveAt(0);
            }
            else if (previewRequests.Count > 0)
            {
                KeyValuePair<OnlineShape, Action> pair2 = previewRequests[0];
                action = pair2.Value;
                previewRequests.RemoveAt(0);
            }
            else if (iconRequests.Count > 0)
            {
                action = iconRequests[0].Value;
                iconRequests.RemoveAt(0);
            }
        }
        return action;
    }

    /// <summary>
    /// A null argument empties all three lists. Otherwise entries are removed when their shape key
    /// is the same object by reference. Closures that CreateWork has already handed out are no
    /// longer in the lists, so this method does not touch them.
    /// </summary>
    protected override void OnCancelling(object obj)
    {
        lock (syncRoot)
        {
            if (obj != null)
            {
                iconRequests.RemoveAll(pair => (object)pair.Key == obj);
                previewRequests.RemoveAll(pair => (object)pair.Key == obj);
                shapeDataRequests.RemoveAll(pair => (object)pair.Key == obj);
            }
            else
            {
                iconRequests.Clear();
                previewRequests.Clear();
                shapeDataRequests.Clear();
            }
        }
    }
}
