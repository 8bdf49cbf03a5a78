using System;
using System.Collections.Generic;
using System.Linq;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;


/// <summary>
/// Provides a collection of <see cref="IShapeLibrary"/> objects that are available online.
/// </summary>
internal sealed class OnlineShapeLibraryCollection : ShapeLibraryCollectionBase, IOnlineShapeLibraryCollection
{
    #region Constructor
    /// <summary>
    /// Constructs a <see cref="OnlineShapeLibraryCollection"/> object.
    /// </summary>
    /// <param name="shapeLibraryArchive">The <see cref="IShapeLibraryCollectionArchive"/> that stores the shape libraries on local storage.</param>
    /// <param name="shapeLibraryRepository">The <see cref="IShapeLibraryRepository"/> that stores the shape libraries online.</param>
    /// <param name="categoryCacheProvider">The <see cref="ICategoryCacheProvider"/> that is passed on to the shape libraries.</param>
    /// <param name="shapeCacheProvider">The <see cref="IShapeCacheProvider"/> that is passed on to the shape libraries.</param>
    /// <param name="clipboard">The <see cref="IShapeLibraryClipboard"/> object that belongs to the collection.</param>
    /// <param name="isDownloadCollection">True for the collection that downloads from the catalogue; false otherwise.</param>
    /// <param name="accountCredentials">The <see cref="AccountCredentials"/> used to get access to the shape libraries.</param>
    /// <param name="savePreviewImages">True to save downloaded images; false to keep them in memory only.</param>
    /// <param name="saveDataFiles">True to save downloaded data files; false to keep them in memory only.</param>
    /// <param name="trialShapesTotal">The trial shapes total.</param>
    /// <param name="trialShapesPerCategory">The trial shapes per category.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="shapeLibraryArchive"/>, 
    /// <paramref name="shapeLibraryRepository"/>, <paramref name="categoryCacheProvider"/>, <paramref name="shapeCacheProvider"/> or <paramref name="accountCredentials"/> is null.</exception>
    public OnlineShapeLibraryCollection(IShapeLibraryCollectionArchive shapeLibraryArchive, IShapeLibraryRepository shapeLibraryRepository, ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider,
                                        IShapeLibraryClipboard clipboard, bool isDownloadCollection, AccountCredentials accountCredentials, bool savePreviewImages, bool saveDataFiles, int trialShapesTotal, int trialShapesPerCategory)
        : base(clipboard, trialShapesTotal, trialShapesPerCategory)
    {
        if (shapeLibraryArchive == null)
        {
            throw new ArgumentNullException("shapeLibraryArchive");
        }
        if (shapeLibraryRepository == null)
        {
            throw new ArgumentNullException("shapeLibraryRepository");
        }
        if (categoryCacheProvider == null)
        {
            throw new ArgumentNullException("categoryCacheProvider");
        }
        if (shapeCacheProvider == null)
        {
            throw new ArgumentNullException("shapeCacheProvider");
        }
        if (accountCredentials == null)
        {
            throw new ArgumentNullException("accountCredentials");
        }

        this.shapeLibraryArchive = shapeLibraryArchive;
        this.shapeLibraryRepository = shapeLibraryRepository;
        this.categoryCacheProvider = categoryCacheProvider;
        this.shapeCacheProvider = shapeCacheProvider;
        this.isDownloadCollection = isDownloadCollection;
        this.accountCredentials = accountCredentials;
        this.savePreviewImages = savePreviewImages;
        this.saveDataFiles = saveDataFiles;

        // One FileDownloadManager over the repository creates both downloaders, and every library in this
        // collection shares them through CreateShapeLibrary.
        FileDownloadManager downloadManager = new FileDownloadManager(shapeLibraryRepository);
        this.categoryDownloader = downloadManager.CreateCategoryDownloader();
        this.itemDownloader = downloadManager.CreateItemDownloader();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Disposes the <see cref="OnlineShapeLibraryCollection"/>.
    /// </summary>
    public override void Dispose()
    {
        // Requests are aborted before the downloaders are disposed, so no active request is left
        // using a disposed downloader.
        AbortPendingRequests();

        if (categoryDownloader != null)
        {
            categoryDownloader.Dispose();
            categoryDownloader = null;
        }
        if (itemDownloader != null)
        {
            itemDownloader.Dispose();
            itemDownloader = null;
        }
        base.Dispose();
    }

    /// <summary>
    /// Loads the shape libraries.
    /// </summary>
    /// <param name="progress">A progress delegate that is invoked as the progress updates. This parameter can be null.</param>
    public override void Load(ProgressDelegate progress = null)
    {
        // loadingState and loadedState are changed only under loadingState.LockToken, so
        // concurrent callers start at most one load and a finished load is never repeated.
        lock (this.loadingState.LockToken)
        {
            // Exit if loading or already loaded
            if (this.loadingState.Value || this.loadedState.Value)
            {
                return;
            }

            // Mark that we are loading
            this.loadingState.Value = true;
        }

        Logger.Info("Start loading online shape libraries");

        // Update progress
        double span = progress.Invoke(0.0, double.NaN);

        // Note: we don't request any progress from the local load since it is too quick to care about
        this.libraries.Clear();
        IList<IShapeLibraryArchive> shapeLibraryArchives = this.shapeLibraryArchive.GetShapeLibraries();
        // Progress bands: 5% for reading the archive list and 5–99% for creating the libraries.
        // With 4 archives, after the second one the value is 0.05 + 0.5 × 0.94 = 0.52.
        span = progress.Invoke(0.05f, span);

        // Load the shape libraries
        for (int i = 0; i < shapeLibraryArchives.Count; i++)
        {
            // Create and insert the image library
            OnlineShapeLibrary shapeLibrary = this.CreateShapeLibrary(shapeLibraryArchives[i]);
            this.libraries.Add(shapeLibrary);

            // Update progress
            span = progress.Invoke(0.05f + ((i + 1) / (double)shapeLibraryArchives.Count) * 0.94f, span);
        }
        
        Logger.Info("Done loading online shape libraries");
        span = progress.Invoke(1.0, span);

        // Loaded is set before loading is cleared, both under the lock, so no caller can see both
        // as false and start a second load.
        lock (this.loadingState.LockToken)
        {
            // Mark that we are done loading
            this.loadedState.Value = true;
            this.loadingState.Value = false;
        }
        this.RaiseLoaded();
    }

    /// <summary>
    /// Adds a new shape library (blocking).
    /// </summary>
    /// <param name="name">The name of the shape library.</param>
    /// <param name="id">The ID of the shape library.</param>
    /// <returns>The newly added <see cref="OnlineShapeLibrary"/> object.</returns>
    public IOnlineShapeLibrary AddShapeLibrary(string name, string id)
    {
        IShapeLibraryArchive shapeLibraryArchive = this.shapeLibraryArchive.AddShapeLibrary(name, id);
        OnlineShapeLibrary shapeLibrary = this.CreateShapeLibrary(shapeLibraryArchive);
        // CreateShapeLibrary has already called LoadFromArchive, so the library is loaded from the
        // archive a second time here.
        shapeLibrary.LoadFromArchive();
        this.libraries.Add(shapeLibrary);
        return shapeLibrary;
    }

    /// <summary>
    /// Creates a new account and shape library (asynchronously).
    /// </summary>
    /// <param name="username">The username of the account to create.</param>
    /// <param name="accountName">The name of the account to create.</param>
    /// <param name="password">The password of the account to create.</param>
    /// <returns>A <see cref="IRequest{IOnlineShapeLibrary}"/> object for the request.</returns>
    public IRequest<IOnlineShapeLibrary> CreateAccountAndShapeLibrary(string username, string accountName, string password)
    {
        // Create the account credentials
        AccountCredentials accountCredentials = new AccountCredentials(username, String.Empty);
        // The credentials start with an empty password, so InternalCreateAccountAndShapeLibrary
        // sends account name, email and password to create an account. When it later assigns the
        // password, Changed copies the username and password into the collection's shared
        // credentials, which every library holds.
        accountCredentials.Changed += (sender, e) =>
        {
            this.accountCredentials.Set(accountCredentials.Username, accountCredentials.Password);
        };
        // The request is wrapped but not started; the caller runs it.
        return new RequestWithProgressManager<IOnlineShapeLibrary>(this.InternalCreateAccountAndShapeLibrary(accountCredentials, accountName, password));
    }

    /// <summary>
    /// Creates a new shape library (asynchronously).
    /// </summary>
    /// <returns>A <see cref="IRequest{IOnlineShapeLibrary}"/> object for the request.</returns>
    public IRequest<IOnlineShapeLibrary> CreateShapeLibrary()
    {
        // The collection's own credentials are passed; if they already hold a password, no account
        // fields are sent and only a library is created.
        return new RequestWithProgressManager<IOnlineShapeLibrary>(this.InternalCreateAccountAndShapeLibrary(this.accountCredentials));
    }

    /// <summary>
    /// Downloads a shape library (asynchronously).
    /// </summary>
    /// <param name="id">The ID of the shape library to download.</param>
    /// <returns>A <see cref="IRequest{IOnlineShapeLibrary}"/> object for the request.</returns>
    public IRequest<IOnlineShapeLibrary> DownloadShapeLibrary(string id)
    {
        // Make the request
        OnlineShapeLibrary onlineShapeLibrary = null;
        Request<IOnlineShapeLibrary> shapeLibraryRequest = null;
        IRequest<ShapeLibraryEntity> getShapeLibraryOnlineRequest = null;
        IRequest<long> addShapeLibraryRequest = null;
        IRequest loadRequest = null;
        bool aborted = false;
        // Each step re-checks the abort flag under isAbortRequested.LockToken before starting a
        // sub-request, so an abort either comes before the sub-request exists or finds it assigned
        // and aborts it; a sub-request can never slip in unseen after the abort.
        shapeLibraryRequest = new Request<IOnlineShapeLibrary>(() =>
        {
            lock (this.isAbortRequested.LockToken)
            {
                // Throw and exception if aborted
                if (aborted || this.isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                // Get the content in the library from the server (up 50%)
                getShapeLibraryOnlineRequest = this.shapeLibraryRepository.GetShapeLibrary(id, null, this.isDownloadCollection ? GetShapeLibraryIncludeOptions.All : GetShapeLibraryIncludeOptions.UnletteredOnly, this.accountCredentials);
                // The outer request is registered only after the repository call succeeds, so
                // Dispose can abort it through AbortPendingRequests.
                this.activeRequests.Add(shapeLibraryRequest);
            }
            getShapeLibraryOnlineRequest.Progress += (sender, e) =>
            {
                // Progress bands: download 0–50%, saving the entity 51–95%, loading 95–99%;
                // Execute of the wrapper reports the rest. For example, a save at 50% reports 0.51
                // + 0.5 × 0.44 = 0.73.
                shapeLibraryRequest.OnProgress(e.Progress * 0.5);
            };
            try
            {
                ShapeLibraryEntity shapeLibraryEntity = getShapeLibraryOnlineRequest.Execute();
                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }
                }

                // Create and save the local version of the image library
                IShapeLibraryArchive shapeLibraryArchive = this.shapeLibraryArchive.AddShapeLibrary(((ShapeLibraryEntityBase)shapeLibraryEntity).Name, id);

                // Create the image library
                lock (this.SyncRoot)
                {
                    onlineShapeLibrary = this.CreateShapeLibrary(shapeLibraryArchive);
                }

                // Save to archive (up to 95%)
                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }
                    addShapeLibraryRequest = onlineShapeLibrary.SyncFromEntity(shapeLibraryEntity);
                }
                addShapeLibraryRequest.Progress += (sender, e) =>
                {
                    shapeLibraryRequest.OnProgress(0.51f + e.Progress * 0.44f);
                };
                addShapeLibraryRequest.Execute();

                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    loadRequest = onlineShapeLibrary.Load();
                }
                loadRequest.Progress += (sender, e) =>
                {
                    shapeLibraryRequest.OnProgress(0.95f + e.Progress * 0.04f);
                };
                loadRequest.Execute();

                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }
                }
                // Add it
                this.libraries.Add(onlineShapeLibrary);
            }
            finally
            {
                lock (this.isAbortRequested.LockToken)
                {
                    // Unregisters the request whether it succeeded, failed or was aborted;
                    // otherwise AbortPendingRequests would keep aborting a finished request.
                    this.activeRequests.Remove(shapeLibraryRequest);
                }

                // Remove it if it was not added
                if (onlineShapeLibrary != null && !this.libraries.Contains(onlineShapeLibrary))
                {
                    onlineShapeLibrary.GetArchive().Delete();
                    onlineShapeLibrary = null;
                }
            }
            return onlineShapeLibrary;
        },
        () =>
        {
            // Abort callback, which can run on another thread. Setting aborted under the same lock
            // the worker uses makes the next check throw, and only the sub-requests already
            // assigned are aborted; later ones are never started.
            lock (this.isAbortRequested.LockToken)
            {
                aborted = true;
                if (getShapeLibraryOnlineRequest != null)
                {
                    getShapeLibraryOnlineRequest.Abort(false);
                }
                if (addShapeLibraryRequest != null)
                {
                    addShapeLibraryRequest.Abort(false);
                }
                if (loadRequest != null)
                {
                    loadRequest.Abort(false);
                }
            }
        });

        return new RequestWithProgressManager<IOnlineShapeLibrary>(shapeLibraryRequest);
    }

    /// <summary>
    /// Removes a shape library completely from disk and cloud storage (asynchronously).
    /// </summary>
    /// <param name="shapeLibrary">The <see cref="IShapeLibrary"/> to be removed.</param>
    /// <returns>true if the shape library was removed; false otherwise.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="shapeLibrary"/> is not a <see cref="OnlineShapeLibrary"/> object.</exception>
    public IRequest<bool> RemoveShapeLibraryCompletely(IShapeLibrary shapeLibrary)
    {
        // Check input
        OnlineShapeLibrary onlineShapeLibrary = shapeLibrary as OnlineShapeLibrary;
        if (onlineShapeLibrary == null)
        {
            throw new ArgumentException("The object is not a OnlineShapeLibrary");
        }

        // Make the request
        Request<bool> deleteRequest = null;
        IRequest shapeLibraryOnlineRequest = null;
        bool aborted = false;
        deleteRequest = new Request<bool>(() =>
        {
            // Make the request
            lock (this.isAbortRequested.LockToken)
            {
                // Throw and exception if aborted
                if (aborted || this.isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                // Delete the shape library online
                shapeLibraryOnlineRequest = this.shapeLibraryRepository.DeleteShapeLibrary(onlineShapeLibrary.Id, this.accountCredentials);
                this.activeRequests.Add(deleteRequest);
            }
            try
            {
                shapeLibraryOnlineRequest.Progress += (sender, e) =>
                {
                    // Server deletion takes 0–80% of the progress; the local removal has no
                    // progress of its own.
                    deleteRequest.OnProgress(e.Progress * 0.8f);
                };
                shapeLibraryOnlineRequest.Execute();
            }
            finally
            {
                lock (this.isAbortRequested.LockToken)
                {
                    // Remove active request
                    this.activeRequests.Remove(deleteRequest);
                }
            }

            // An abort that arrives after the server delete finished still skips the local
            // removal, so the library stays in the collection although it is gone from the server.
            lock (this.isAbortRequested.LockToken)
            {
                // Throw and exception if aborted
                if (aborted || this.isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }
            }

            // Remove the local copy
            return this.RemoveShapeLibrary(shapeLibrary);
        },
        () =>
        {
            lock (this.isAbortRequested.LockToken)
            {
                aborted = true;

                if (shapeLibraryOnlineRequest != null)
                {
                    shapeLibraryOnlineRequest.Abort(false);
                }
            }
        });

        // Unlike the other requests, this one is returned without a RequestWithProgressManager
        // wrapper.
        return deleteRequest;
    }

    /// <summary>
    /// Removes a shape library from the collection.
    /// </summary>
    /// <param name="shapeLibrary">The <see cref="IShapeLibrary"/> to be removed.</param>
    /// <returns>true if the object was removed from the collection; false otherwise.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="shapeLibrary"/> is not a <see cref="OnlineShapeLibrary"/> object.</exception>
    public override bool RemoveShapeLibrary(IShapeLibrary shapeLibrary)
    {
        // A library not in this collection returns false before the type check, so a foreign
        // non-OnlineShapeLibrary object never throws.
        if (!this.libraries.Contains(shapeLibrary))
        {
            return false;
        }

        // Check input
        OnlineShapeLibrary onlineShapeLibrary = shapeLibrary as OnlineShapeLibrary;
        if (onlineShapeLibrary == null)
        {
            throw new ArgumentException("The object is not a OnlineShapeLibrary");
        }

        // Make it abort all active requests
        onlineShapeLibrary.CancelAllRequests();

        bool removed = base.RemoveShapeLibrary(shapeLibrary);

        // Delete from archive
        onlineShapeLibrary.GetArchive().Delete();

        return removed;
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Creates the account and shape library (blocking).
    /// </summary>
    /// <param name="accountCredentials">The <see cref="AccountCredentials"/> of the account to create.</param>
    /// <param name="accountName">The name of the account to create (used when the credentials hold no password).</param>
    /// <param name="password">The password of the account to create (used when the credentials hold no password).</param>
    /// <returns>A <see cref="IRequest{IOnlineShapeLibrary}"/> object for the request.</returns>
    private IRequest<IOnlineShapeLibrary> InternalCreateAccountAndShapeLibrary(AccountCredentials accountCredentials, string accountName = null, string password = null)
    {
        // Make the request
        Request<IOnlineShapeLibrary> shapeLibraryRequest = null;
        IRequest<ShapeLibraryAccessDetailsEntity> createAccountRequest = null;
        IRequest<ShapeLibraryEntity> getShapeLibraryRequest = null;
        IRequest<long> saveShapeLibraryRequest = null;
        IRequest loadRequest = null;
        bool aborted = false;
        shapeLibraryRequest = new Request<IOnlineShapeLibrary>(() =>
        {
            lock (this.isAbortRequested.LockToken)
            {
                // Throw and exception if aborted
                if (aborted || this.isAbortRequested.Value)
                {
                    throw new RequestAbortedException();
                }

                // Create the shape library on the server (up to 50%)
                AddOrUpdateShapeLibraryEntity shapeLibraryEntity = new AddOrUpdateShapeLibraryEntity()
                    {
                        Name = Strings.OnlineShapeLibraryDefaultName,
                        AccountName = String.IsNullOrEmpty(accountCredentials.Password) ? accountName : null,
                        AccountEmailAddress = String.IsNullOrEmpty(accountCredentials.Password) ? accountCredentials.Username : null,
                        AccountPassword = String.IsNullOrEmpty(accountCredentials.Password) ? password : null,
                    };
                createAccountRequest = this.shapeLibraryRepository.AddShapeLibrary(shapeLibraryEntity, accountCredentials);
                this.activeRequests.Add(shapeLibraryRequest);
            }
            createAccountRequest.Progress += (sender, e) =>
            {
                shapeLibraryRequest.OnProgress(e.Progress * 0.5);
            };
            OnlineShapeLibrary shapeLibrary = null;
            try
            {
                // Create and save the local version of the image library
                ShapeLibraryAccessDetailsEntity accountEntity = createAccountRequest.Execute();
                // The password is stored only after the server accepted the account, so a failed
                // create leaves the credentials unchanged. For new accounts this raises Changed,
                // which updates the shared credentials before the next server call.
                if (String.IsNullOrEmpty(accountCredentials.Password))
                {
                    accountCredentials.Password = password;
                }
                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    // Query the full library (50% - 90%)
                    getShapeLibraryRequest = this.shapeLibraryRepository.GetShapeLibrary(accountEntity.Id, null, this.isDownloadCollection ? GetShapeLibraryIncludeOptions.All : GetShapeLibraryIncludeOptions.UnletteredOnly, accountCredentials);
                }
                getShapeLibraryRequest.Progress += (sender, e) =>
                {
                    shapeLibraryRequest.OnProgress(0.5 + e.Progress * 0.4f);
                };
                ShapeLibraryEntity shapeLibraryEntity2 = getShapeLibraryRequest.Execute();
                IShapeLibraryArchive shapeLibraryArchive = this.shapeLibraryArchive.AddShapeLibrary(((ShapeLibraryEntityBase)shapeLibraryEntity2).Name, accountEntity.Id);

                // Create the object
                shapeLibrary = this.CreateShapeLibrary(shapeLibraryArchive);

                // Save to archive so that things like credentials are remembered (92% - 95%)
                shapeLibraryRequest.OnProgress(0.92f);
                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }
                    saveShapeLibraryRequest = shapeLibrary.SyncFromEntity(shapeLibraryEntity2);
                }
                saveShapeLibraryRequest.Progress += (sender, e) =>
                {
                    shapeLibraryRequest.OnProgress(0.92f + e.Progress * 0.03f);
                };
                saveShapeLibraryRequest.Execute();

                // Load the shape library (95% - 99%)
                shapeLibraryRequest.OnProgress(0.95f);
                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }

                    loadRequest = shapeLibrary.Load();
                }
                loadRequest.Progress += (sender, e) =>
                {
                    shapeLibraryRequest.OnProgress(0.95f + e.Progress * 0.04f);
                };
                loadRequest.Execute();

                lock (this.isAbortRequested.LockToken)
                {
                    // Throw and exception if aborted
                    if (aborted || this.isAbortRequested.Value)
                    {
                        throw new RequestAbortedException();
                    }
                }
                // Add it
                this.libraries.Add(shapeLibrary);
            }
            finally
            {
                lock (this.isAbortRequested.LockToken)
                {
                    this.activeRequests.Remove(shapeLibraryRequest);
                }
                // Remove it if it was not added
                if (shapeLibrary != null && !this.libraries.Contains(shapeLibrary))
                {
                    shapeLibrary.GetArchive().Delete();
                    shapeLibrary = null;
                }
            }
            return shapeLibrary;
        }, () =>
        {
            // Aborting only flags and aborts the sub-requests already assigned; the worker's next
            // locked check throws RequestAbortedException.
            lock (this.isAbortRequested.LockToken)
            {
                aborted = true;
                if (createAccountRequest != null)
                {
                    createAccountRequest.Abort(false);
                }
                if (getShapeLibraryRequest != null)
                {
                    getShapeLibraryRequest.Abort(false);
                }
                if (saveShapeLibraryRequest != null)
                {
                    saveShapeLibraryRequest.Abort(false);
                }
                if (loadRequest != null)
                {
                    loadRequest.Abort(false);
                }
            }
        });
        return shapeLibraryRequest;
    }

    /// <summary>
    /// Aborts the pending requests for this collection and all <see cref="IOnlineShapeLibrary"/> objects in the collections.
    /// </summary>
    private void AbortPendingRequests()
    {
        IEnumerable<OnlineShapeLibrary> onlineShapeLibraries;
        // The flag is set under the lock that every request checks, so once it is set no new
        // sub-request starts and each active request is aborted.
        lock (this.isAbortRequested.LockToken)
        {
            this.isAbortRequested.Value = true;

            // Abort any pending requests
            foreach (IRequestBase request in this.activeRequests)
            {
                request.Abort(true);
            }

            // OfType is lazy, so the sequence is only read in the loop below, outside the lock;
            // CancelAllRequests is therefore called without holding isAbortRequested.LockToken.
            onlineShapeLibraries = this.libraries.OfType<OnlineShapeLibrary>();
        }

        foreach (OnlineShapeLibrary shapeLibrary in onlineShapeLibraries)
        {
            shapeLibrary.CancelAllRequests();
        }
    }

    /// <summary>
    /// Create a <see cref="OnlineShapeLibrary"/> from a <see cref="IShapeLibraryArchive"/>.
    /// </summary>
    /// <param name="shapeLibraryArchive">The <see cref="IShapeLibraryArchive"/> to create the object from.</param>
    /// <returns>The created <see cref="OnlineShapeLibrary"/> object.</returns>
    private OnlineShapeLibrary CreateShapeLibrary(IShapeLibraryArchive shapeLibraryArchive)
    {
        // Every library gets this collection's shared downloaders, caches, credentials and flags;
        // because accountCredentials is the same object, credential updates reach all libraries.
        OnlineShapeLibrary shapeLibrary = new OnlineShapeLibrary(this, this.trialShapesTotal, this.trialShapesPerCategory, shapeLibraryArchive, this.shapeLibraryRepository, this.categoryDownloader, this.itemDownloader, this.categoryCacheProvider, this.shapeCacheProvider, this.isDownloadCollection, this.accountCredentials, this.savePreviewImages, this.saveDataFiles);

        // Load it right away
        shapeLibrary.LoadFromArchive();

        return shapeLibrary;
    }

    // Local members
    private IShapeLibraryCollectionArchive shapeLibraryArchive;
    private IShapeLibraryRepository shapeLibraryRepository;
    private ICategoryCacheProvider categoryCacheProvider;
    private IShapeCacheProvider shapeCacheProvider;
    private ICategoryDownloader categoryDownloader;
    private IItemDownloader itemDownloader;
    private List<IRequestBase> activeRequests = new List<IRequestBase>();
    private SynchronizedValue<bool> isAbortRequested = new SynchronizedValue<bool>(false);
    private bool isDownloadCollection;
    private AccountCredentials accountCredentials;
    private bool savePreviewImages;
    private bool saveDataFiles;
    #endregion
}
