/*
 * Keeps a local shape library in step with an online shape library service, and sends local edits
 * such as renames, new or deleted root categories and new users to the service before applying
 * them locally. Each public operation returns a deferred request: it checks the shared cancel
 * flag, registers itself in the shared request list so that CancelAllRequests can abort it, and
 * suspends the background update while its own server call runs. Once Load completes, a background
 * worker calls Update whenever the scheduled time has passed. Update runs Refresh, which fetches
 * the library entity and passes it to SyncFromEntity to change root categories and properties. A
 * local change counter works as an optimistic concurrency check: a sync is rejected when the
 * library changed by anything other than the sync itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibraryUser;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;

/// <summary>
/// Online variant of the shape library base class. Server identity (id and revision), update
/// scheduling, failure backoff and in-flight request tracking are kept here, while local category
/// storage comes from the base class.
/// </summary>
internal sealed class OnlineShapeLibrary : ShapeLibraryBase, IOnlineShapeLibrary
{
    /// <summary>
    /// Repository used for every server call: fetching the library, updating it, adding or deleting
    /// root categories, adding users and downloading root category archives.
    /// </summary>
    private readonly IShapeLibraryRepository _repo;
    private readonly AccountCredentials _credentials;
    private readonly ICategoryDownloader _categoryDownloader;
    private readonly IItemDownloader _itemDownloader;
    /// <summary>
    /// Passed unchanged to every OnlineCategory this library creates.
    /// </summary>
    private readonly bool _savePreviewImages;
    private readonly bool _saveDataFiles;
    /// <summary>
    /// When true, Refresh asks the server for categories only instead of shapes, and the
    /// first-update consistency check is skipped.
    /// </summary>
    private readonly bool _isDownloadCollection;
    /// <summary>
    /// Server id of the library. SyncFromEntity sets it only while it is still null or empty, and
    /// LoadConfig reads it from the saved config.
    /// </summary>
    private string _id;
    /// <summary>
    /// Last server revision applied locally. Null makes the next Refresh treat the local copy as
    /// outdated and request the library without a base revision.
    /// </summary>
    private int? _revision;
    /// <summary>
    /// Local change counter. It is raised on property changes, on category add, remove and change,
    /// and when the parent collection removes this library. Sync code compares it before and after
    /// its own work to detect changes made from elsewhere.
    /// </summary>
    private long _revisionCount;
    private bool _isPublic;

    /// <summary>
    /// Created once by StartUpdateWorker and stopped by CancelAllRequests.
    /// </summary>
    private Worker _updateWorker;
    /// <summary>
    /// Seconds between successful updates, before a random spread of plus or minus ten percent is
    /// applied.
    /// </summary>
    private int _updateInterval = 30;
    /// <summary>
    /// MinValue means no update has succeeded yet. Refresh uses this to decide whether to run the
    /// first-update consistency check.
    /// </summary>
    private DateTime _lastUpdated = DateTime.MinValue;
    /// <summary>
    /// UTC time after which the worker may start an update. MinValue means no update time has been
    /// scheduled yet.
    /// </summary>
    private DateTime _scheduledTime = DateTime.MinValue;
    /// <summary>
    /// Number of update failures in a row. It picks the backoff delay in the worker's error handler
    /// and is reset to zero after a successful update.
    /// </summary>
    private int _failCount;
    /// <summary>
    /// Nesting count from SuspendUpdate and ResumeUpdate. The worker starts no update while this
    /// count is above zero.
    /// </summary>
    private int _updateSuspended;
    /// <summary>
    /// Operations that are running right now. Each one adds itself while the cancel lock is held
    /// and removes itself in a finally block.
    /// </summary>
    private readonly List<IRequestBase> _requests = new List<IRequestBase>();
    /// <summary>
    /// Set once by CancelAllRequests. Every operation checks it while holding its lock token before
    /// it creates a server request, so no new request can start after cancellation.
    /// </summary>
    private readonly SynchronizedValue<bool> _cancel = new SynchronizedValue<bool>(false);
    /// <summary>
    /// Keeps track of the update that is currently running, so that concurrent Update calls wait
    /// for one another instead of overlapping.
    /// </summary>
    private readonly UpdateStateGate _updateState = new UpdateStateGate();

    /// <summary>
    /// Checks the required services for null and subscribes to the download manager's cancel hook,
    /// to credential changes and to the parent's removal event. It does not start the update
    /// worker; Load does that.
    /// </summary>
    public OnlineShapeLibrary(IShapeLibraryCollection parent,
                            int trialShapesTotal,
                            int trialShapesPerCategory,
                            IShapeLibraryArchive archive,
                            IShapeLibraryRepository shapeLibraryRepository,
                            ICategoryDownloader categoryDownloader,
                            IItemDownloader itemDownloader,
                            ICategoryCacheProvider categoryCache,
                            IShapeCacheProvider shapeCache,
                            bool isDownloadCollection,
                            AccountCredentials credentials,
                            bool savePreviewImages,
                            bool saveDataFiles)
                            : base(parent, trialShapesTotal, trialShapesPerCategory, archive, categoryCache, shapeCache, null)
    {
        if (shapeLibraryRepository == null) throw new ArgumentNullException("shapeLibraryRepository");
        if (categoryDownloader == null) throw new ArgumentNullException("categoryDownloader");
        if (itemDownloader == null) throw new ArgumentNullException("itemDownloader");
        if (credentials == null) throw new ArgumentNullException("credentials");

        _repo = shapeLibraryRepository;
        _categoryDownloader = categoryDownloader;
        // Lets listeners of this library veto icon downloads of its shapes. Dispose removes the
        // handler again.
        categoryDownloader.Manager.AddItemCancelHandler(Manager_ItemCancel);
        _itemDownloader = itemDownloader;
        _isDownloadCollection = isDownloadCollection;

        _credentials = credentials;
        // A change of credentials schedules an immediate update.
        _credentials.Changed += Credentials_Changed;

        // Listen to parent collection for online library removal.
        parent.Removed += ParentOnRemoved;

        _savePreviewImages = savePreviewImages;
        _saveDataFiles = saveDataFiles;
    }

    /// <summary>
    /// Used for a library that has a known server id. The id is saved straight away, so the config
    /// holds it before any update has run.
    /// </summary>
    public OnlineShapeLibrary(IShapeLibraryCollection parent,
                            int trialShapesTotal,
                            int trialShapesPerCategory,
                            string id,
                            IShapeLibraryArchive archive,
                            IShapeLibraryRepository shapeLibraryRepository,
                            ICategoryDownloader categoryDownloader,
                            IItemDownloader itemDownloader,
                            ICategoryCacheProvider categoryCache,
                            IShapeCacheProvider shapeCache,
                            bool isDownloadCollection,
                            AccountCredentials credentials,
                            bool savePreviewImages,
                            bool saveDataFiles) : this(parent,
                                                trialShapesTotal,
                                                trialShapesPerCategory,
                                                archive,
                                                shapeLibraryRepository,
                                                categoryDownloader,
                                                itemDownloader,
                                                categoryCache,
                                                shapeCache,
                                                isDownloadCollection,
                                                credentials,
                                                savePreviewImages,
                                                saveDataFiles)
    {
        _id = id;
        // Save writes the configuration through SaveConfig, which includes the id that was just
        // set.
        Save();
    }

    public event CancelEventHandler BeforeUpdate;

    public event EventHandler UpdateStart;

    public event EventHandler<ProgressEventArgs> UpdateProgress;

    public event EventHandler<ItemEventArgs<bool>> UpdateEnd;

    public event EventHandler<ItemEventArgs<Exception>> UpdateError;

    public event EventHandler<CancelItemEventArgs<IShape>> BeforeShapeIconDownload;

    public bool IsPublic
    {
        get
        {
            lock (SyncRoot)
            {
                return _isPublic;
            }
        }
    }

    /// <summary>
    /// Changing the interval while an update is already scheduled moves the schedule by the
    /// difference. Because the new time is counted from now, going from 30 to 60 seconds schedules
    /// the next update about 30 seconds from now. Going from 60 to 30 gives -30, which is already
    /// past, so the worker's next check is due at once.
    /// </summary>
    public int UpdateInterval
    {
        get
        {
            lock (SyncRoot)
            {
                return _updateInterval;
            }
        }

        set
        {
            lock (SyncRoot)
            {
                // Returning early when the value is unchanged avoids rescheduling with a
                // difference of zero, which would make an update due at once.
                if (_updateInterval == value)
                {
                    return;
                }

                int oldUpdateInterval = _updateInterval;
                _updateInterval = value;
                if (_scheduledTime != DateTime.MinValue)
                {
                    ScheduleUpdateTimeStamp(_updateInterval - oldUpdateInterval);
                }
            }
        }
    }

    /// <summary>
    /// Timestamp of last successful library update.
    /// </summary>
    public DateTime LastUpdated
    {
        get
        {
            lock (SyncRoot)
            {
                return _lastUpdated;
            }
        }
    }

    public string Id
    {
        get { return _id; }
    }

    /// <summary>
    /// Wraps the single property in a dictionary and uses the same path as SetProperties.
    /// </summary>
    public override IRequest SetProperty(ShapeLibraryProperty property, object value)
    {
        var d = new Dictionary<ShapeLibraryProperty, object> {{property, value}};
        return SetProperties(d);
    }

    /// <summary>
    /// Exposes the typed private request as a plain request. Executing the outer request runs the
    /// inner one, aborting it aborts the inner one without the true flag, and progress is passed
    /// through.
    /// </summary>
    public override IRequest SetProperties(Dictionary<ShapeLibraryProperty, object> propertiesToUpdate)
    {
        IRequest<IEnumerable<ShapeLibraryProperty>> s = SetProperties(propertiesToUpdate, true);

        var r = new Request(() => { s.Execute(); }, () => s.Abort(false));
        s.Progress += (o, e) => r.OnProgress(e.Progress);
        return new RequestWithProgressManager(r);
    }

    /// <summary>
    /// Cancellation comes before disposing the categories, so no running request is still using a
    /// category when it is disposed.
    /// </summary>
    public override void Dispose()
    {
        _categoryDownloader.Manager.RemoveItemCancelHandler(Manager_ItemCancel);
        CancelAllRequests();
        lock (SyncRoot)
        {
            foreach (ICategory c in _categories)
            {
                c.Dispose();
            }
        }
        base.Dispose();
    }

    /// <summary>
    /// Start the update worker once the library has been loaded.
    /// </summary>
    public override IRequest Load()
    {
        // The update worker starts only after a load that was not aborted and that left the
        // library loaded. A failed load therefore never starts background updates.
        IRequest r = base.Load();
        r.Complete += (s, e) =>
        {
            if (!r.IsAborted && IsLoaded)
            {
                StartUpdateWorker();
            }
        };
        return r;
    }

    /// <summary>
    /// Add a new root category on the server with the specified name and create its local copy.
    /// </summary>
    public override IRequest<ICategory> AddCategory(string name)
    {
        // These locals are captured by both the work and the abort lambdas. The abort lambda sets
        // the flag or aborts the inner request while holding the same lock, so an abort that
        // arrives before the request is created still stops it.
        Request<ICategory> request = null;
        IRequest<string> addRequest = null;
        bool isAbortRequested = false;

        request = new Request<ICategory>(() =>
        {
            // Step 1: Create the new root category on the service.
            var add = new AddOrUpdateRootCategoryEntity { Name = name };

            // Creating the request and registering it happen under the cancel lock. Either
            // CancelAllRequests sees this operation in its snapshot, or this code sees the cancel
            // flag and throws.
            lock (_cancel.LockToken)
            {
                if (isAbortRequested || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                addRequest = _repo.AddRootCategory(_id, add, _credentials);
                _requests.Add(request);
            }

            addRequest.Progress += (s, a) => request.OnProgress(a.Progress);

            // Holds off the background update while the server call runs. The matching
            // ResumeUpdate call is in the finally block.
            SuspendUpdate();
            try
            {
                string key = addRequest.Execute();

                // Step 2: Create local copy of the category now that it exists on the server.
                var newCategory = (OnlineCategory)FindOrCreateCategory(name);
                newCategory.SetId(key);
                // If a category with the same id already exists, the new object is disposed and
                // not added.
                AddCategoryIfUnique(newCategory);

                return newCategory;
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                isAbortRequested = true;
                if (addRequest != null)
                {
                    addRequest.Abort(false);
                }
            }
        });
        return new RequestWithProgressManager<ICategory>(request);
    }

    /// <summary>
    /// Deletes the root category on the server and then removes it locally. The cast to
    /// OnlineCategory throws for a category that did not come from this library.
    /// </summary>
    public override IRequest<bool> RemoveCategory(ICategory categoryItem)
    {
        Request<bool> removeRequest = null;
        IRequest deleteRequest = null;
        bool isAbort = false;

        removeRequest = new Request<bool>(() =>
        {
            lock (_cancel.LockToken)
            {
                if (isAbort || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                deleteRequest = _repo.DeleteRootCategory(_id, ((OnlineCategory)categoryItem).Id, _credentials);
                _requests.Add(removeRequest);
            }

            deleteRequest.Progress += (s, a) => removeRequest.OnProgress(a.Progress);

            SuspendUpdate();
            bool result;
            try
            {
                ((OnlineCategory)categoryItem).AbortAll();
                deleteRequest.Execute();

                // This will remove the category (and all subcategories) locally and publish event.
                result = base.RemoveCategory(categoryItem).Execute();
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(removeRequest);
                }
            }

            return result;
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                isAbort = true;
                if (deleteRequest != null)
                {
                    deleteRequest.Abort(false);
                }
            }
        });
        return new RequestWithProgressManager<bool>(removeRequest);
    }

    /// <summary>
    /// Schedule an update to occur on the next update thread iteration.
    /// </summary>
    /// <param name="reset">Reset the revision to force the next update to fetch the shape library from the service.</param>
    public void ScheduleUpdate(bool reset = false)
    {
        // Setting the time to now makes the next worker check start an update, unless updates are
        // suspended or the last success was less than a second ago.
        lock (SyncRoot)
        {
            if (reset)
            {
                _revision = null;
            }
            _scheduledTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Fetch the shape library definition from the service and update the local categories.
    /// Waits for an update that is already running.
    /// </summary>
    public IRequest Update(bool fetch = false)
    {
        // Only one update runs at a time. A caller that arrives while an update is running waits
        // for it to finish. It may then return without running its own refresh if the finished
        // update already covers what it asked for. The fetch argument clears the stored revision
        // so that the whole library is requested.
        Request request = null;
        IRequest<bool> refreshRequest = null;
        // Shared between the work and abort lambdas. Its lock token protects the hand-off of
        // refreshRequest.
        var isAborting = new SynchronizedValue<bool>();

        request = new Request(() =>
        {
            if (isAborting.Value)
            {
                throw new RequestAbortedException();
            }

            // Checking and claiming the running slot happen in one critical section, so two
            // callers cannot both claim it.
            bool isRunning = false;
            lock (_updateState.GetLockObject())
            {
                if (_updateState.IsRunning())
                {
                    isRunning = true;
                }
                else
                {
                    _updateState.SetCurrentRequest(request);
                    _updateState.SetRunning(true);
                    _updateState.SetPending(false);
                    // Queued records whether the running update was a full fetch. A caller waiting
                    // afterwards uses it to decide whether that update is enough for it.
                    _updateState.SetQueued(fetch);
                }
            }

            if (isRunning)
            {
                while (true)
                {
                    if (isAborting.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    // Polls until the running update has finished, checking for abort on each
                    // pass.
                    lock (_updateState.GetLockObject())
                    {
                        if (!_updateState.IsRunning())
                        {
                            if (_updateState.IsPending())
                            {
                                // After a successful update that finished while this caller
                                // waited, the caller returns without refreshing if that update was
                                // a fetch or if this caller did not ask for one. Only a fetch
                                // request that follows a non-fetch update runs again.
                                if (_updateState.IsQueued() || _updateState.IsQueued() == fetch)
                                {
                                    return;
                                }
                            }

                            _updateState.SetCurrentRequest(request);
                            _updateState.SetRunning(true);
                            _updateState.SetPending(false);
                            _updateState.SetQueued(fetch);
                            break;
                        }
                    }

                    // The one-millisecond sleep keeps the waiting loop from using the CPU in a
                    // tight spin.
                    Thread.Sleep(1);
                }
            }

            bool success = false;
            try
            {
                // The worker's own update also suspends updates, so the worker does not start a
                // second update while this one is in progress.
                SuspendUpdate();
                try
                {
                    lock (isAborting.LockToken)
                    {
                        if (isAborting.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        refreshRequest = Refresh();
                    }

                    refreshRequest.Progress += (s, a) => request.OnProgress(a.Progress);

                    // Clearing the revision after creating the refresh request still takes effect,
                    // because Refresh reads the revision only when it executes.
                    if (fetch)
                    {
                        lock (SyncRoot)
                        {
                            _revision = null;
                        }
                    }

                    try
                    {
                        success = refreshRequest.Execute();
                    }
                    catch (Exception e)
                    {
                        // On any failure the next try is put about two seconds away. A concurrency
                        // conflict is only logged, because local edits made during the sync caused
                        // it and a retry is expected to succeed. Any other error is rethrown for
                        // the caller, and for the worker's error handler to apply its backoff.
                        ScheduleUpdateTimeStamp(2);
                        if (e is ConcurrencyException)
                        {
                            Logger.Verbose(StringTable.Get(-456606098), Id);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // A result of false, for example when a listener cancelled in BeforeUpdate,
                    // changes neither the last-updated time nor the fail count.
                    if (success)
                    {
                        lock (SyncRoot)
                        {
                            _lastUpdated = DateTime.UtcNow;
                            ScheduleUpdateTimeStamp(_updateInterval);
                            _failCount = 0;
                        }
                    }
                }
                finally
                {
                    ResumeUpdate();
                }
            }
            finally
            {
                // Pending records whether this run succeeded. Callers that were waiting use it to
                // decide whether to skip their own refresh.
                lock (_updateState.GetLockObject())
                {
                    _updateState.SetPending(success);
                    _updateState.SetRunning(false);
                    _updateState.SetCurrentRequest(null);
                }
            }
        }, () =>
        {
            // Runs under the same lock that guards the creation of refreshRequest, so an abort
            // either prevents the creation or aborts the created request.
            lock (isAborting.LockToken)
            {
                isAborting.Value = true;
                if (refreshRequest != null)
                {
                    refreshRequest.Abort(false);
                }
            }
        });
        return request;
    }

    /// <summary>
    /// Calls nest, and each call needs a matching ResumeUpdate.
    /// </summary>
    public void SuspendUpdate()
    {
        lock (SyncRoot)
        {
            _updateSuspended++;
        }
    }

    /// <summary>
    /// The count never goes below zero, so an extra ResumeUpdate cannot allow updates while a later
    /// SuspendUpdate is still in force.
    /// </summary>
    public void ResumeUpdate()
    {
        lock (SyncRoot)
        {
            _updateSuspended--;
            if (_updateSuspended < 0)
            {
                _updateSuspended = 0;
            }
        }
    }

    /// <summary>
    /// Query the shape library with the current credentials and apply the returned access rights.
    /// </summary>
    public IRequest ValidatePassword()
    {
        Request p = null;
        IRequest<ShapeLibraryEntity> getShapeLibraryRequest = null;
        bool cancel = false;

        p = new Request(() =>
        {
            ShapeLibraryEntity response;
            lock (_cancel.LockToken)
            {
                if (cancel || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                // Requests the library without categories or shapes. The response is used only for
                // its access rights.
                getShapeLibraryRequest = _repo.GetShapeLibrary(_id, _revision, GetShapeLibraryIncludeOptions.None, _credentials);
                _requests.Add(p);
            }
            getShapeLibraryRequest.Progress += (s, a) => p.OnProgress(a.Progress);

            SuspendUpdate();
            try
            {
                response = getShapeLibraryRequest.Execute();
                // Access rights are applied only when the service returns them and they parse as a
                // known value. Otherwise the current rights stay as they are.
                if (response.AccessRights != null)
                {
                    ShapeLibraryAccessRights? rights = ParseAccessRights(response.AccessRights);
                    if (rights.HasValue)
                    {
                        OnAccessRightsChanged(rights.Value);
                    }
                }
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(p);
                }
            }
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                cancel = true;
                if (getShapeLibraryRequest != null)
                {
                    getShapeLibraryRequest.Abort(false);
                }
            }
        });
        return new RequestWithProgressManager(p);
    }

    /// <summary>
    /// Downloads the archive of an online root category and imports it into the given shape library.
    /// </summary>
    public IRequest<ICategory> DownloadRootCategory(ICategory category, IShapeLibrary shapeLibrary, bool overwrite)
    {
        // Both arguments are checked when this method is called, not when the returned request
        // runs.
        if (category == null)
        {
            throw new ArgumentNullException("category");
        }
        if (shapeLibrary == null)
        {
            throw new ArgumentNullException("shapeLibrary");
        }

        // Only online categories carry the server id needed to request the archive.
        var onlineCategory = category as OnlineCategory;
        if (onlineCategory == null)
        {
            throw new ArgumentException("Can only create from online root category archived entities.");
        }

        Request<ICategory> request = null;
        IRequest<Stream> archiveRequest = null;
        IRequest<ICategory> importRequest = null;
        bool isAbortRequested = false;

        request = new Request<ICategory>(() =>
        {
            // The last reported progress is passed to each report, and the value the extension
            // returns is stored for the next report.
            double lastProgress = 0d;
            ProgressDelegate reportProgress = progress => request.OnProgress(progress);

            lock (_cancel.LockToken)
            {
                if (isAbortRequested || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                archiveRequest = _repo.GetRootCategoryArchiveFile(_id, onlineCategory.Id, _credentials);
                _requests.Add(request);
            }
            // The download is mapped to 0 to 0.88 of the progress. For example, half of the
            // download reports 0.44.
            archiveRequest.Progress += (s, a) => lastProgress = ProgressDelegateExtensions.Invoke(reportProgress, a.Progress * 0.88, lastProgress);

            SuspendUpdate();
            try
            {
                using (Stream archiveStream = archiveRequest.Execute())
                {
                    // The abort check is repeated after the download, because an abort could have
                    // arrived while the archive stream was being received.
                    lock (_cancel.LockToken)
                    {
                        if (isAbortRequested || _cancel.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        // ClearOnlineConfig is passed to the import as a callback that clears the
                        // online configuration from a category archive.
                        importRequest = shapeLibrary.ImportShapesFile(archiveStream, StringTable.Get(-456605698), ClearOnlineConfig, overwrite);
                    }
                    // The import is mapped to 0.88 to 0.99. For example, an import at 0.5 reports
                    // 0.88 + 0.055 = 0.935.
                    importRequest.Progress += (s, a) => lastProgress = ProgressDelegateExtensions.Invoke(reportProgress, 0.88 + a.Progress * 0.11, lastProgress);

                    ICategory importedCategory = importRequest.Execute();
                    // The source label can be set only on categories that derive from
                    // CategoryBase. Other category types are returned unchanged.
                    var localCategory = importedCategory as CategoryBase;
                    if (localCategory != null)
                    {
                        localCategory.SetSource(StringTable.Get(-456605741));
                    }

                    return importedCategory;
                }
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                isAbortRequested = true;
                if (archiveRequest != null)
                {
                    archiveRequest.Abort(false);
                }
                if (importRequest != null)
                {
                    importRequest.Abort(false);
                }
            }
        });
        return new RequestWithProgressManager<ICategory>(request);
    }

    /// <summary>
    /// Add a user to gives another user read access to this shape library. If AccessRights.Own are passed,
    /// the user becomes a co-owner. This operation is only available if the current user already has
    /// AccessRights.Own rights.
    /// </summary>
    public IRequest AddUser(string name, string emailAddress, ShapeLibraryAccessRights accessRights)
    {
        Request p = null;
        IRequest addUserRequest = null;
        bool isAbortRequested = false;

        // The access rights are sent as the enum's name, using ToString.
        p = new Request(() =>
        {
            var add = new AddOrUpdateShapeLibraryUserEntity
            {
                Name = name,
                EmailAddress = emailAddress,
                AccessRights = accessRights.ToString()
            };

            lock (_cancel.LockToken)
            {
                if (isAbortRequested || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                addUserRequest = _repo.AddShapeLibraryUser(_id, add, _credentials);
                _requests.Add(p);
            }
            addUserRequest.Progress += (o, a) => p.OnProgress(a.Progress);

            SuspendUpdate();
            try
            {
                addUserRequest.Execute();
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(p);
                }
            }
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                isAbortRequested = true;
                if (addUserRequest != null)
                {
                    addUserRequest.Abort(false);
                }
            }
        });
        return new RequestWithProgressManager(p);
    }

    /// <summary>
    /// If an online root category with the same id already exists, discard the new one.
    /// </summary>
    internal override void AddCategoryIfUnique(ICategory item)
    {
        // Categories that are not online categories have no server id and go straight to the base
        // check.
        var onlineItem = item as OnlineCategory;
        if (onlineItem != null)
        {
            bool contains;
            lock (SyncRoot)
            {
                // The check compares server ids rather than names, so two root categories with the
                // same name but different ids are both kept.
                contains = _categories.Any(element =>
                {
                    var other = element as OnlineCategory;
                    return other != null && other.Id == onlineItem.Id;
                });
            }

            if (contains)
            {
                Logger.Verbose("Removing category {0}({1})", item.Name, onlineItem.Id);
                item.Dispose();
                return;
            }
        }
        base.AddCategoryIfUnique(item);
    }

    /// <summary>
    /// Every category created from an archive becomes an OnlineCategory that shares this library's
    /// repository, credentials, downloaders, caches and save flags.
    /// </summary>
    internal override CategoryBase CreateCategory(ICategoryArchive archive)
    {
        return new OnlineCategory(this, archive, _repo, _credentials, _categoryDownloader, _itemDownloader, CategoryCacheProvider, ShapeCacheProvider, _savePreviewImages, _saveDataFiles);
    }

    /// <summary>
    /// Stops all activity. It stops the update worker, aborts the running update, sets the cancel
    /// flag so new operations throw, and then aborts every registered operation and every
    /// category's pending work.
    /// </summary>
    internal void CancelAllRequests()
    {
        // The worker is stopped first, so it cannot start a new update after the running one has
        // been aborted.
        if (_updateWorker != null)
        {
            _updateWorker.Stop(true);
        }

        List<IRequestBase> requests;
        List<ICategory> categories;

        lock (_updateState.GetLockObject())
        {
            if (_updateState.IsRunning())
            {
                _updateState.GetCurrentRequest().Abort(true);
            }
        }

        // Both lists are copied while the lock is held. The aborts then run outside the lock, and
        // operations that remove themselves from the request list in their finally blocks do not
        // change the list being iterated.
        lock (_cancel.LockToken)
        {
            _cancel.Value = true;
            requests = new List<IRequestBase>(_requests);
            categories = new List<ICategory>(_categories);
        }

        foreach (IRequestBase cancelRequest in requests)
        {
            cancelRequest.Abort(true);
        }

        // The cast assumes that every category in this library is an OnlineCategory.
        foreach (ICategory cancelCategory in categories)
        {
            ((OnlineCategory)cancelCategory).AbortAll();
        }
    }

    /// <summary>
    /// Remove outdated root categories, then update or add the root categories described by the entity,
    /// and finally apply the remaining shape library properties.
    /// </summary>
    internal IRequest<long> SyncFromEntity(ShapeLibraryEntity entity)
    {
        // Applies a server entity to local state and returns how many local changes it made. Every
        // step checks that the counter still matches the value it expects, and throws
        // ConcurrencyException if some other code changed the library in the meantime.
        Request<long> request = null;
        IRequest<long> activeRequest = null;
        var isAbortRequested = new SynchronizedValue<bool>();
        long startVersion;
        long currentVersion;

        // Both values are taken when the request is created. A change between creation and
        // execution is therefore detected as a conflict by the first check.
        lock (SyncRoot)
        {
            startVersion = _revisionCount;
            currentVersion = _revisionCount;
        }

        request = new Request<long>(() =>
        {
            lock (SyncRoot)
            {
                if (currentVersion != _revisionCount)
                {
                    throw new ConcurrencyException();
                }
            }

            if (entity.Categories != null)
            {
                float progressBase = 0f;

                // First, remove all root categories that no longer exist.
                if (!entity.FromRevision.HasValue)
                {
                    // A missing FromRevision means the entity is a full definition, so any local
                    // online category whose id is absent from it is removed.
                    int count = _categories.Count;
                    // The loop runs backwards, so removing one entry does not shift the indexes of
                    // entries that have not been visited yet.
                    for (int index = count - 1; index >= 0; index--)
                    {
                        lock (SyncRoot)
                        {
                            if (currentVersion != _revisionCount)
                            {
                                throw new ConcurrencyException();
                            }

                            var onlineCategory = _categories[index] as OnlineCategory;
                            if (onlineCategory != null
                                && entity.Categories.Select(rc => rc.Value).FirstOrDefault(rc => rc != null && rc.Id == onlineCategory.Id) == null)
                            {
                                Logger.Verbose("Removing category {0}.", onlineCategory.Id);
                                _categories.Remove(onlineCategory);
                            }

                            // The expected value is taken again after each removal, because the
                            // removal itself can raise the counter. Otherwise it would look like
                            // an outside change.
                            currentVersion = _revisionCount;
                        }

                        if (isAbortRequested.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        // Removal uses the first 3 percent of the progress. With 4 categories, the
                        // index goes from 3 down to 0 and reports 0.0075, 0.015, 0.0225 and 0.03.
                        request.OnProgress((float)(count - index) / count * 0.03f);
                    }

                    // With no local categories, no progress was used, so the sync scale starts at
                    // zero.
                    if (count > 0)
                    {
                        progressBase = 0.03f;
                    }
                }

                // Each root is weighted by its subcategory and shape count plus one, so even an
                // empty root counts toward the progress. For example, roots with 5 and 0 items
                // give a total of 6 + 1 = 7.
                int totalWork = 0;
                int completedWork = 0;
                var shapeCountOfRootCategories = new Dictionary<string, int>();
                foreach (KeyValuePair<string, RootCategoryEntity> item in entity.Categories)
                {
                    int shapeCountInRoot = CountShapesInTree(item.Value);
                    shapeCountOfRootCategories.Add(item.Key, shapeCountInRoot);
                    totalWork = totalWork + shapeCountInRoot + 1;
                }

                if (isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                // Second, update or add root categories from the entity.
                foreach (KeyValuePair<string, RootCategoryEntity> entityPair in entity.Categories)
                {
                    // Looks up by the dictionary key. This assumes the key is the server id of the
                    // root category.
                    OnlineCategory existingCategory = FindOnlineCategory(entityPair.Key);

                    // NULL value means that the category has been removed online (on a
                    // partial update, for example).
                    if (entityPair.Value == null)
                    {
                        // Removing a category that is not present locally is skipped without an
                        // error.
                        if (existingCategory != null)
                        {
                            Logger.Verbose("Removing category {0}.", existingCategory.Id);
                            lock (SyncRoot)
                            {
                                if (currentVersion != _revisionCount)
                                {
                                    throw new ConcurrencyException();
                                }

                                _categories.Remove(existingCategory);
                                currentVersion = _revisionCount;
                            }
                        }
                    }
                    else if (existingCategory != null)
                    {
                        Logger.Verbose("Updating category {0}.", existingCategory.Id);
                        // The root's weight scales the updater's own progress into its share of
                        // the 0.03 to 0.98 range.
                        int weight = shapeCountOfRootCategories[entityPair.Key];

                        IRequest<long> updater;
                        lock (SyncRoot)
                        {
                            if (currentVersion != _revisionCount)
                            {
                                throw new ConcurrencyException();
                            }

                            // The second argument tells the category whether this is a full
                            // definition. It is false for partial updates.
                            updater = existingCategory.SyncRootCategory(entityPair.Value, !entity.FromRevision.HasValue);
                        }

                        // Setting activeRequest under the abort lock lets the abort lambda reach
                        // the sub-sync that is running at that moment.
                        lock (isAbortRequested.LockToken)
                        {
                            if (isAbortRequested.Value)
                            {
                                throw new RequestAbortedException();
                            }

                            activeRequest = updater;
                        }

                        updater.Progress += (sender, a) => request.OnProgress(
                            progressBase + (completedWork + weight * a.Progress) / totalWork * (0.98f - progressBase));

                        // The category returns how many changes it made. These must account
                        // exactly for any rise in the counter, or the sync fails as a conflict.
                        long changes = updater.Execute();

                        lock (SyncRoot)
                        {
                            if (currentVersion + changes != _revisionCount)
                            {
                                throw new ConcurrencyException();
                            }

                            currentVersion = _revisionCount;
                        }
                    }
                    else
                    {
                        Logger.Verbose("Adding category {0}.", entityPair.Value.Id);

                        // A new category archive is created first. The finally block deletes it
                        // again if the category is not added to the library in the end.
                        ICategoryArchive categoryArchive = GetArchive().AddCategory(entityPair.Value.Name, (string)null);
                        bool isAdded = false;
                        try
                        {
                            var newCategory = (OnlineCategory)CreateCategory(categoryArchive);
                            int weight = shapeCountOfRootCategories[entityPair.Key];

                            IRequest<long> rootUpdater;
                            lock (SyncRoot)
                            {
                                if (currentVersion != _revisionCount)
                                {
                                    throw new ConcurrencyException();
                                }

                                // The category is new and has no local content yet, so it is
                                // synced as a partial update, without removing local entries.
                                rootUpdater = newCategory.SyncRootCategory(entityPair.Value, false);
                            }

                            lock (isAbortRequested.LockToken)
                            {
                                if (isAbortRequested.Value)
                                {
                                    throw new RequestAbortedException();
                                }

                                activeRequest = rootUpdater;
                            }

                            rootUpdater.Progress += (sender, a) => request.OnProgress(
                                progressBase + (completedWork + weight * a.Progress) / totalWork * (0.98f - progressBase));

                            rootUpdater.Execute();

                            lock (SyncRoot)
                            {
                                if (currentVersion != _revisionCount)
                                {
                                    throw new ConcurrencyException();
                                }

                                // If an online category with the same id was added while this sync
                                // was running, the new object is disposed. Its archive is kept in
                                // that case, because isAdded is still set.
                                AddCategoryIfUnique(newCategory);
                                isAdded = true;
                                currentVersion = _revisionCount;
                            }
                        }
                        finally
                        {
                            if (!isAdded)
                            {
                                categoryArchive.Delete();
                            }
                        }
                    }

                    if (isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    // Adding the root's weight plus one keeps completedWork in step with
                    // totalWork. After the last root, completedWork equals totalWork and the
                    // progress reaches 0.98.
                    completedWork = completedWork + shapeCountOfRootCategories[entityPair.Key] + 1;
                    request.OnProgress(progressBase + (float)completedWork / totalWork * (0.98f - progressBase));
                }
            }

            if (isAbortRequested.Value)
            {
                throw new RequestAbortedException();
            }

            // Finally, update the rest of the shape library definition.
            request.OnProgress(0.98f);
            lock (SyncRoot)
            {
                if (currentVersion != _revisionCount)
                {
                    throw new ConcurrencyException();
                }

                bool idChanged = false;
                // The id from the server is stored only if none is known yet, so an existing id is
                // never overwritten.
                if (string.IsNullOrEmpty(_id) && entity.Id != null)
                {
                    _id = entity.Id;
                    idChanged = true;
                }
                // Missing values in a partial entity leave the local revision and the public flag
                // unchanged.
                if (entity.Revision.HasValue)
                {
                    _revision = entity.Revision;
                }
                if (entity.IsPublic.HasValue)
                {
                    _isPublic = entity.IsPublic.Value;
                }

                var properties = new Dictionary<ShapeLibraryProperty, object>();
                if (entity.Name != null)
                {
                    properties.Add(ShapeLibraryProperty.Name, entity.Name);
                }
                if (entity.AccessRights != null)
                {
                    ShapeLibraryAccessRights? accessRights = ParseAccessRights(entity.AccessRights);
                    if (accessRights.HasValue)
                    {
                        properties.Add(ShapeLibraryProperty.AccessRights, accessRights.Value);
                    }
                }

                int shapeLibraryPropertiesCount = 0;
                if (properties.Count > 0)
                {
                    // Name and access rights go through the base class, which reports which
                    // properties actually changed. Those changes raise the counter through
                    // OnPropertiesChanged.
                    shapeLibraryPropertiesCount = base.ApplyProperties(properties, true).Count();
                }

                // Save is called here only when ApplyProperties reported no changed property. This
                // way a new id or revision is saved even when nothing else changed.
                if (idChanged || entity.Revision.HasValue)
                {
                    if (shapeLibraryPropertiesCount == 0)
                    {
                        Save();
                    }
                }

                currentVersion = _revisionCount;
            }

            // The difference is the number of counter increments made by this sync. Refresh checks
            // that its own start value plus this difference equals the current counter.
            return currentVersion - startVersion;
        }, () =>
        {
            // Aborting marks the flag and aborts whichever category sync is in progress at that
            // moment.
            lock (isAbortRequested.LockToken)
            {
                isAbortRequested.Value = true;
                if (activeRequest != null)
                {
                    activeRequest.Abort(false);
                }
            }
        });
        return request;
    }

    /// <summary>
    /// Each of these overrides raises the counter before forwarding, so a sync running at the same
    /// time sees the change.
    /// </summary>
    protected override void OnPropertiesChanged(IEnumerable<ShapeLibraryProperty> propertiesChanged)
    {
        lock (SyncRoot)
        {
            _revisionCount++;
        }

        base.OnPropertiesChanged(propertiesChanged);
    }

    protected override void OnCategoryAdded(ICategory item)
    {
        lock (SyncRoot)
        {
            _revisionCount++;
            var onlineItem = item as OnlineCategory;
            if (onlineItem != null)
            {
                // The library listens for changes inside each added online category, so the
                // counter also covers edits below the root.
                onlineItem.AddChangedHandler(Category_Changed);
            }
        }
        base.OnCategoryAdded(item);
    }

    /// <summary>
    /// After removal the handler is detached and the category is disposed. The library owns removed
    /// categories, and callers must not use them afterwards.
    /// </summary>
    protected override void OnCategoryRemoved(ICategory item)
    {
        lock (SyncRoot)
        {
            _revisionCount++;
            var onlineItem = item as OnlineCategory;
            if (onlineItem != null)
            {
                onlineItem.RemoveChangedHandler(Category_Changed);
            }
        }
        base.OnCategoryRemoved(item);

        item.Dispose();
    }

    /// <summary>
    /// The base config is loaded first. Id, revision and public flag are then read under the same
    /// lock.
    /// </summary>
    protected override void LoadConfig(IShapeLibraryConfig local)
    {
        lock (SyncRoot)
        {
            base.LoadConfig(local);

            _id = local.Id;
            _revision = local.Revision;
            _isPublic = local.IsPublic;
        }
    }

    /// <summary>
    /// Saves the online-only fields together with the base configuration.
    /// </summary>
    protected override void SaveConfig(IShapeLibraryConfig local)
    {
        lock (SyncRoot)
        {
            base.SaveConfig(local);

            local.Id = _id;
            local.Revision = _revision;
            local.IsPublic = _isPublic;
        }
    }

    /// <summary>
    /// Returns true when any listener sets Cancel. Refresh then returns false without contacting
    /// the server.
    /// </summary>
    protected bool RaiseBeforeUpdate()
    {
        var handler = BeforeUpdate;
        if (handler != null)
        {
            var args = new CancelEventArgs();
            handler(this, args);
            return args.Cancel;
        }
        return false;
    }

    protected void RaiseUpdateStart()
    {
        var handler = UpdateStart;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    protected void RaiseUpdateProgress(double progress)
    {
        var handler = UpdateProgress;
        if (handler != null)
        {
            handler(this, new ProgressEventArgs(progress));
        }
    }

    protected void RaiseUpdateEnd(bool success)
    {
        var handler = UpdateEnd;
        if (handler != null)
        {
            handler(this, new ItemEventArgs<bool>(success));
        }
    }

    protected void RaiseUpdateError(Exception exception)
    {
        var handler = UpdateError;
        if (handler != null)
        {
            handler(this, new ItemEventArgs<Exception>(exception));
        }
    }

    /// <summary>
    /// Returns true when any listener cancels the icon download of the given shape.
    /// </summary>
    protected bool RaiseBeforeShapeIconDownload(IShape shape)
    {
        var handler = BeforeShapeIconDownload;
        if (handler != null)
        {
            var args = new CancelItemEventArgs<IShape>(shape);
            handler(this, args);
            return args.Cancel;
        }
        return false;
    }

    /// <summary>
    /// Counts every subcategory and every shape below a root. For example, a root with two
    /// subcategories of 3 shapes each plus 1 direct shape gives 4 + 4 + 1 = 9. A null category
    /// counts as zero.
    /// </summary>
    private static int CountShapesInTree(RootCategoryEntity category)
    {
        int count = 0;
        if (category != null)
        {
            if (category.Categories != null)
            {
                foreach (var item in category.Categories)
                {
                    count += 1 + CountShapesInTree(item.Value);
                }
            }
            if (category.Shapes != null)
            {
                count += category.Shapes.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Same counting rule for subcategories, recursing through their children.
    /// </summary>
    private static int CountShapesInTree(SubCategoryEntity category)
    {
        int count = 0;
        if (category != null)
        {
            if (category.Categories != null)
            {
                foreach (var item in category.Categories)
                {
                    count += 1 + CountShapesInTree(item.Value);
                }
            }
            if (category.Shapes != null)
            {
                count += category.Shapes.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns null for null, empty or unrecognised text. A parse failure is logged as a warning
    /// instead of being thrown.
    /// </summary>
    private static ShapeLibraryAccessRights? ParseAccessRights(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        ShapeLibraryAccessRights? accessRights = null;
        try
        {
            // Enum.Parse also accepts numeric strings and comma-separated names, and it is
            // case-sensitive here.
            accessRights = (ShapeLibraryAccessRights)Enum.Parse(typeof(ShapeLibraryAccessRights), value);
        }
        catch
        {
            Logger.Warn(StringTable.Get(-456608630), value);
        }
        return accessRights;
    }

    /// <summary>
    /// Schedule the next update in about the given number of seconds.
    /// </summary>
    /// <param name="seconds"></param>
    private void ScheduleUpdateTimeStamp(int seconds)
    {
        // The delay is spread between 90 and 110 percent of the given seconds, so 30 seconds
        // becomes 27 to 33. A negative argument gives a time in the past, which makes an update
        // due at once.
        var random = new Random();

        // Don't check server at exactly the same time from all users.
        double randomRange = (.90f + random.NextDouble() * .2f) * seconds;
        lock (SyncRoot)
        {
            _scheduledTime = DateTime.UtcNow.AddSeconds(randomRange);
        }
    }

    /// <summary>
    /// Lets the library's listeners cancel a shape's queued icon download.
    /// </summary>
    private void Manager_ItemCancel(object sender, CancelItemEventArgs<OnlineShape> e)
    {
        // The download manager is shared, so only shapes that belong to this library are offered
        // to its listeners.
        if (e.Item.Category.ShapeLibrary == this)
        {
            // The OR keeps a cancel that another handler has already set.
            e.Cancel |= RaiseBeforeShapeIconDownload(e.Item);
        }
    }

    private void Credentials_Changed(object sender, EventArgs e)
    {
        ScheduleUpdate(false);
    }

    /// <summary>
    /// Any change inside a root category raises the counter, so a sync running at the same time
    /// throws ConcurrencyException.
    /// </summary>
    private void Category_Changed(object sender, EventArgs e)
    {
        lock (SyncRoot)
        {
            _revisionCount++;
        }
    }

    /// <summary>
    /// When the parent collection removes this library, the counter is raised, so any sync still
    /// running fails its next version check.
    /// </summary>
    private void ParentOnRemoved(object s, ItemEventArgs<IShapeLibrary> e)
    {
        if (e.Item == this)
        {
            lock (SyncRoot)
            {
                _revisionCount++;
            }
        }
    }

    /// <summary>
    /// Commits a rename to the server first and applies the properties locally only after the
    /// server call has succeeded. Only the name is copied into the server entity.
    /// </summary>
    private IRequest<IEnumerable<ShapeLibraryProperty>> SetProperties(Dictionary<ShapeLibraryProperty, object> updatedProperties, bool validatePassword)
    {
        Request<IEnumerable<ShapeLibraryProperty>> request = null;
        IRequest processIORequest = null;
        bool cancel = false;

        request = new Request<IEnumerable<ShapeLibraryProperty>>(() =>
        {
            // An empty set needs no server call and reports that nothing changed.
            if (updatedProperties.Count == 0)
            {
                return new List<ShapeLibraryProperty>();
            }

            // Access rights alone are only applied locally.
            if (updatedProperties.Count == 1 && updatedProperties.ContainsKey(ShapeLibraryProperty.AccessRights))
            {
                return base.ApplyProperties(updatedProperties, true);
            }

            // Commit online first
            var entity = new AddOrUpdateShapeLibraryEntity();

            if (updatedProperties.ContainsKey(ShapeLibraryProperty.Name))
            {
                entity.Name = (string)updatedProperties[ShapeLibraryProperty.Name];
            }

            IEnumerable<ShapeLibraryProperty> changedProperties;
            lock (_cancel.LockToken)
            {
                if (cancel || _cancel.Value)
                {
                    throw new RequestAbortedException();
                }

                // If the server call throws, ApplyProperties is never reached, and the local
                // properties stay as they were.
                processIORequest = _repo.UpdateShapeLibrary(_id, entity, _credentials);
                _requests.Add(request);
            }

            processIORequest.Progress += (sender, args) => request.OnProgress(args.Progress);

            SuspendUpdate();
            try
            {
                processIORequest.Execute();

                // If the update succeeds, change the properties locally
                changedProperties = base.ApplyProperties(updatedProperties, true);
            }
            finally
            {
                ResumeUpdate();
                lock (_cancel.LockToken)
                {
                    _requests.Remove(request);
                }
            }

            return changedProperties;
        }, () =>
        {
            lock (_cancel.LockToken)
            {
                cancel = true;
                if (processIORequest != null)
                {
                    processIORequest.Abort(false);
                }
            }
        });
        return request;
    }

    /// <summary>
    /// Linear search by server id under the library lock. It returns null when no online category
    /// has the id.
    /// </summary>
    private OnlineCategory FindOnlineCategory(string id)
    {
        lock (SyncRoot)
        {
            foreach (ICategory item in _categories)
            {
                var onlineCategory = item as OnlineCategory;
                if (onlineCategory != null && onlineCategory.Id == id)
                {
                    return onlineCategory;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Creates and starts the background update worker once. Later calls return without doing
    /// anything.
    /// </summary>
    private void StartUpdateWorker()
    {
        var isAbortRequested = new SynchronizedValue<bool>();
        lock (SyncRoot)
        {
            if (_updateWorker != null)
            {
                return;
            }

            // The worker is created inside the lock, so two concurrent calls cannot both create
            // one.
            _updateWorker = new Worker(ThreadPriority.BelowNormal);
        }

        IRequest updateRequest = null;

        // Each pass of the worker checks the schedule, may run one update synchronously, and then
        // sleeps for 100 milliseconds.
        _updateWorker.DoWork += (o, e) =>
        {
            bool schedule;
            lock (SyncRoot)
            {
                // An update starts only when nothing has suspended updates, the scheduled time has
                // passed, and the last success was more than a second ago.
                schedule = (_updateSuspended == 0 && DateTime.UtcNow >= _scheduledTime &&
                            DateTime.UtcNow > _lastUpdated.AddSeconds(1));
            }

            // Only update if we're not suspended and we're past the timestamp.
            if (schedule)
            {
                lock (isAbortRequested.LockToken)
                {
                    if (isAbortRequested.Value)
                    {
                        return;
                    }

                    // The request is created under the abort lock, so the Stopping handler either
                    // prevents it or aborts it.
                    updateRequest = Update(false);
                }

                updateRequest.Execute();
            }

            Thread.Sleep(100);
        };

        // Stopping the worker aborts the update in progress, passing true.
        _updateWorker.Stopping += (o, e) =>
        {
            lock (isAbortRequested.LockToken)
            {
                isAbortRequested.Value = true;
                if (updateRequest != null)
                {
                    updateRequest.Abort(true);
                }
            }
        };

        // Aborts and concurrency conflicts are expected outcomes and do not count as failures.
        _updateWorker.Error += (s, e) =>
        {
            if (e.Item is RequestAbortedException || e.Item is ConcurrencyException)
            {
                return;
            }

            lock (SyncRoot)
            {
                // The backoff grows with each failure in a row: 5, 10, 30 and 60 seconds, then 180
                // seconds from the fifth failure on. Each value is spread by plus or minus ten
                // percent.
                ++_failCount;
                int updateInterval;
                switch (_failCount)
                {
                    case 1:
                        updateInterval = 5;  // 5 seconds
                        break;
                    case 2:
                        updateInterval = 10;  // 10 seconds
                        break;
                    case 3:
                        updateInterval = 30;  // 30 seconds
                        break;
                    case 4:
                        updateInterval = 60;  // 1 minute
                        break;
                    default:
                        updateInterval = 180; // 3 minutes
                        break;
                }
                ScheduleUpdateTimeStamp(updateInterval);
            }

            // For connection errors only the first line of the exception text is logged, which
            // keeps stack traces out of the log.
            if (e.Item is WebApiConnectionException)
            {
                string errorMessage = e.Item.ToString().Split(new[] { Environment.NewLine }, 2, StringSplitOptions.None).First();
                Logger.Error("Unable to update shape library {0}: {1}", Id, errorMessage);
            }
            else
            {
                Logger.Error("Unable to update shape library {0}.", e.Item, Id);
            }

            // Listeners are told about every failure that is not an abort or a conflict, after it
            // has been logged.
            RaiseUpdateError(e.Item);
        };

        _updateWorker.Start();
    }

    /// <summary>
    /// Fetch changes of the shape library from the service and apply them locally.
    /// Returns false when the local copy could not be confirmed as up to date.
    /// </summary>
    private IRequest<bool> Refresh()
    {
        // Downloads the current library entity and, if it is newer than the local revision,
        // applies it. On the first update it then checks the local copy against the full
        // definition. It returns false when a listener cancels or when the check fails.
        Request<bool> request = null;
        IRequest<ShapeLibraryEntity> shapeLibraryRequest = null;
        IRequest<long> categoriesRequest = null;
        var isAbortRequested = new SynchronizedValue<bool>();

        request = new Request<bool>(() =>
        {
            // A cancel from a BeforeUpdate listener returns before UpdateStart is raised, so no
            // UpdateEnd event follows either.
            if (RaiseBeforeUpdate())
            {
                return false;
            }

            // The request's progress is forwarded to UpdateProgress only while this run lasts. The
            // finally block unsubscribes.
            request.Progress += Update_Progress;
            Logger.Verbose(StringTable.Get(-456605851), Id);
            RaiseUpdateStart();

            bool success = true;
            try
            {
                bool isFirstUpdate;
                long revisionCount;
                lock (SyncRoot)
                {
                    // The first-update flag and the starting counter are taken together under the
                    // lock, before the server call.
                    isFirstUpdate = _lastUpdated == DateTime.MinValue;
                    revisionCount = _revisionCount;
                    lock (isAbortRequested.LockToken)
                    {
                        if (isAbortRequested.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        // The stored revision is sent, so the server can return only the changes
                        // made since then.
                        shapeLibraryRequest = _repo.GetShapeLibrary(_id, _revision, _isDownloadCollection ? GetShapeLibraryIncludeOptions.Categories : GetShapeLibraryIncludeOptions.Shapes, _credentials);
                    }
                }

                // The fetch takes 0 to 0.4 of the progress, the sync 0.4 to 0.9, and the reload
                // check 0.9 to 0.98.
                shapeLibraryRequest.Progress += (s, a) => request.OnProgress(a.Progress * 0.4f);
                ShapeLibraryEntity entity = shapeLibraryRequest.Execute();

                if (isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                bool isUpToDate;
                lock (SyncRoot)
                {
                    // Local changes made while the entity was downloading would make applying it
                    // unsafe, so the run fails as a conflict.
                    if (revisionCount != _revisionCount)
                    {
                        throw new ConcurrencyException();
                    }

                    // A missing revision on either side makes the lifted comparison false, so the
                    // local copy counts as outdated.
                    isUpToDate = _revision.HasValue && entity.Revision <= _revision;
                }

                if (!isUpToDate)
                {
                    Logger.Verbose(StringTable.Get(-456607582), Id, _revision.HasValue ? _revision.ToString() : StringTable.Get(-456611680), entity.Revision);

                    lock (isAbortRequested.LockToken)
                    {
                        if (isAbortRequested.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        lock (SyncRoot)
                        {
                            if (revisionCount != _revisionCount)
                            {
                                throw new ConcurrencyException();
                            }

                            // SyncFromEntity is created under the library lock, so it reads the
                            // same counter value that was just checked.
                            categoriesRequest = SyncFromEntity(entity);
                        }
                    }

                    categoriesRequest.Progress += (s, a) => request.OnProgress(0.4f + a.Progress * 0.5);

                    long changes;
                    try
                    {
                        changes = categoriesRequest.Execute();
                    }
                    catch (Exception e)
                    {
                        // Errors other than conflicts clear the revision, so the next update
                        // requests the complete library instead of only the changes.
                        if (!(e is ConcurrencyException))
                        {
                            _revision = null;
                        }
                        throw;
                    }

                    lock (SyncRoot)
                    {
                        // The sync's own changes must explain any rise in the counter. Anything
                        // beyond that means an outside edit happened at the same time.
                        if (revisionCount + changes != _revisionCount)
                        {
                            throw new ConcurrencyException();
                        }
                    }
                }
                else
                {
                    Logger.Verbose(StringTable.Get(-456607521), Id);
                }

                if (isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                // Access rights are applied only when they parse and differ from the current
                // value.
                ShapeLibraryAccessRights? accessRights = ParseAccessRights(entity.AccessRights);
                if (accessRights.HasValue && accessRights.Value != AccessRights)
                {
                    OnAccessRightsChanged(accessRights.Value);
                }

                // On the first update, compare the local copy with the complete definition.
                if (isFirstUpdate && !GetArchive().IsSingleFile && !_isDownloadCollection)
                {
                    lock (isAbortRequested.LockToken)
                    {
                        if (isAbortRequested.Value)
                        {
                            throw new RequestAbortedException();
                        }

                        lock (SyncRoot)
                        {
                            // The library is requested again with no revision, so the full
                            // definition comes back to compare against.
                            shapeLibraryRequest = _repo.GetShapeLibrary(_id, null, GetShapeLibraryIncludeOptions.Categories, _credentials);
                        }
                    }

                    shapeLibraryRequest.Progress += (s, a) => request.OnProgress(0.9f + a.Progress * 0.08f);
                    Logger.Verbose("Fetching shape library definition (reload) for {0}...", Id);
                    entity = shapeLibraryRequest.Execute();

                    if (isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    lock (SyncRoot)
                    {
                        // The comparison is only meaningful when the server revision still equals
                        // the one just applied. Otherwise the run returns false and keeps the
                        // revision.
                        if (entity.Revision == _revision)
                        {
                            bool isConsistent = true;
                            // Same number of categories is required first. Each root then needs
                            // the same shape count locally and on the server.
                            if (entity.Categories.Count == _categories.Count)
                            {
                                foreach (KeyValuePair<string, RootCategoryEntity> entityPair in entity.Categories)
                                {
                                    if (isAbortRequested.Value)
                                    {
                                        throw new RequestAbortedException();
                                    }

                                    // A null entry in a full definition counts as inconsistent.
                                    if (entityPair.Value == null)
                                    {
                                        Logger.Verbose(StringTable.Get(-456607303));
                                        isConsistent = false;
                                        break;
                                    }

                                    OnlineCategory category = FindOnlineCategory(entityPair.Value.Id);
                                    if (category != null)
                                    {
                                        int shapeCount = category.CountShapes();
                                        // A root that is missing locally is skipped here, because
                                        // only roots found locally are compared.
                                        if (shapeCount != entityPair.Value.ShapeCount)
                                        {
                                            Logger.Verbose(StringTable.Get(-456607350), shapeCount, category.Name, category.Id, entityPair.Value.ShapeCount);
                                            isConsistent = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Logger.Verbose(StringTable.Get(-456607474), _categories.Count, entity.Categories.Count);
                                isConsistent = false;
                            }

                            Logger.Verbose(StringTable.Get(-456607102), Id, isConsistent ? string.Empty : StringTable.Get(-456607011));
                            if (!isConsistent)
                            {
                                // Clearing the revision makes the next update fetch the whole
                                // library and rebuild from it.
                                _revision = null;
                                success = false;
                                return success;
                            }
                        }
                        else
                        {
                            Logger.Verbose(StringTable.Get(-456607030), entity.Revision, _revision.HasValue ? _revision.ToString() : StringTable.Get(-456611680), Id);
                            success = false;
                            return success;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception marks the run as failed, so the finally block reports UpdateEnd
                // with false before the exception continues.
                success = false;
                throw;
            }
            finally
            {
                Logger.Verbose(StringTable.Get(-456607167), Id);
                request.Progress -= Update_Progress;
                // UpdateEnd is raised exactly once for every run that raised UpdateStart, whether
                // it succeeded, failed or returned early.
                RaiseUpdateEnd(success);
            }

            return success;
        }, () =>
        {
            // Aborting marks the flag and aborts whichever of the fetch and sync requests exist,
            // under the lock that guards their creation.
            lock (isAbortRequested.LockToken)
            {
                isAbortRequested.Value = true;
                if (shapeLibraryRequest != null)
                {
                    shapeLibraryRequest.Abort(false);
                }
                if (categoriesRequest != null)
                {
                    categoriesRequest.Abort(false);
                }
            }
        });
        return request;
    }

    private void Update_Progress(object sender, ProgressEventArgs progress)
    {
        RaiseUpdateProgress(progress.Progress);
    }

    /// <summary>
    /// Categories that do not derive from CategoryBase are left unchanged.
    /// </summary>
    private static void ClearOnlineConfig(ICategory category)
    {
        if (category is CategoryBase)
        {
            ICategoryArchive archive = ((CategoryBase)category).GetCategoryArchive();
            archive.ClearOnlineConfig(true);
        }
    }

    /// <summary>
    /// Holds the update state: whether an update is running, whether the last one succeeded,
    /// whether it was a full fetch, and which request is running. One lock object guards all of it.
    /// Callers take the same lock to combine several reads or writes into one step, and each
    /// accessor locks it again, which is allowed because monitors are reentrant.
    /// </summary>
    private sealed class UpdateStateGate
    {
        private IRequest _currentRequest;
        private bool _isRunning;
        private bool _isPending;
        private bool _isQueued;
        /// <summary>
        /// Set once in the constructor and never replaced, so every caller locks the same object.
        /// </summary>
        private object _lockObject;

        public UpdateStateGate()
        {
            SetLockObject(new object());
        }

        public object GetLockObject()
        {
            return _lockObject;
        }

        private void SetLockObject(object lockObject)
        {
            _lockObject = lockObject;
        }

        public IRequest GetCurrentRequest()
        {
            lock (GetLockObject())
            {
                return _currentRequest;
            }
        }

        public void SetCurrentRequest(IRequest request)
        {
            lock (GetLockObject())
            {
                _currentRequest = request;
            }
        }

        public bool IsRunning()
        {
            lock (GetLockObject())
            {
                return _isRunning;
            }
        }

        public void SetRunning(bool value)
        {
            lock (GetLockObject())
            {
                _isRunning = value;
            }
        }

        public bool IsPending()
        {
            lock (GetLockObject())
            {
                return _isPending;
            }
        }

        public void SetPending(bool value)
        {
            lock (GetLockObject())
            {
                _isPending = value;
            }
        }

        public bool IsQueued()
        {
            lock (GetLockObject())
            {
                return _isQueued;
            }
        }

        public void SetQueued(bool value)
        {
            lock (GetLockObject())
            {
                _isQueued = value;
            }
        }
    }
}
