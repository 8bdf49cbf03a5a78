/*
 * Keeps a local, archive-backed shape category in step with an online shape library repository, in
 * both directions. User edits (adding or removing sub-categories and shapes, setting properties)
 * are wrapped in requests that first call the repository, then apply the same change locally
 * through the CategoryBase members, while the owning library's update is suspended. Server data
 * flows the other way through SyncRootCategory, which recurses via UpdateSubCategories,
 * UpdateSubCategory and UpdateShapes and uses the _version counter as an optimistic concurrency
 * check, throwing ConcurrencyException whenever local state changed outside the sync. Icons and
 * screenshots are downloaded lazily from property getters when the local content hash differs from
 * the server's hash, and AbortAll cancels outstanding work down the whole subtree.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Localization;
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
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;

#endregion

internal sealed class OnlineCategory : CategoryBase, IOnlineCategory
{
    #region Fields

    /// <summary>
    /// Remote identifier of this category; null or empty until SetId or a sync assigns it.
    /// GetCategoryPath builds repository paths from these ids.
    /// </summary>
    private string _id;

    /// <summary>
    /// SHA-256 of the locally stored icon, recomputed in OpenIconStream and SaveIconStream;
    /// string.Empty means there is no local icon.
    /// </summary>
    private string _iconHash;

    /// <summary>
    /// Icon hash reported by the server (from a sync or the saved config). Null means unknown,
    /// which stops the Icon getter from downloading; string.Empty means the server has no icon.
    /// </summary>
    private string _iconHashOnline;

    /// <summary>
    /// SHA-256 of the locally stored screenshot, maintained the same way as _iconHash; string.Empty
    /// when there is none.
    /// </summary>
    private string _screenshotHash;

    /// <summary>
    /// Screenshot hash reported by the server; null disables the lazy download in the Screenshot
    /// getter, string.Empty means the server has none.
    /// </summary>
    private string _screenshotHashOnline;

    private readonly IShapeLibraryRepository _shapeLibraryRepository;

    private readonly AccountCredentials _accountCredentials;

    private readonly ICategoryDownloader _categoryDownloader;

    private readonly IItemDownloader _itemDownloader;

    /// <summary>
    /// Passed unchanged to every OnlineShape this category creates and to every child category.
    /// </summary>
    private readonly bool _savePreviewImages;

    private readonly bool _saveDataFiles;

    /// <summary>
    /// Guards against starting a second icon download while one is running; set under SyncRoot in
    /// the Icon getter and cleared by the download's completion callback.
    /// </summary>
    private bool _isIconDownloadInProgress;

    private bool _isScreenshotDownloadInProgress;

    /// <summary>
    /// Set by SaveIconStream when the saved icon's hash differs from the last known online hash;
    /// OnPropertiesUpdated reads it to decide whether an icon-only update counts as a local
    /// modification.
    /// </summary>
    private bool _iconChanged;

    private bool _screenshotChanged;

    /// <summary>
    /// True while a SyncRootCategory call holds the category archive open, so an overlapping call
    /// neither opens nor closes it a second time.
    /// </summary>
    private bool _isArchiveOpen;

    /// <summary>
    /// Incremented once per OnModified. Update requests snapshot it and compare later to detect
    /// concurrent changes; their results are differences of this counter.
    /// </summary>
    private long _version;

    /// <summary>
    /// Private event exposed through AddChangedHandler and RemoveChangedHandler; a parent category
    /// subscribes in OnCategoryAdded so that child modifications bubble up.
    /// </summary>
    private event EventHandler Changed;

    /// <summary>
    /// User-initiated requests currently executing, guarded by _isAborted.LockToken; AbortAll
    /// aborts each one and each request removes itself in its finally block.
    /// </summary>
    private readonly List<IRequestBase> _pendingRequests = new List<IRequestBase>();

    /// <summary>
    /// Set by AbortAll and never cleared in this class, so after an abort every new add, remove or
    /// property request throws RequestAbortedException before contacting the repository.
    /// </summary>
    private readonly SynchronizedValue<bool> _isAborted = new SynchronizedValue<bool>(false);

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor for a root category owned directly by a shape library; it listens to the
    /// library's CategoryRemoved so removal of this category bumps its version.
    /// </summary>
    internal OnlineCategory(IShapeLibrary shapeLibrary, ICategoryArchive archive,
        IShapeLibraryRepository shapeLibraryRepository, AccountCredentials accountCredentials,
        ICategoryDownloader categoryDownloader, IItemDownloader itemDownloader,
        ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider,
        bool savePreviewImages, bool saveDataFiles)
        : base(shapeLibrary, archive, categoryCacheProvider, shapeCacheProvider)
    {
        // The same dependencies are stored by both constructors and handed down to children
        // through CreateCategory and CreateShape.
        _shapeLibraryRepository = shapeLibraryRepository;
        _accountCredentials = accountCredentials;
        _categoryDownloader = categoryDownloader;
        _itemDownloader = itemDownloader;
        _savePreviewImages = savePreviewImages;
        _saveDataFiles = saveDataFiles;
        shapeLibrary.CategoryRemoved += OnParentCategoryRemoved;
    }

    /// <summary>
    /// Constructor for sub-categories, reached only through CreateCategory; it listens to the
    /// parent's CategoryRemoved, and OnParentCategoryRemoved ignores events about other categories.
    /// </summary>
    private OnlineCategory(ICategory parentCategory, ICategoryArchive archive,
        IShapeLibraryRepository shapeLibraryRepository, AccountCredentials accountCredentials,
        ICategoryDownloader categoryDownloader, IItemDownloader itemDownloader,
        ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider,
        bool savePreviewImages, bool saveDataFiles)
        : base(parentCategory, archive, categoryCacheProvider, shapeCacheProvider)
    {
        _shapeLibraryRepository = shapeLibraryRepository;
        _accountCredentials = accountCredentials;
        _categoryDownloader = categoryDownloader;
        _itemDownloader = itemDownloader;
        _savePreviewImages = savePreviewImages;
        _saveDataFiles = saveDataFiles;
        parentCategory.CategoryRemoved += OnParentCategoryRemoved;
    }

    #endregion

    #region Events

    /// <summary>
    /// Lets a parent subscribe to this category's Changed event, which is raised by every
    /// OnModified call.
    /// </summary>
    internal void AddChangedHandler(EventHandler handler)
    {
        Changed += handler;
    }

    internal void RemoveChangedHandler(EventHandler handler)
    {
        Changed -= handler;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns the locally stored icon at once and, when needed, starts a background download whose
    /// result reaches later reads.
    /// </summary>
    public override Image Icon
    {
        get
        {
            // Read before taking SyncRoot; reading the base icon can refresh _iconHash through
            // OpenIconStream.
            Image result = base.Icon;
            lock (SyncRoot)
            {
                // Download only when none is running, the server hash is known and it differs from
                // the local one. For example, local hash "" with online hash "ab12" starts a
                // download; once the image is saved, SaveIconStream copies the local hash into
                // _iconHashOnline, so the next read finds them equal and stops.
                if (_isIconDownloadInProgress || _iconHashOnline == null || _iconHash == _iconHashOnline)
                    return result;
                // Set inside the same lock as the check so two concurrent readers cannot both
                // start a download.
                _isIconDownloadInProgress = true;
            }
            Logger.Verbose("Downloading icon for '{0}'", _id);
            _categoryDownloader.DownloadCategoryIcon(this, stream =>
            {
                try
                {
                    // Calls CategoryBase's UpdateProperty rather than this class's override,
                    // because the override routes through SetPropertiesInternal and would send the
                    // just-downloaded icon back to the repository.
                    base.UpdateProperty(CategoryProperty.Icon, stream, true);
                }
                finally
                {
                    stream.Dispose();
                }
            }, () =>
            {
                lock (SyncRoot)
                {
                    // Completion callback: clearing the flag re-enables the check above for later
                    // reads.
                    _isIconDownloadInProgress = false;
                }
            }, ex =>
            {
                // Aborts are expected when AbortAll cancels downloads, so only other failures are
                // logged.
                if (!(ex is RequestAbortedException))
                    Logger.Error("Failed to download icon", ex);
            }, _accountCredentials);
            return result;
        }
        set { base.Icon = value; }
    }

    /// <summary>
    /// Same lazy-download scheme as Icon, driven by the screenshot hashes and the screenshot
    /// progress flag.
    /// </summary>
    public override Image Screenshot
    {
        get
        {
            Image result = base.Screenshot;
            lock (SyncRoot)
            {
                // Skips the download when one is already running, the server hash is unknown, or
                // the stored screenshot already matches the server's hash.
                if (_isScreenshotDownloadInProgress || _screenshotHashOnline == null || _screenshotHash == _screenshotHashOnline)
                    return result;
                _isScreenshotDownloadInProgress = true;
            }
            Logger.Verbose("Downloading preview image for '{0}'", _id);
            _categoryDownloader.DownloadCategoryScreenshot(this, stream =>
            {
                try
                {
                    // Uses the base implementation so the downloaded screenshot is stored locally
                    // without being uploaded again.
                    base.UpdateProperty(CategoryProperty.Screenshot, stream, true);
                }
                finally
                {
                    stream.Dispose();
                }
            }, () =>
            {
                lock (SyncRoot)
                {
                    _isScreenshotDownloadInProgress = false;
                }
            }, ex =>
            {
                if (!(ex is RequestAbortedException))
                    Logger.Error("Failed to download screenshot", ex);
            }, _accountCredentials);
            return result;
        }
        set { base.Screenshot = value; }
    }

    public string Id
    {
        get
        {
            lock (SyncRoot)
                return _id;
        }
    }

    /// <summary>
    /// True between the Screenshot getter starting a download and that download's completion
    /// callback.
    /// </summary>
    public bool IsDownloadingScreenshot
    {
        get
        {
            lock (SyncRoot)
                return _isScreenshotDownloadInProgress;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Assigns the remote id; an unchanged value is ignored, otherwise the archive metadata is
    /// rewritten and the version bumped, which also notifies any parent through Changed.
    /// </summary>
    internal void SetId(string value)
    {
        lock (SyncRoot)
        {
            if (_id == value)
                return;

            _id = value;

            RefreshCategoryArchiveMetas();

            OnModified();
        }
    }

    internal long GetVersion()
    {
        lock (SyncRoot)
            return _version;
    }

    /// <summary>
    /// Single-property form of SetProperties, so both go through the same repository round trip.
    /// </summary>
    public override IRequest SetProperty(CategoryProperty property, object value)
    {
        OnlineCategory instance = this;
        var properties = new Dictionary<CategoryProperty, object> {{property, value}};
        return instance.SetProperties(properties);
    }

    /// <summary>
    /// Runs SetPropertiesInternal with forced checking and hides its list of changed properties
    /// behind a plain request; progress and abort are forwarded to the inner request.
    /// </summary>
    public override IRequest SetProperties(Dictionary<CategoryProperty, object> properties)
    {
        IRequest<IEnumerable<CategoryProperty>> request = SetPropertiesInternal(properties, true);
        var synchronizedRequest = new Request(delegate { request.Execute(); }, delegate { request.Abort(false); });
        request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
        return new RequestWithProgressManager(synchronizedRequest);
    }

    /// <summary>
    /// Aborts pending requests and downloads for the whole subtree before disposing children, so no
    /// running request keeps writing into a disposed child, then lets the base release the archive.
    /// </summary>
    public override void Dispose()
    {
        lock (SyncRoot)
        {
            AbortAll();
            foreach (ICategory category in _categories)
                ((IDisposable)category).Dispose();
            foreach (IShape shape in _shapes)
                ((IDisposable)shape).Dispose();
        }
        base.Dispose();
    }

    /// <summary>
    /// Creates a sub-category on the server first and only then locally. The returned request does
    /// nothing until executed; aborting it before execution makes the body throw, aborting it
    /// during execution aborts the repository request.
    /// </summary>
    public override IRequest<ICategory> AddCategory(string name)
    {
        // Captured by both the body and the abort delegate; it stays null until the repository
        // request has been created.
        IRequest<string> request = null;
        // Prevent further request if aborted after the check
        bool isRequestAlreadyAborted = false;
        Request<ICategory> synchronizedRequest = null;
        synchronizedRequest = new Request<ICategory>(delegate
        {
            var subCategoryData = new AddOrUpdateSubCategoryEntity();
            ((SubCategoryEntityBase)subCategoryData).Name = name;
            // The abort check, the repository call and the registration in _pendingRequests share
            // one lock with the abort delegate and AbortAll, so an abort either happens before
            // creation (and the body throws) or finds the request and aborts it.
            lock (_isAborted.LockToken)
            {
                if (isRequestAlreadyAborted || _isAborted.Value)
                    throw new RequestAbortedException();
                // The repository addresses the new category by the library id, the root category's
                // id and this category's path below the root.
                request = _shapeLibraryRepository.AddSubCategory(((OnlineShapeLibrary)_shapeLibrary).Id, ((OnlineCategory)RootCategory).Id,
                    GetCategoryPath(), subCategoryData, _accountCredentials);
                _pendingRequests.Add(synchronizedRequest);
            }
            request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
            // Suspend shape library update progress while executing the request
            IOnlineShapeLibrary onlineShapeLibrary;
            lock (SyncRoot)
                onlineShapeLibrary = _shapeLibrary as IOnlineShapeLibrary;
            // Suspends the library's own update while this change is on the server and not yet
            // applied locally; the finally block always resumes it.
            onlineShapeLibrary.SuspendUpdate();
            try
            {
                // Blocks until the server returns the new id; if it throws, nothing is created
                // locally.
                string newCategoryId = request.Execute();
                var newCategory = (OnlineCategory)CreateCategory(name);
                // The id is set before the category is added, so the new entry can be matched by
                // later syncs through GetSubCategory.
                newCategory.SetId(newCategoryId);
                _categories.Add(newCategory);
                OnCategoriesChanged();
                return newCategory;
            }
            finally
            {
                onlineShapeLibrary.ResumeUpdate();
                lock (_isAborted.LockToken)
                    _pendingRequests.Remove(synchronizedRequest);
            }
        }, delegate
        {
            lock (_isAborted.LockToken)
            {
                isRequestAlreadyAborted = true;
                if (request != null)
                    request.Abort(false);
            }
        });
        return new RequestWithProgressManager<ICategory>(synchronizedRequest);
    }

    /// <summary>
    /// Uploads a new shape and then adds the same shape locally. The icon, screenshot and data
    /// stream must not be null; a null or empty name is replaced by a generated one.
    /// </summary>
    public override IRequest<IShape> AddShape(Image icon, Image screenshot, Stream data, string dataFormat, string editShapeName, PointF? position, string name = null, string tags = "")
    {
        if (icon == null)
            throw new ArgumentNullException("icon");
        if (screenshot == null)
            throw new ArgumentNullException("screenshot");
        if (data == null)
            throw new ArgumentNullException("data");
        IRequest<string> request = null;
        // Prevent further request if aborted after the check
        bool isRequestAlreadyAborted = false;
        Request<IShape> synchronizedRequest = null;
        synchronizedRequest = new Request<IShape>(delegate
        {
            // The name chosen here is reused for the local shape, so the server and local copies
            // carry the same name.
            var shapeData = new AddOrUpdateShapeEntity();
            ((ShapeEntityBase)shapeData).Name = !string.IsNullOrEmpty(name) ? name : GenerateShapeName(Strings.ShapeDefaultName);
            ((ShapeEntityBase)shapeData).Tags = tags;
            ((ShapeEntityBase)shapeData).Position = position;
            shapeData.Icon = icon;
            shapeData.Preview = screenshot;
            shapeData.Data = data;
            shapeData.DataFormat = dataFormat;
            shapeData.EditShapeName = editShapeName;
            // Same abort handshake as AddCategory: check, create and register atomically under the
            // abort lock.
            lock (_isAborted.LockToken)
            {
                if (isRequestAlreadyAborted || _isAborted.Value)
                    throw new RequestAbortedException();
                request = _shapeLibraryRepository.AddShape(((OnlineShapeLibrary)_shapeLibrary).Id, ((OnlineCategory)RootCategory).Id,
                    GetCategoryPath(), shapeData, _accountCredentials);
                _pendingRequests.Add(synchronizedRequest);
            }
            request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
            // Suspend shape library update progress while executing the request
            IOnlineShapeLibrary onlineShapeLibrary;
            lock (SyncRoot)
                onlineShapeLibrary = _shapeLibrary as IOnlineShapeLibrary;
            onlineShapeLibrary.SuspendUpdate();
            try
            {
                // Only after the server accepts the shape is the local copy created and linked to
                // the returned id.
                string newShapeId = request.Execute();
                var newShape = (OnlineShape)AddShapeCore(((ShapeEntityBase)shapeData).Name, icon, screenshot, data, dataFormat, editShapeName, position, tags);
                newShape.SetShapeId(newShapeId);
                return newShape;
            }
            finally
            {
                onlineShapeLibrary.ResumeUpdate();
                lock (_isAborted.LockToken)
                    _pendingRequests.Remove(synchronizedRequest);
            }
        }, delegate
        {
            lock (_isAborted.LockToken)
            {
                isRequestAlreadyAborted = true;
                if (request != null)
                    request.Abort(false);
            }
        });
        return new RequestWithProgressManager<IShape>(synchronizedRequest);
    }

    /// <summary>
    /// Deletes a sub-category on the server and then locally; the server delete uses the given
    /// category's own root id and path, not this category's.
    /// </summary>
    public override IRequest<bool> RemoveCategory(ICategory category)
    {
        IRequest request = null;
        // Prevent further request if aborted after the check
        bool isRequestAlreadyAborted = false;
        Request<bool> synchronizedRequest = null;
        synchronizedRequest = new Request<bool>(delegate
        {
            var onlineCategory = (OnlineCategory)category;
            lock (_isAborted.LockToken)
            {
                if (isRequestAlreadyAborted || _isAborted.Value)
                    throw new RequestAbortedException();
                request = _shapeLibraryRepository.DeleteSubCategory(((OnlineShapeLibrary)_shapeLibrary).Id, ((OnlineCategory)category.RootCategory)._id,
                    onlineCategory.GetCategoryPath(), _accountCredentials);
                _pendingRequests.Add(synchronizedRequest);
            }
            request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
            // Suspend shape library update progress while executing the request
            IOnlineShapeLibrary onlineShapeLibrary;
            lock (SyncRoot)
                onlineShapeLibrary = _shapeLibrary as IOnlineShapeLibrary;
            onlineShapeLibrary.SuspendUpdate();
            try
            {
                // Cancels the removed category's own pending work before deleting it; if the
                // server delete then throws, the local category is kept.
                onlineCategory.AbortAll();
                request.Execute();
                // Local removal runs through the base synchronously inside this request;
                // OnCategoryRemoved then disposes the category.
                return base.RemoveCategory(category).Execute();
            }
            finally
            {
                onlineShapeLibrary.ResumeUpdate();
                lock (_isAborted.LockToken)
                    _pendingRequests.Remove(synchronizedRequest);
            }
        }, delegate
        {
            lock (_isAborted.LockToken)
            {
                isRequestAlreadyAborted = true;
                if (request != null)
                    request.Abort(false);
            }
        });
        return new RequestWithProgressManager<bool>(synchronizedRequest);
    }

    /// <summary>
    /// Deletes a shape on the server and then locally, addressing it by its root category id, its
    /// category path and its shape id.
    /// </summary>
    public override IRequest<bool> RemoveShape(IShape shape)
    {
        IRequest request = null;
        // Prevent further request if aborted after the check
        bool isRequestAlreadyAborted = false;
        Request<bool> synchronizedRequest = null;
        synchronizedRequest = new Request<bool>(delegate
        {
            lock (_isAborted.LockToken)
            {
                if (isRequestAlreadyAborted || _isAborted.Value)
                    throw new RequestAbortedException();
                request = _shapeLibraryRepository.DeleteShape(((OnlineShapeLibrary)_shapeLibrary).Id,
                    ((OnlineCategory)shape.Category.RootCategory)._id, ((OnlineCategory)shape.Category).GetCategoryPath(),
                    ((OnlineShape)shape).GetShapeId(), _accountCredentials);
                _pendingRequests.Add(synchronizedRequest);
            }
            request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
            // Suspend shape library update progress while executing the request
            IOnlineShapeLibrary onlineShapeLibrary;
            lock (SyncRoot)
                onlineShapeLibrary = _shapeLibrary as IOnlineShapeLibrary;
            onlineShapeLibrary.SuspendUpdate();
            try
            {
                ((OnlineShape)shape).AbortPendingRequests();
                // If the server delete fails the exception propagates and the local shape is left
                // in place.
                request.Execute();
                return base.RemoveShape(shape).Execute();
            }
            finally
            {
                onlineShapeLibrary.ResumeUpdate();
                lock (_isAborted.LockToken)
                    _pendingRequests.Remove(synchronizedRequest);
            }
        }, delegate
        {
            lock (_isAborted.LockToken)
            {
                isRequestAlreadyAborted = true;
                if (request != null)
                    request.Abort(false);
            }
        });
        return new RequestWithProgressManager<bool>(synchronizedRequest);
    }

    /// <summary>
    /// Copies this category under another category. When this is a root category and the copy is an
    /// online category, the copy's archive has its online configuration cleared before the caller's
    /// callback runs.
    /// </summary>
    public override IRequest<ICategory> CopyTo(ICategory newParent, Action<ICategory> beforeWriting)
    {
        return base.CopyTo(newParent, delegate(ICategory newCategory)
        {
            if (_parentCategory == null && newCategory is OnlineCategory)
            {
                ICategoryArchive onlineArchive = ((OnlineCategory)newCategory).GetCategoryArchive();
                if (onlineArchive != null)
                    onlineArchive.ClearOnlineConfig(false);
            }
            if (beforeWriting != null)
                beforeWriting(newCategory);
        });
    }

    /// <summary>
    /// Copies this category into another library. A root copied into a non-online CategoryBase
    /// target has its online configuration cleared in its archive; copyIdOnline is passed through
    /// to the base unchanged.
    /// </summary>
    public override IRequest<ICategory> CopyTo(IShapeLibrary newLibrary, Action<ICategory> beforeWriting = null, bool copyIdOnline = false)
    {
        Action<ICategory> callback = delegate(ICategory targetCategory)
        {
            if (_parentCategory == null && targetCategory is CategoryBase && !(targetCategory is OnlineCategory))
            { // Copy it as an offline category
                ICategoryArchive onlineArchive = ((CategoryBase)targetCategory).GetCategoryArchive();
                if (onlineArchive != null)
                    onlineArchive.ClearOnlineConfig(false);
            }
            if (beforeWriting != null)
                beforeWriting(targetCategory);
        };
        return base.CopyTo(newLibrary, callback, copyIdOnline);
    }

    /// <summary>
    /// Every shape of this category is an OnlineShape sharing this category's repository,
    /// credentials, downloader, cache and save options.
    /// </summary>
    internal override ShapeItem CreateShape(IShapeArchive archive)
    {
        return new OnlineShape(this, archive, _shapeLibraryRepository, _accountCredentials, _itemDownloader,
            ShapeCacheProvider, _savePreviewImages, _saveDataFiles);
    }

    /// <summary>
    /// Collects the ids from just below the root down to this category. For a tree R &gt; A &gt; B,
    /// B yields [A, B], A yields [A], and R yields an empty list, because the root's id is passed
    /// to the repository separately.
    /// </summary>
    internal IEnumerable<string> GetCategoryPath()
    {
        var ids = new List<string>();
        for (ICategory category = this; category.ParentCategory != null; category = category.ParentCategory)
            ids.Insert(0, ((OnlineCategory)category)._id);
        return ids;
    }

    /// <summary>
    /// Marks this category aborted and cancels its pending requests, all child categories and
    /// shapes recursively, and this category's downloads.
    /// </summary>
    internal void AbortAll()
    {
        List<IRequestBase> requests;
        List<ICategory> categories;
        List<IShape> shapes;
        // Snapshots are taken under the lock and the aborts run outside it, because finishing
        // requests remove themselves from _pendingRequests and the loops must not iterate a
        // changing list.
        lock (_isAborted.LockToken)
        {
            _isAborted.Value = true;
            requests = new List<IRequestBase>(_pendingRequests);
            categories = new List<ICategory>(_categories);
            shapes = new List<IShape>(_shapes);
        }
        foreach (IRequestBase request in requests)
            request.Abort(true);
        foreach (ICategory category in categories)
            ((OnlineCategory)category).AbortAll();
        foreach (IShape shape in shapes)
            ((OnlineShape)shape).AbortPendingRequests();
        _categoryDownloader.CancelCategoryDownload(this);
    }

    #region Update

    /// <summary>
    /// Applies a root category payload from the server: sub-categories first, then shapes, then the
    /// root's own properties. It returns how many times _version was bumped, which callers add to
    /// their own expected version.
    /// </summary>
    internal IRequest<long> SyncRootCategory(RootCategoryEntity data, bool isFullUpdateForced)
    {
        IRequest<long> innerRequest = null;
        // Abort state local to this one sync request, separate from the category-wide _isAborted
        // used by user edits.
        var isAborted = new SynchronizedValue<bool>();
        long startVersion;
        long currentVersion;
        lock (SyncRoot)
        {
            startVersion = _version;
            currentVersion = _version;
        }
        Request<long> synchronizedRequest = null;
        synchronizedRequest = new Request<long>(delegate
        {
            // Check request version
            lock (SyncRoot)
            {
                // Every step compares the expected version with _version; a mismatch means
                // something outside this sync modified the category, and the sync stops with
                // ConcurrencyException.
                if (currentVersion != _version)
                    throw new ConcurrencyException();
            }
            // Only the call that opened the archive closes it in the finally block, so nested or
            // overlapping syncs share one open archive.
            bool isArchiveOpened = false;
            lock (SyncRoot)
            {
                if (!_isArchiveOpen)
                {
                    GetCategoryArchive().Open();
                    isArchiveOpened = true;
                    _isArchiveOpen = true;
                }
            }
            // An opening call reserves 0.9 to 0.98 of the progress range for closing the archive;
            // otherwise syncing itself may use up to 0.98.
            float syncWeight = isArchiveOpened ? 0.9f : 0.98f;
            try
            {
                float progressOffset = 0f;
                // Update categories
                if (data.Categories != null)
                {
                    // Progress is split by item counts. With 3 sub-categories of 2 shapes each and
                    // 4 root shapes, the total is 3 x 3 + 4 = 13, so sub-categories get (13 - 4) /
                    // 13, about 0.69 of syncWeight; with syncWeight 0.9 that is about 0.62, and
                    // root shapes fill 0.62 to 0.9.
                    int noOfCategories = GetTotalSubCategoryCount(data);
                    int noOfShapes = data.Shapes != null ? data.Shapes.Count : 0;
                    IRequest<long> updateCategoriesRequest;
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        updateCategoriesRequest = UpdateSubCategories(data.Categories, isFullUpdateForced);
                    }
                    lock (isAborted.LockToken)
                    {
                        if (isAborted.Value)
                            throw new RequestAbortedException();
                        // Stored under the abort lock so the abort delegate can forward the abort
                        // to whichever nested request is running.
                        innerRequest = updateCategoriesRequest;
                    }
                    updateCategoriesRequest.Progress += (s, e) => synchronizedRequest.OnProgress(
                        e.Progress * (noOfCategories > 0 ? (float)(noOfCategories - noOfShapes) / noOfCategories : 1f) * syncWeight);
                    long processedCategories = updateCategoriesRequest.Execute();
                    lock (SyncRoot)
                    {
                        // The nested request reports how many bumps it caused; any extra bump on
                        // _version means a concurrent change.
                        if (currentVersion + processedCategories != _version)
                            throw new ConcurrencyException();
                        currentVersion = _version;
                    }
                    progressOffset = (noOfCategories > 0 ? (float)(noOfCategories - noOfShapes) / noOfCategories : 1f) * syncWeight;
                }
                if (isAborted.Value)
                    throw new RequestAbortedException();
                // Update shapes
                if (data.Shapes != null)
                {
                    IRequest<long> updateShapesRequest;
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        updateShapesRequest = UpdateShapes(data.Shapes, isFullUpdateForced);
                    }
                    lock (isAborted.LockToken)
                    {
                        if (isAborted.Value)
                            throw new RequestAbortedException();
                        innerRequest = updateShapesRequest;
                    }
                    updateShapesRequest.Progress += (s, e) => synchronizedRequest.OnProgress(progressOffset + e.Progress * (syncWeight - progressOffset));
                    long processedShapes = updateShapesRequest.Execute();
                    lock (SyncRoot)
                    {
                        if (currentVersion + processedShapes != _version)
                            throw new ConcurrencyException();
                        currentVersion = _version;
                    }
                }
            }
            finally
            {
                if (isArchiveOpened)
                {
                    // Maps the archive's closing progress onto 0.9 to 0.98.
                    GetCategoryArchive().Close(progress => synchronizedRequest.OnProgress(0.9f + progress * 0.08f));
                    lock (SyncRoot)
                        _isArchiveOpen = false;
                }
            }
            if (isAborted.Value)
                throw new RequestAbortedException();
            synchronizedRequest.OnProgress(0.98f);
            lock (SyncRoot)
            {
                // Check request version
                if (currentVersion != _version)
                    throw new ConcurrencyException();
                bool isArchiveModified = false;
                // Update ID
                if (string.IsNullOrEmpty(_id) && data.Id != null)
                {
                    _id = data.Id;
                    isArchiveModified = true;
                }
                // Only fields present in the payload are applied, so a partial payload leaves
                // other local properties untouched.
                var newProperties = new Dictionary<CategoryProperty, object>();
                if (((RootCategoryEntityBase)data).Name != null)
                    newProperties.Add(CategoryProperty.Name, ((RootCategoryEntityBase)data).Name);
                if (((RootCategoryEntityBase)data).SortKey != null)
                    newProperties.Add(CategoryProperty.SortKey, ((RootCategoryEntityBase)data).SortKey);
                if (((RootCategoryEntityBase)data).ShapeIconSize.HasValue)
                    newProperties.Add(CategoryProperty.ShapeIconSize, ((RootCategoryEntityBase)data).ShapeIconSize.Value);
                if (((RootCategoryEntityBase)data).ShowShapeNames.HasValue)
                    newProperties.Add(CategoryProperty.ShowShapeNames, ((RootCategoryEntityBase)data).ShowShapeNames.Value);
                // Root-level category specific
                if (((RootCategoryEntityBase)data).Slug != null)
                    newProperties.Add(CategoryProperty.Slug, ((RootCategoryEntityBase)data).Slug);
                if (((RootCategoryEntityBase)data).Author != null)
                    newProperties.Add(CategoryProperty.Author, ((RootCategoryEntityBase)data).Author);
                if (((RootCategoryEntityBase)data).AuthorWebsite != null)
                    newProperties.Add(CategoryProperty.AuthorWebsite, ((RootCategoryEntityBase)data).AuthorWebsite);
                if (((RootCategoryEntityBase)data).License != null)
                    newProperties.Add(CategoryProperty.License, ((RootCategoryEntityBase)data).License);
                if (((RootCategoryEntityBase)data).LicenseLink != null)
                    newProperties.Add(CategoryProperty.LicenseLink, ((RootCategoryEntityBase)data).LicenseLink);
                if (((RootCategoryEntityBase)data).Description != null)
                    newProperties.Add(CategoryProperty.Description, ((RootCategoryEntityBase)data).Description);
                if (((RootCategoryEntityBase)data).Tags != null)
                    newProperties.Add(CategoryProperty.Tags, ((RootCategoryEntityBase)data).Tags);
                if (((RootCategoryEntityBase)data).IsPaid.HasValue)
                    newProperties.Add(CategoryProperty.IsPaid, ((RootCategoryEntityBase)data).IsPaid.Value);
                if (((RootCategoryEntityBase)data).Cost.HasValue)
                    newProperties.Add(CategoryProperty.Cost, ((RootCategoryEntityBase)data).Cost.Value);
                // The new online hash is remembered for the lazy Icon getter. An empty server hash
                // with a non-empty local hash clears the local icon; a differing non-empty hash is
                // fetched on the next Icon read.
                if (data.IconHash != null)
                {
                    _iconHashOnline = data.IconHash;
                    if (_iconHashOnline == string.Empty && _iconHash != string.Empty)
                        newProperties.Add(CategoryProperty.Icon, null);
                }
                if (data.ScreenshotHash != null)
                {
                    _screenshotHashOnline = data.ScreenshotHash;
                    if (_screenshotHashOnline == string.Empty && _screenshotHash != string.Empty)
                        newProperties.Add(CategoryProperty.Screenshot, null);
                }
                if (((RootCategoryEntityBase)data).IsPublic.HasValue)
                    newProperties.Add(CategoryProperty.IsPublic, ((RootCategoryEntityBase)data).IsPublic.Value);
                if (((RootCategoryEntityBase)data).IsFeatured.HasValue)
                    newProperties.Add(CategoryProperty.IsFeatured, ((RootCategoryEntityBase)data).IsFeatured.Value);
                if (((RootCategoryEntityBase)data).TrialShapesPerCategory.HasValue)
                    newProperties.Add(CategoryProperty.TrialShapesPerCategory, ((RootCategoryEntityBase)data).TrialShapesPerCategory.Value);
                // The server's shape count is only applied when the payload lacks at least one of
                // the category and shape lists.
                if (data.ShapeCount.HasValue && (data.Categories == null || data.Shapes == null))
                    newProperties.Add(CategoryProperty.ShapeCount, data.ShapeCount.Value);
                int noOfSetProperties = 0;
                if (newProperties.Count > 0)
                    noOfSetProperties = base.UpdateProperties(newProperties, true).Count();
                // Refresh meta file
                if (isArchiveModified && noOfSetProperties == 0)
                {
                    RefreshCategoryArchiveMetas();
                    OnModified();
                }
                // Absorbs the bumps made by the property update, so the returned difference
                // includes them.
                currentVersion = _version;
            }
            return currentVersion - startVersion;
        }, delegate
        {
            lock (isAborted.LockToken)
            {
                isAborted.Value = true;
                if (innerRequest != null)
                    innerRequest.Abort(false);
            }
        });
        return synchronizedRequest;
    }

    /// <summary>
    /// Applies one sub-category payload to this existing category, in the same order and with the
    /// same version checks as SyncRootCategory, but without opening the archive and with progress
    /// capped at 0.97 before the property step.
    /// </summary>
    private IRequest<long> UpdateSubCategory(SubCategoryEntity data, bool isFullUpdateForced)
    {
        IRequest<long> innerRequest = null;
        var isAborted = new SynchronizedValue<bool>();
        long startVersion;
        long currentVersion;
        lock (SyncRoot)
        {
            startVersion = _version;
            currentVersion = _version;
        }
        Request<long> synchronizedRequest = null;
        synchronizedRequest = new Request<long>(delegate
        {
            // Check request version
            lock (SyncRoot)
            {
                if (currentVersion != _version)
                    throw new ConcurrencyException();
            }
            float progressOffset = 0f;
            // Update categories
            if (data.Categories != null)
            {
                int noOfCategories = GetTotalSubCategoryCount(data);
                int noOfShapes = data.Shapes != null ? data.Shapes.Count : 0;
                IRequest<long> updateCategoriesRequest;
                lock (SyncRoot)
                {
                    if (currentVersion != _version)
                        throw new ConcurrencyException();
                    updateCategoriesRequest = UpdateSubCategories(data.Categories, isFullUpdateForced);
                }
                lock (isAborted.LockToken)
                {
                    if (isAborted.Value)
                        throw new RequestAbortedException();
                    innerRequest = updateCategoriesRequest;
                }
                // Sub-categories take the share (total - direct shapes) / total of 0.97. For
                // example, a total of 5 with 2 direct shapes gives 3/5 x 0.97 = 0.582, and shapes
                // fill the remaining range up to 0.97.
                updateCategoriesRequest.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress * ((float)(noOfCategories - noOfShapes) / noOfCategories) * 0.97f);
                long processedCategories = updateCategoriesRequest.Execute();
                lock (SyncRoot)
                {
                    if (currentVersion + processedCategories != _version)
                        throw new ConcurrencyException();
                    currentVersion = _version;
                }
                progressOffset = (float)(noOfCategories - noOfShapes) / noOfCategories * 0.97f;
            }
            if (isAborted.Value)
                throw new RequestAbortedException();
            // Update shapes
            if (data.Shapes != null)
            {
                IRequest<long> updateShapesRequest;
                lock (SyncRoot)
                {
                    if (currentVersion != _version)
                        throw new ConcurrencyException();
                    updateShapesRequest = UpdateShapes(data.Shapes, isFullUpdateForced);
                }
                lock (isAborted.LockToken)
                {
                    if (isAborted.Value)
                        throw new RequestAbortedException();
                    innerRequest = updateShapesRequest;
                }
                updateShapesRequest.Progress += (s, e) => synchronizedRequest.OnProgress(progressOffset + e.Progress * (0.97f - progressOffset));
                long processedShapes = updateShapesRequest.Execute();
                lock (SyncRoot)
                {
                    if (currentVersion + processedShapes != _version)
                        throw new ConcurrencyException();
                    currentVersion = _version;
                }
            }
            if (isAborted.Value)
                throw new RequestAbortedException();
            synchronizedRequest.OnProgress(0.98f);
            lock (SyncRoot)
            {
                // Check request version
                if (currentVersion != _version)
                    throw new ConcurrencyException();
                bool isArchiveModified = false;
                // Update ID
                if (string.IsNullOrEmpty(_id) && data.Id != null)
                {
                    _id = data.Id;
                    isArchiveModified = true;
                }
                var newProperties = new Dictionary<CategoryProperty, object>();
                // Only the fields common to sub-categories are applied; root-only fields such as
                // the author or licence are not read here.
                if (((SubCategoryEntityBase)data).Name != null)
                    newProperties.Add(CategoryProperty.Name, ((SubCategoryEntityBase)data).Name);
                if (((SubCategoryEntityBase)data).SortKey != null)
                    newProperties.Add(CategoryProperty.SortKey, ((SubCategoryEntityBase)data).SortKey);
                if (((SubCategoryEntityBase)data).ShapeIconSize.HasValue)
                    newProperties.Add(CategoryProperty.ShapeIconSize, ((SubCategoryEntityBase)data).ShapeIconSize.Value);
                if (((SubCategoryEntityBase)data).ShowShapeNames.HasValue)
                    newProperties.Add(CategoryProperty.ShowShapeNames, ((SubCategoryEntityBase)data).ShowShapeNames.Value);
                if (((SubCategoryEntityBase)data).TrialShapesPerCategory.HasValue)
                    newProperties.Add(CategoryProperty.TrialShapesPerCategory, ((SubCategoryEntityBase)data).TrialShapesPerCategory.Value);
                int noOfSetProperties = 0;
                if (newProperties.Count > 0)
                    noOfSetProperties = base.UpdateProperties(newProperties, true).Count();
                // Refresh meta file
                if (isArchiveModified && noOfSetProperties == 0)
                {
                    RefreshCategoryArchiveMetas();
                    OnModified();
                }
                currentVersion = _version;
            }
            return currentVersion - startVersion;
        }, delegate
        {
            lock (isAborted.LockToken)
            {
                isAborted.Value = true;
                if (innerRequest != null)
                    innerRequest.Abort(false);
            }
        });
        return synchronizedRequest;
    }

    /// <summary>
    /// Reconciles this category's children with a map whose keys are sub-category ids and whose
    /// values are payloads, where a null value means the server deleted that category. It returns
    /// the number of version bumps caused.
    /// </summary>
    private IRequest<long> UpdateSubCategories(IDictionary<string, SubCategoryEntity> data, bool isFullUpdateForced)
    {
        IRequest<long> innerRequest = null;
        var isAborted = new SynchronizedValue<bool>();
        long startVersion;
        long currentVersion;
        lock (SyncRoot)
        {
            startVersion = _version;
            currentVersion = _version;
        }
        Request<long> synchronizedRequest = null;
        synchronizedRequest = new Request<long>(delegate
        {
            // Check request version
            lock (SyncRoot)
            {
                if (currentVersion != _version)
                    throw new ConcurrencyException();
            }
            float progressOffset = 0f;

            #region Remove deleted sub-categories

            // A full update also deletes local sub-categories whose id matches no payload value.
            // Iterating backwards keeps the indices of unvisited entries valid while removing, and
            // this phase takes the first 3% of progress.
            if (isFullUpdateForced)
            {
                int count = _categories.Count;
                for (int i = count - 1; i >= 0; --i)
                {
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        OnlineCategory category = _categories[i] as OnlineCategory;
                        if (category != null && data.Select(pair => pair.Value).FirstOrDefault(value => value != null && value.Id == category.Id) == null)
                        {
                            Logger.Verbose("Deleting category '{0}'", category.Id);
                            _categories.Remove(category);
                        }
                        // Resynchronised after each removal so the bump the removal itself causes
                        // is not read as a concurrent change.
                        currentVersion = _version;
                    }
                    if (isAborted.Value)
                        throw new RequestAbortedException();
                    synchronizedRequest.OnProgress((count - i) / (float)count * 0.03f);
                }
                if (count > 0)
                    progressOffset = 0.03f;
            }

            #endregion

            #region Update sub-categories

            // Each entry weighs its nested item count plus one for itself. Entries with 4 and 0
            // nested items give totalWork = 5 + 1 = 6, so after the first entry doneWork is 5 and
            // progress is 5/6 of the range.
            int totalWork = 0;
            int doneWork = 0;
            var shapeAndSubcategoryCountMapping = new Dictionary<string, int>();
            foreach (var pair in data)
            {
                int currentCategoryShapeAndSubcategoryCount = GetTotalSubCategoryCount(pair.Value);
                shapeAndSubcategoryCountMapping.Add(pair.Key, currentCategoryShapeAndSubcategoryCount);
                totalWork += currentCategoryShapeAndSubcategoryCount + 1;
            }
            if (isAborted.Value)
                throw new RequestAbortedException();

            foreach (var pair in data)
            {
                // Existing children are found by matching their id against the dictionary key.
                OnlineCategory category = GetSubCategory(pair.Key);
                if (pair.Value == null)
                { // Category is deleted
                    if (category != null)
                    {
                        Logger.Verbose("Deleting category '{0}'", category.Id);
                        lock (SyncRoot)
                        {
                            if (currentVersion != _version)
                                throw new ConcurrencyException();
                            _categories.Remove(category);
                            currentVersion = _version;
                        }
                    }
                }
                else if (category != null)
                { // Category is modified
                    Logger.Verbose("Modifying category '{0}'", category.Id);
                    // The child's bumps reach this category through its Changed handler, one for
                    // one, which is why the child's returned count is added to the expected
                    // version below.
                    int weight = shapeAndSubcategoryCountMapping[pair.Key];
                    IRequest<long> updateCategoryRequest;
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        updateCategoryRequest = category.UpdateSubCategory(pair.Value, isFullUpdateForced);
                    }
                    lock (isAborted.LockToken)
                    {
                        if (isAborted.Value)
                            throw new RequestAbortedException();
                        innerRequest = updateCategoryRequest;
                    }
                    updateCategoryRequest.Progress += (s, e) => synchronizedRequest.OnProgress(
                        progressOffset + (doneWork + weight * e.Progress) / totalWork * (0.97f - progressOffset));
                    long processedShapesAndCategories = updateCategoryRequest.Execute();
                    lock (SyncRoot)
                    {
                        if (currentVersion + processedShapesAndCategories != _version)
                            throw new ConcurrencyException();
                        currentVersion = _version;
                    }
                }
                else
                { // Category is new
                    Logger.Verbose("Creating category '{0}'", pair.Value.Id);
                    // Create category on local file system
                    ICategoryArchive newCategoryArchive = GetCategoryArchive().AddSubCategory(((SubCategoryEntityBase)pair.Value).Name);
                    bool isNewElementSaved = false;
                    try
                    {
                        // Create category in memory
                        var newCategory = (OnlineCategory)CreateCategory(newCategoryArchive);
                        int weight = shapeAndSubcategoryCountMapping[pair.Key];
                        IRequest<long> updateCategoryRequest;
                        lock (SyncRoot)
                        {
                            if (currentVersion != _version)
                                throw new ConcurrencyException();
                            // A brand-new category has nothing to prune, so the full-update flag
                            // is not passed down.
                            updateCategoryRequest = newCategory.UpdateSubCategory(pair.Value, false);
                        }
                        lock (isAborted.LockToken)
                        {
                            if (isAborted.Value)
                                throw new RequestAbortedException();
                            innerRequest = updateCategoryRequest;
                        }
                        updateCategoryRequest.Progress += (s, e) => synchronizedRequest.OnProgress(
                            progressOffset + (doneWork + weight * e.Progress) / totalWork * (0.97f - progressOffset));
                        // The new category is not yet a child, so its bumps do not reach this
                        // category and only an unchanged version is expected before adding it.
                        updateCategoryRequest.Execute();
                        lock (SyncRoot)
                        {
                            if (currentVersion != _version)
                                throw new ConcurrencyException();
                            _categories.Add(newCategory);
                            isNewElementSaved = true;
                            currentVersion = _version;
                        }
                    }
                    finally
                    {
                        // If anything failed before the category was added, its freshly created
                        // archive is deleted so no orphan folder is left behind.
                        if (!isNewElementSaved)
                            newCategoryArchive.Delete();
                    }
                }
                if (isAborted.Value)
                    throw new RequestAbortedException();
                doneWork += shapeAndSubcategoryCountMapping[pair.Key] + 1;
                synchronizedRequest.OnProgress(progressOffset + (float)doneWork / totalWork * (0.97f - progressOffset));
            }

            #endregion

            return currentVersion - startVersion;
        }, delegate
        {
            lock (isAborted.LockToken)
            {
                isAborted.Value = true;
                if (innerRequest != null)
                    innerRequest.Abort(false);
            }
        });
        return synchronizedRequest;
    }

    /// <summary>
    /// Reconciles this category's shapes with a map whose keys are shape ids and whose values are
    /// payloads, where a null value means deletion. There are no nested requests, so aborting only
    /// raises a flag that is checked between shapes.
    /// </summary>
    private IRequest<long> UpdateShapes(IDictionary<string, ShapeEntity> data, bool isFullUpdateForced)
    {
        var isAborted = new SynchronizedValue<bool>();
        long startVersion;
        long currentVersion;
        lock (SyncRoot)
        {
            startVersion = _version;
            currentVersion = _version;
        }
        Request<long> synchronizedRequest = null;
        synchronizedRequest = new Request<long>(delegate
        {
            // Check request version
            lock (SyncRoot)
            {
                if (currentVersion != _version)
                    throw new ConcurrencyException();
            }
            float progressOffset = 0f;

            #region Delete shapes

            // A full update first deletes local shapes whose shape id matches no payload value,
            // walking backwards so removals do not shift unvisited indices; this phase takes the
            // first 3% of progress.
            if (isFullUpdateForced)
            {
                int count = _shapes.Count;
                for (int i = count - 1; i >= 0; --i)
                {
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        OnlineShape shape = _shapes[i] as OnlineShape;
                        if (shape != null && data.Select(pair => pair.Value).FirstOrDefault(value => value != null && value.Id == shape.GetShapeId()) == null)
                        {
                            Logger.Verbose("Deleting category '{0}'", shape.GetShapeId());
                            _shapes.Remove(shape);
                        }
                        currentVersion = _version;
                    }
                    if (isAborted.Value)
                        throw new RequestAbortedException();
                    synchronizedRequest.OnProgress((count - i) / (float)count * 0.03f);
                }
                if (count > 0)
                    progressOffset = 0.03f;
            }

            #endregion

            #region Update shapes

            int index = -1;
            foreach (var pair in data)
            {
                index++;
                OnlineShape shape = GetShape(pair.Key);
                if (pair.Value == null)
                { // Shape is deleted
                    if (shape != null)
                    {
                        Logger.Verbose("Deleting category '{0}'", shape.GetShapeId());
                        lock (SyncRoot)
                        {
                            if (currentVersion != _version)
                                throw new ConcurrencyException();
                            _shapes.Remove(shape);
                            currentVersion = _version;
                        }
                    }
                }
                else if (shape != null)
                { // Shape is modified
                    Logger.Verbose("Modifying shape '{0}'", shape.GetShapeId());
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        // Existing shapes are updated in place from the payload under SyncRoot,
                        // and the version is resynchronised to absorb the resulting bumps.
                        shape.ApplyShapeEntity(pair.Value);
                        currentVersion = _version;
                    }
                }
                else
                { // Shape is new
                    Logger.Verbose("Creating shape '{0}'", pair.Value.Id);
                    lock (SyncRoot)
                    {
                        if (currentVersion != _version)
                            throw new ConcurrencyException();
                        // New shapes get a new archive entry named after the payload, are filled
                        // from the payload and then added, all under one lock.
                        IShapeArchive shapeArchive = GetCategoryArchive().AddShape(((ShapeEntityBase)pair.Value).Name);
                        var newShape = CreateShape(shapeArchive) as OnlineShape;
                        newShape.ApplyShapeEntity(pair.Value);
                        _shapes.Add(newShape);
                        currentVersion = _version;
                    }
                }
                if (isAborted.Value)
                    throw new RequestAbortedException();
                // Progress advances evenly per entry up to 0.99. For example, with offset 0.03 and
                // 4 entries, the second entry reports 0.03 + 2/4 x 0.96 = 0.51. An empty map skips
                // the loop and so never divides by zero.
                synchronizedRequest.OnProgress(progressOffset + (index + 1) / (float)data.Count * (0.99f - progressOffset));
            }

            #endregion

            return currentVersion - startVersion;
        }, delegate
        {
            isAborted.Value = true;
        });
        return synchronizedRequest;
    }

    /// <summary>
    /// Counts every nested category, including null deletion markers, as one, plus every shape at
    /// every level; a null entity counts 0. A root with two sub-categories holding 3 and 0 shapes,
    /// and 1 shape of its own, gives (1 + 3) + (1 + 0) + 1 = 6.
    /// </summary>
    private static int GetTotalSubCategoryCount(RootCategoryEntity entity)
    {
        int result = 0;
        if (entity != null)
        {
            if (entity.Categories != null)
            {
                foreach (KeyValuePair<string, SubCategoryEntity> pair in entity.Categories)
                    result += 1 + GetTotalSubCategoryCount(pair.Value);
            }
            if (entity.Shapes != null)
                result += entity.Shapes.Count;
        }
        return result;
    }

    /// <summary>
    /// Same recursive count for a sub-category payload, used both for progress weights and for the
    /// category/shape split.
    /// </summary>
    private static int GetTotalSubCategoryCount(SubCategoryEntity entity)
    {
        int result = 0;
        if (entity != null)
        {
            if (entity.Categories != null)
            {
                foreach (var pair in entity.Categories)
                    result += 1 + GetTotalSubCategoryCount(pair.Value);
            }
            if (entity.Shapes != null)
                result += entity.Shapes.Count;
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Copies the delegate before testing it so a concurrent unsubscribe cannot make it null
    /// between the check and the call.
    /// </summary>
    protected void OnChanged()
    {
        EventHandler handler = Changed;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// The single place where _version grows. Raising Changed inside the lock lets subscribed
    /// parents bump their own versions, so a change propagates version bumps up to the root.
    /// </summary>
    private void OnModified()
    {
        lock (SyncRoot)
        {
            _version++;
            OnChanged();
        }
    }

    /// <summary>
    /// Sends the given properties to the server and, after success, applies them locally through
    /// the base; it returns the properties the base reports as changed. An empty dictionary returns
    /// an empty list without contacting the server.
    /// </summary>
    private IRequest<IEnumerable<CategoryProperty>> SetPropertiesInternal(Dictionary<CategoryProperty, object> properties, bool checkIfForced)
    {
        IRequest request = null;
        // Prevent further request if aborted after the check
        bool isRequestAlreadyAborted = false;
        Request<IEnumerable<CategoryProperty>> synchronizedRequest = null;
        synchronizedRequest = new Request<IEnumerable<CategoryProperty>>(delegate
        {
            if (properties.Count == 0)
                return new List<CategoryProperty>();
            // A root category sends the full root entity, including images and publishing fields;
            // a value of the wrong type for its key throws InvalidCastException here.
            if (_parentCategory == null)
            {
                var rootData = new AddOrUpdateRootCategoryEntity();
                if (properties.ContainsKey(CategoryProperty.Name))
                    ((RootCategoryEntityBase)rootData).Name = (string)properties[CategoryProperty.Name];
                if (properties.ContainsKey(CategoryProperty.SortKey))
                    ((RootCategoryEntityBase)rootData).SortKey = (string)properties[CategoryProperty.SortKey];
                if (properties.ContainsKey(CategoryProperty.ShapeIconSize))
                    ((RootCategoryEntityBase)rootData).ShapeIconSize = (ShapeIconSize)properties[CategoryProperty.ShapeIconSize];
                if (properties.ContainsKey(CategoryProperty.ShowShapeNames))
                    ((RootCategoryEntityBase)rootData).ShowShapeNames = (bool)properties[CategoryProperty.ShowShapeNames];
                if (properties.ContainsKey(CategoryProperty.Slug))
                    ((RootCategoryEntityBase)rootData).Slug = (string)properties[CategoryProperty.Slug];
                if (properties.ContainsKey(CategoryProperty.Author))
                    ((RootCategoryEntityBase)rootData).Author = (string)properties[CategoryProperty.Author];
                if (properties.ContainsKey(CategoryProperty.AuthorWebsite))
                    ((RootCategoryEntityBase)rootData).AuthorWebsite = (string)properties[CategoryProperty.AuthorWebsite];
                if (properties.ContainsKey(CategoryProperty.License))
                    ((RootCategoryEntityBase)rootData).License = (string)properties[CategoryProperty.License];
                if (properties.ContainsKey(CategoryProperty.LicenseLink))
                    ((RootCategoryEntityBase)rootData).LicenseLink = (string)properties[CategoryProperty.LicenseLink];
                if (properties.ContainsKey(CategoryProperty.Description))
                    ((RootCategoryEntityBase)rootData).Description = (string)properties[CategoryProperty.Description];
                if (properties.ContainsKey(CategoryProperty.Tags))
                    ((RootCategoryEntityBase)rootData).Tags = (string)properties[CategoryProperty.Tags];
                if (properties.ContainsKey(CategoryProperty.IsPaid))
                    ((RootCategoryEntityBase)rootData).IsPaid = (bool)properties[CategoryProperty.IsPaid];
                if (properties.ContainsKey(CategoryProperty.Cost))
                    ((RootCategoryEntityBase)rootData).Cost = (decimal)properties[CategoryProperty.Cost];
                if (properties.ContainsKey(CategoryProperty.Icon))
                    rootData.Icon = (Image)properties[CategoryProperty.Icon];
                if (properties.ContainsKey(CategoryProperty.Screenshot))
                    rootData.Screenshot = (Image)properties[CategoryProperty.Screenshot];
                if (properties.ContainsKey(CategoryProperty.IsPublic))
                    ((RootCategoryEntityBase)rootData).IsPublic = (bool)properties[CategoryProperty.IsPublic];
                if (properties.ContainsKey(CategoryProperty.IsFeatured))
                    ((RootCategoryEntityBase)rootData).IsFeatured = (bool)properties[CategoryProperty.IsFeatured];
                if (properties.ContainsKey(CategoryProperty.TrialShapesPerCategory))
                    ((RootCategoryEntityBase)rootData).TrialShapesPerCategory = (int)properties[CategoryProperty.TrialShapesPerCategory];
                lock (_isAborted.LockToken)
                {
                    if (isRequestAlreadyAborted || _isAborted.Value)
                        throw new RequestAbortedException();
                    request = _shapeLibraryRepository.UpdateRootCategory(((OnlineShapeLibrary)_shapeLibrary).Id, _id, rootData, _accountCredentials);
                    _pendingRequests.Add(synchronizedRequest);
                }
            }
            else
            {
                // A sub-category sends only the name, sort key, icon size, name display and trial
                // count; other keys such as Icon are still applied locally by the base update
                // below.
                var subData = new AddOrUpdateSubCategoryEntity();
                if (properties.ContainsKey(CategoryProperty.Name))
                    ((SubCategoryEntityBase)subData).Name = (string)properties[CategoryProperty.Name];
                if (properties.ContainsKey(CategoryProperty.SortKey))
                    ((SubCategoryEntityBase)subData).SortKey = (string)properties[CategoryProperty.SortKey];
                if (properties.ContainsKey(CategoryProperty.ShapeIconSize))
                    ((SubCategoryEntityBase)subData).ShapeIconSize = (ShapeIconSize)properties[CategoryProperty.ShapeIconSize];
                if (properties.ContainsKey(CategoryProperty.ShowShapeNames))
                    ((SubCategoryEntityBase)subData).ShowShapeNames = (bool)properties[CategoryProperty.ShowShapeNames];
                if (properties.ContainsKey(CategoryProperty.TrialShapesPerCategory))
                    ((SubCategoryEntityBase)subData).TrialShapesPerCategory = (int)properties[CategoryProperty.TrialShapesPerCategory];
                // Same atomic abort check and registration as the add and remove requests.
                lock (_isAborted.LockToken)
                {
                    if (isRequestAlreadyAborted || _isAborted.Value)
                        throw new RequestAbortedException();
                    request = _shapeLibraryRepository.UpdateSubCategory(((OnlineShapeLibrary)_shapeLibrary).Id, ((OnlineCategory)RootCategory).Id, GetCategoryPath(), subData, _accountCredentials);
                    _pendingRequests.Add(synchronizedRequest);
                }
            }
            request.Progress += (s, e) => synchronizedRequest.OnProgress(e.Progress);
            // Suspend shape library update progress while executing the request
            IOnlineShapeLibrary onlineShapeLibrary;
            lock (SyncRoot)
                onlineShapeLibrary = _shapeLibrary as IOnlineShapeLibrary;
            onlineShapeLibrary.SuspendUpdate();
            try
            {
                request.Execute();
                // Runs only after the server accepted the change, so a failed upload leaves local
                // properties unchanged.
                return base.UpdateProperties(properties, checkIfForced);
            }
            finally
            {
                onlineShapeLibrary.ResumeUpdate();
                lock (_isAborted.LockToken)
                    _pendingRequests.Remove(synchronizedRequest);
            }
        }, delegate
        {
            lock (_isAborted.LockToken)
            {
                isRequestAlreadyAborted = true;
                if (request != null)
                    request.Abort(false);
            }
        });
        return synchronizedRequest;
    }

    /// <summary>
    /// Linear search of the child categories by remote id; non-online children are skipped and null
    /// is returned when nothing matches.
    /// </summary>
    private OnlineCategory GetSubCategory(string id)
    {
        lock (SyncRoot)
        {
            foreach (ICategory category in _categories)
            {
                var onlineCategory = category as OnlineCategory;
                if (onlineCategory != null && onlineCategory.Id == id)
                    return onlineCategory;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search of this category's shapes by shape id; returns null when no OnlineShape
    /// matches.
    /// </summary>
    private OnlineShape GetShape(string id)
    {
        lock (SyncRoot)
        {
            foreach (IShape shape in _shapes)
            {
                var onlineShape = shape as OnlineShape;
                if (onlineShape != null && onlineShape.GetShapeId() == id)
                    return onlineShape;
            }
        }
        return null;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// The event comes from the parent or library and may concern any category, so only this
    /// category's own removal bumps its version.
    /// </summary>
    private void OnParentCategoryRemoved(object source, ItemEventArgs<ICategory> e)
    {
        if (e.Item == this)
            OnModified();
    }

    private void OnChildCategoryChanged(object sender, EventArgs e)
    {
        OnModified();
    }

    private void OnShapeModified(object sender, EventArgs e)
    {
        OnModified();
    }

    #endregion

    #region Protected Members

    /// <summary>
    /// Decides whether a property update counts as a local modification. Zero or several properties
    /// always count; a single Icon or Screenshot update counts only when the saved image differs
    /// from the known online hash, so a lazily downloaded image does not bump the version.
    /// </summary>
    protected override void OnPropertiesUpdated(IEnumerable<CategoryProperty> changedProperties)
    {
        bool isModified;
        lock (SyncRoot)
            isModified = changedProperties.Count() != 1 ||
                         (changedProperties.First() != CategoryProperty.Icon || _iconChanged) &&
                         (changedProperties.First() != CategoryProperty.Screenshot || _screenshotChanged);
        if (isModified)
            OnModified();
        base.OnPropertiesUpdated(changedProperties);
    }

    /// <summary>
    /// Bumps the version and subscribes to the new child's Changed event so the child's later
    /// modifications bump this category too.
    /// </summary>
    protected override void OnCategoryAdded(ICategory newCategory)
    {
        lock (SyncRoot)
        {
            OnModified();
            var newOnlineCategory = newCategory as OnlineCategory;
            if (newOnlineCategory != null)
                newOnlineCategory.AddChangedHandler(OnChildCategoryChanged);
        }
        base.OnCategoryAdded(newCategory);
    }

    /// <summary>
    /// Unsubscribes from the child before the base removes it; the child is disposed afterwards, so
    /// it must not be used once removed.
    /// </summary>
    protected override void OnCategoryRemoved(ICategory category)
    {
        lock (SyncRoot)
        {
            OnModified();
            var onlineCategory = category as OnlineCategory;
            if (onlineCategory != null)
                onlineCategory.RemoveChangedHandler(OnChildCategoryChanged);
        }
        base.OnCategoryRemoved(category);
        ((IDisposable)category).Dispose();
    }

    /// <summary>
    /// Subscribes to the shape's change notifications so shape edits bump this category's version.
    /// </summary>
    protected override void OnShapeAdded(IShape newShape)
    {
        lock (SyncRoot)
        {
            OnModified();
            var newOnlineShape = newShape as OnlineShape;
            if (newOnlineShape != null)
                newOnlineShape.AddChangedHandler(OnShapeModified);
        }
        base.OnShapeAdded(newShape);
    }

    /// <summary>
    /// Unsubscribes before the base removal and disposes the shape afterwards, which also ends its
    /// pending work.
    /// </summary>
    protected override void OnShapeRemoved(IShape shape)
    {
        lock (SyncRoot)
        {
            OnModified();
            var onlineShape = shape as OnlineShape;
            if (onlineShape != null)
                onlineShape.RemoveChangedHandler(OnShapeModified);
        }
        base.OnShapeRemoved(shape);
        ((IDisposable)shape).Dispose();
    }

    /// <summary>
    /// Children are always OnlineCategory instances with this category as parent, sharing all of
    /// its dependencies.
    /// </summary>
    protected override CategoryBase CreateCategory(ICategoryArchive archive)
    {
        return new OnlineCategory((ICategory)this, archive, _shapeLibraryRepository, _accountCredentials, _categoryDownloader,
            _itemDownloader, CategoryCacheProvider, ShapeCacheProvider, _savePreviewImages, _saveDataFiles);
    }

    /// <summary>
    /// Any base code that updates properties through this virtual method reaches the server, and it
    /// blocks until the round trip finishes.
    /// </summary>
    protected override IEnumerable<CategoryProperty> UpdateProperties(Dictionary<CategoryProperty, object> properties, bool checkIfForced = true)
    {
        return SetPropertiesInternal(properties, checkIfForced).Execute();
    }

    /// <summary>
    /// Returns true when the base reported at least one property as changed.
    /// </summary>
    protected override bool UpdateProperty(CategoryProperty property, object value, bool checkIfForced = true)
    {
        OnlineCategory instance = this;
        var properties = new Dictionary<CategoryProperty, object> { { property, value } };
        return instance.UpdateProperties(properties, checkIfForced).Count() > 0;
    }

    /// <summary>
    /// Restores the remote id and the online hashes from the archive config; local hashes are
    /// computed later, when the image streams are opened.
    /// </summary>
    protected override void LoadConfig(ICategoryConfig config)
    {
        lock (SyncRoot)
        {
            base.LoadConfig(config);
            _id = config.Id;
            _iconHashOnline = config.IconHash;
            _screenshotHashOnline = config.ScreenshotHash;
        }
    }

    /// <summary>
    /// Persists the remote id and online hashes so the next LoadConfig can resume lazy downloads
    /// and hash comparisons.
    /// </summary>
    protected override void SaveConfig(ICategoryConfig config)
    {
        lock (SyncRoot)
        {
            base.SaveConfig(config);
            config.Id = _id;
            config.IconHash = _iconHashOnline;
            config.ScreenshotHash = _screenshotHashOnline;
        }
    }

    /// <summary>
    /// Hashes the icon stream on every open; a missing icon gives string.Empty, matching the
    /// server's empty hash used in SyncRootCategory.
    /// </summary>
    protected override Stream OpenIconStream()
    {
        lock (SyncRoot)
        {
            Stream result = base.OpenIconStream();
            if (result != null)
                _iconHash = Utils.ComputeSha256Hash(result);
            else
                _iconHash = string.Empty;
            return result;
        }
    }

    /// <summary>
    /// After saving, records whether the icon differs from the last known online hash, then treats
    /// the saved icon as the server's copy, so the Icon getter sees equal hashes and does not
    /// download it.
    /// </summary>
    protected override void SaveIconStream(Stream value)
    {
        lock (SyncRoot)
        {
            base.SaveIconStream(value);
            if (value != null)
                _iconHash = Utils.ComputeSha256Hash(value);
            else
                _iconHash = string.Empty;
            _iconChanged = _iconHashOnline != _iconHash;
            _iconHashOnline = _iconHash;
        }
    }

    /// <summary>
    /// Hashes the screenshot stream on every open, or stores string.Empty when there is none.
    /// </summary>
    protected override Stream OpenScreenshotStream()
    {
        lock (SyncRoot)
        {
            Stream result = base.OpenScreenshotStream();
            if (result != null)
                _screenshotHash = Utils.ComputeSha256Hash(result);
            else
                _screenshotHash = string.Empty;
            return result;
        }
    }

    /// <summary>
    /// Same bookkeeping as SaveIconStream for the screenshot: set _screenshotChanged from the hash
    /// comparison, then adopt the local hash as the online one.
    /// </summary>
    protected override void SaveScreenshotStream(Stream value)
    {
        lock (SyncRoot)
        {
            base.SaveScreenshotStream(value);
            if (value != null)
                _screenshotHash = Utils.ComputeSha256Hash(value);
            else
                _screenshotHash = string.Empty;
            _screenshotChanged = _screenshotHashOnline != _screenshotHash;
            _screenshotHashOnline = _screenshotHash;
        }
    }

    #endregion
}
