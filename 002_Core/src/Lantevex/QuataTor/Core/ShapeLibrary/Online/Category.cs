/*
 * Keeps a locally archived shape-library category in step with a remote repository, in both
 * directions. Local edits (adding or removing a sub-category or shape, changing properties) first
 * send a request through IShapeLibraryRepository, and only after it succeeds apply the change
 * through the base category. Server snapshots flow the other way: _UpdateContent,
 * _UpdateCategories and _UpdateShapes apply them to the local tree through base methods that skip
 * this class's repository calls. Each category keeps a modification counter, bumped by local
 * changes and by child ModificationChanged events; the update routines compare it to detect
 * concurrent edits and then abort. Pending repository requests are tracked so that _Abort can
 * cancel them down the tree, and icons and screenshots are downloaded lazily when the server hash
 * differs from the local one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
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
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;

namespace Lantevex.QuataTor.Core.ShapeLibrary.Online
{
    /// <summary>
    /// Online variant of the category. A root is built with the library constructor and a
    /// sub-category with the private constructor through _CreateCategory. Both hand the same
    /// repository, credentials, content managers and flags to every child and shape they create.
    /// </summary>
    internal sealed class Category : Core.ShapeLibrary.Category, ICategory, IOnlineCategory
    {
        /// <summary>
        /// Repository id of this category. For sub-categories it is also a segment of _GetPath. It
        /// is written by _UpdateArchive and read back by _UpdateConfiguration.
        /// </summary>
        string _idOnServer;
        /// <summary>
        /// Server and local icon hashes. The server value comes from the configuration or from
        /// update payloads. The local one is the SHA-256 of the stored stream, or empty when there
        /// is no stream. A null server hash means unknown, and the Icon getter then never starts a
        /// download.
        /// </summary>
        string _iconHashOnServer;
        string _iconHash;
        /// <summary>
        /// Same pair for the screenshot, used the same way by the Screenshot getter and
        /// _SetScreenshot.
        /// </summary>
        string _screenshotHashOnServer;
        string _screenshotHash;
        IShapeLibraryRepository _repository;
        AccountCredentials _credentials;
        RemoteContentManager _contentManager;
        ShapeContentManager _shapeContentManager;
        /// <summary>
        /// Only passed on to the child categories and shapes this category creates.
        /// </summary>
        bool _isExportable;
        bool _showImportButton;

        /// <summary>
        /// _iconHashChanged is set by _SetIcon and read by _ModifyProperties. _isDownloadingIcon
        /// stops the Icon getter from starting a second download while one is pending.
        /// </summary>
        bool _iconHashChanged;
        bool _isDownloadingIcon;

        bool _screenshotHashChanged;
        bool _isDownloadingScreenshot;

        /// <summary>
        /// _activeRequests holds the outer requests that are executing repository calls. _locked
        /// becomes true once _Abort runs. Both are guarded by _locked.LockToken, and nothing here
        /// resets the flag, so an aborted category refuses every later repository request.
        /// </summary>
        List<IRequestBase> _activeRequests = new List<IRequestBase>();
        SynchronizedValue<bool> _locked = new SynchronizedValue<bool>(false);
        /// <summary>
        /// Counts local modifications, including those bubbled up from children. Update routines
        /// take a snapshot and throw AbortedException when it moves by anything other than what
        /// their own steps report. _updatingFromServer marks that a root update has already opened
        /// the archive.
        /// </summary>
        long _modificationId;
        bool _updatingFromServer;

        /// <summary>
        /// Builds a root category owned directly by the library. It listens to the library's
        /// CategoryRemoved event, so its own removal bumps the modification counter.
        /// </summary>
        internal Category(IShapeLibrary library,
                          Data.ShapeLibrary.Local.ICategoryArchive archive,
                          IShapeLibraryRepository repository,
                          AccountCredentials credentials,
                          RemoteContentManager contentManager,
                          ShapeContentManager shapeContentManager,
                          ICategoryMergeStrategy categoryMergeStrategy,
                          IShapeMergeStrategy shapeMergeStrategy,
                          bool isExportable,
                          bool showImportButton)
            : base(library, archive, categoryMergeStrategy, shapeMergeStrategy)
        {
            _repository = repository;
            _credentials = credentials;
            _contentManager = contentManager;
            _shapeContentManager = shapeContentManager;
            _isExportable = isExportable;
            _showImportButton = showImportButton;

            library.CategoryRemoved += library_CategoryRemoved;
        }

        /// <summary>
        /// Builds a sub-category under parentCategory. It listens to the parent's CategoryRemoved
        /// event instead of the library's.
        /// </summary>
        Category(ICategory parentCategory,
                 Data.ShapeLibrary.Local.ICategoryArchive archive,
                 IShapeLibraryRepository repository,
                 AccountCredentials credentials,
                 RemoteContentManager contentManager,
                 ShapeContentManager shapeContentManager,
                 ICategoryMergeStrategy categoryMergeStrategy,
                 IShapeMergeStrategy shapeMergeStrategy,
                 bool isExportable,
                 bool showImportButton)
            : base(parentCategory, archive, categoryMergeStrategy, shapeMergeStrategy)
        {
            _repository = repository;
            _credentials = credentials;
            _contentManager = contentManager;
            _shapeContentManager = shapeContentManager;
            _isExportable = isExportable;
            _showImportButton = showImportButton;

            parentCategory.CategoryRemoved += library_CategoryRemoved;
        }
        /// <summary>
        /// Raised by every _TriggerModification. Parent categories subscribe in
        /// _InternalAddCategory, so a change anywhere below raises the counter of each ancestor in
        /// turn.
        /// </summary>
        internal event EventHandler ModificationChanged;
        /// <summary>
        /// Returns the locally stored icon at once. When the server hash is known and differs from
        /// the local hash, it also starts a background download, and the new icon appears on a
        /// later read.
        /// </summary>
        public override Image Icon
        {
            get
            {
                // The local icon is read before the hashes are compared; _GetIcon in this class
                // recomputes _iconHash each time it reads the stored stream.
                var image = base.Icon;

                lock (SyncRoot)
                {
                    // No download starts when one is already pending, when the server hash is null
                    // or when both hashes match. Setting the flag inside the same lock lets only
                    // one caller start the download.
                    if (_isDownloadingIcon || _iconHashOnServer == null || _iconHash == _iconHashOnServer)
                        return image;

                    _isDownloadingIcon = true;
                }

                Logger.Verbose("Downloading category icon [{0}]", _idOnServer);

                // The first callback stores the downloaded stream, the parameterless one clears
                // _isDownloadingIcon so a later read can try again, and the third logs failures
                // other than an abort.
                _contentManager.GetCategoryIcon(this,
                    stream =>
                    {
                        try
                        {
                            // Calls the base _ModifyProperty instead of the override below, which
                            // would route the icon through _SetProperties back to the repository.
                            // The stream is disposed whether storing succeeds or throws.
                            base._ModifyProperty(CategoryProperty.Icon, stream, true);
                        }
                        finally
                        {
                            stream.Dispose();
                        }
                    },
                    delegate
                    {
                        lock (SyncRoot)
                        {
                            _isDownloadingIcon = false;
                        }
                    },
                    delegate(Exception exception)
                    {
                        // Aborted downloads are expected, for instance after
                        // CancelCategoryRequests, and are not logged as errors.
                        if (!(exception is RequestAbortedException))
                            Logger.Error("Could not download category icon", exception);
                    },
                    _credentials);

                return image;
            }
            set
            {
                base.Icon = value;
            }
        }

        /// <summary>
        /// Same lazy download as Icon, but using the screenshot hashes and the
        /// _isDownloadingScreenshot flag.
        /// </summary>
        public override Image Screenshot
        {
            get
            {
                var image = base.Screenshot;

                lock (SyncRoot)
                {
                    if (_isDownloadingScreenshot || _screenshotHashOnServer == null || _screenshotHash == _screenshotHashOnServer)
                        return image;

                    _isDownloadingScreenshot = true;
                }

                Logger.Verbose("Downloading category screenshot [{0}]", _idOnServer);

                _contentManager.GetCategoryScreenshot(this,
                    stream =>
                    {
                        try
                        {
                            // Stored through the base method so that the downloaded screenshot is
                            // not uploaded again.
                            base._ModifyProperty(CategoryProperty.Screenshot, stream, true);
                        }
                        finally
                        {
                            stream.Dispose();
                        }
                    },
                    delegate
                    {
                        lock (SyncRoot)
                        {
                            _isDownloadingScreenshot = false;
                        }
                    },
                    delegate(Exception exception)
                    {
                        if (!(exception is RequestAbortedException))
                            Logger.Error("Could not download category screenshot", exception);
                    },
                    _credentials);

                return image;
            }
            set
            {
                base.Screenshot = value;
            }
        }

        /// <summary>
        /// Setting a different id persists the configuration and bumps the modification counter.
        /// Setting an equal value does nothing.
        /// </summary>
        public string Id
        {
            get
            {
                lock (SyncRoot)
                {
                    return _idOnServer;
                }
            }
            internal set
            {
                lock (SyncRoot)
                {
                    if (_idOnServer == value)
                        return;

                    _idOnServer = value;
                    _SaveConfiguration();
                    _TriggerModification();
                }
            }
        }

        /// <summary>
        /// True while a screenshot download started by the Screenshot getter is pending.
        /// </summary>
        public bool IsDownloadingScreenshot
        {
            get
            {
                lock (SyncRoot)
                {
                    return _isDownloadingScreenshot;
                }
            }
        }

        /// <summary>
        /// Current modification counter, read under SyncRoot.
        /// </summary>
        internal long ModificationId
        {
            get
            {
                lock (SyncRoot)
                {
                    return _modificationId;
                }
            }
        }

        /// <summary>
        /// Wraps a single property in the dictionary form, so both entry points share
        /// SetProperties.
        /// </summary>
        public override IRequest SetProperty(CategoryProperty prop, object value)
        {
            return this.SetProperties(new Dictionary<CategoryProperty, object>()
            {
                {prop, value}
            });
        }

        /// <summary>
        /// The inner request from _SetProperties is created now but runs only when the returned
        /// request executes. Its list of changed properties is dropped and its progress is
        /// forwarded. Aborting the outer request calls Abort(false) on the inner one.
        /// </summary>
        public override IRequest SetProperties(Dictionary<CategoryProperty, object> props)
        {
            var setPropertiesRequest = _SetProperties(props, true);

            var request = new Request(
                delegate
                {
                    setPropertiesRequest.Execute();
                },
                delegate
                {
                    setPropertiesRequest.Abort(false);
                }
            );

            setPropertiesRequest.Progress += (sender, e) =>
            {
                request.OnProgress(e.Progress);
            };

            return new RequestWithProgressManager(request);
        }

        /// <summary>
        /// Aborts pending repository work for this category and all its descendants, and disposes
        /// the children while SyncRoot is held. Only then does the base release its own resources.
        /// </summary>
        public override void Dispose()
        {
            lock (SyncRoot)
            {
                // Abort.
                _Abort();

                foreach (ICategory subCategory in _subCategories)
                    subCategory.Dispose();
                foreach (IShape shape in _shapes)
                    shape.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Creates the sub-category on the server first. The local copy is built, given its id and
        /// saved only after the repository returns that id, so a failing server call adds nothing
        /// locally.
        /// </summary>
        public override IRequest<ICategory> AddCategory(string name)
        {
            var name_local = name;

            Request<ICategory> request = null;
            IRequest<string> r_AddSubCategory = null;

            // Set by the abort delegate. It is checked before the repository request is created,
            // so an abort that arrives first stops the work without any server call.
            var abort = false;

            request = new Request<ICategory>(
                delegate
                {
                    var subCategory = new AddOrUpdateSubCategoryEntity()
                    {
                        Name = name_local
                    };

                    // The abort checks and the registration in _activeRequests happen under one
                    // lock. Either _Abort finds this request in the list, or this code sees the
                    // locked flag.
                    lock (_locked.LockToken)
                    {
                        if (abort || _locked.Value)
                            throw new RequestAbortedException();

                        // The new sub-category is addressed by the library id, the root's id and
                        // the path of server ids from below the root down to this category.
                        r_AddSubCategory = _repository.AddSubCategory(((ShapeLibrary)Library).Id, ((Category)RootCategory).Id, _GetPath(), subCategory, _credentials);
                        _activeRequests.Add(request);
                    }

                    r_AddSubCategory.Progress += delegate(object sender, ProgressEventArgs e)
                    {
                        request.OnProgress(e.Progress);
                    };

                    IOnlineShapeLibrary library;
                    lock (SyncRoot)
                        library = Library as IOnlineShapeLibrary;

                    // Library updates are suspended around the repository call and the local
                    // insertion. The finally block resumes them and unregisters the request even
                    // after an exception or abort.
                    library.SuspendUpdate();
                    try
                    {
                        var id = r_AddSubCategory.Execute();

                        // The local category is built by name through the base factory. Setting Id
                        // saves its configuration and bumps its counter before it joins
                        // _subCategories, and _Save then persists this category.
                        var category = (Category)_CreateCategory(name_local);
                        category.Id = id;
                        _subCategories.Add(category);

                        _Save();

                        return category;
                    }
                    finally
                    {
                        library.ResumeUpdate();
                        lock (_locked.LockToken)
                        {
                            _activeRequests.Remove(request);
                        }
                    }
                },
                () =>
                {
                    // Abort delegate: marks the request as aborted and, if the repository request
                    // already exists, aborts it too. It shares the lock used when that request is
                    // created.
                    lock (_locked.LockToken)
                    {
                        abort = true;
                        if (r_AddSubCategory != null)
                            r_AddSubCategory.Abort(false);
                    }
                }
            );

            return new RequestWithProgressManager<ICategory>(request);
        }

        /// <summary>
        /// Requires icon, preview and data. Like AddCategory, it creates the shape on the server
        /// first and builds the local shape with the returned id only after success.
        /// </summary>
        public override IRequest<IShape> AddShape(Image icon,
                                                  Image preview,
                                                  Stream data,
                                                  string dataFormat,
                                                  string editShapeName,
                                                  PointF? position,
                                                  string name = null,
                                                  string tags = "")
        {
            if (icon == null)
                throw new ArgumentNullException(nameof(icon));
            if (preview == null)
                throw new ArgumentNullException(nameof(preview));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var name_local = name;
            var tags_local = tags;
            var position_local = position;
            var icon_local = icon;
            var preview_local = preview;
            var data_local = data;
            var dataFormat_local = dataFormat;
            var editShapeName_local = editShapeName;

            Request<IShape> request = null;
            IRequest<string> r_AddShape = null;

            bool abort = false;

            request = new Request<IShape>(
                delegate
                {
                    // A null or empty name is replaced by one from GenerateShapeName, based on the
                    // localized default name. The local shape below reuses the same name.
                    var shape = new AddOrUpdateShapeEntity()
                    {
                        Name = !String.IsNullOrEmpty(name_local) ? name_local : this.GenerateShapeName(Strings.ShapeDefaultName),
                        Tags = tags_local,
                        Position = position_local,
                        Icon = icon_local,
                        Preview = preview_local,
                        Data = data_local,
                        DataFormat = dataFormat_local,
                        EditShapeName = editShapeName_local
                    };

                    lock (_locked.LockToken)
                    {
                        if (abort || _locked.Value)
                            throw new RequestAbortedException();

                        r_AddShape = _repository.AddShape(((ShapeLibrary)Library).Id, ((Category)RootCategory).Id, _GetPath(), shape, _credentials);
                        _activeRequests.Add(request);
                    }

                    r_AddShape.Progress += delegate(object sender, ProgressEventArgs e)
                    {
                        request.OnProgress(e.Progress);
                    };

                    IOnlineShapeLibrary library;
                    lock (SyncRoot)
                        library = Library as IOnlineShapeLibrary;

                    library.SuspendUpdate();
                    try
                    {
                        var id = r_AddShape.Execute();

                        // The local shape is built from the same captured values and then given
                        // the server id.
                        var newShape = (Shape)_CreateShape(shape.Name, icon_local, preview_local, data_local, dataFormat_local, editShapeName_local, position_local, tags_local);
                        newShape.SetIdOnServer(id);
                        return newShape;
                    }
                    finally
                    {
                        library.ResumeUpdate();
                        lock (_locked.LockToken)
                        {
                            _activeRequests.Remove(request);
                        }
                    }
                },
                () =>
                {
                    lock (_locked.LockToken)
                    {
                        abort = true;
                        if (r_AddShape != null)
                            r_AddShape.Abort(false);
                    }
                }
            );

            return new RequestWithProgressManager<IShape>(request);
        }

        /// <summary>
        /// Deletes a sub-category on the server, then removes it locally through the base. Its
        /// pending requests are aborted before the delete call. Because _Abort leaves its locked
        /// flag set, that category refuses any new repository request from then on.
        /// </summary>
        public override IRequest<bool> RemoveCategory(ICategory category)
        {
            var category_local = category;

            Request<bool> request = null;
            IRequest r_DeleteCategory = null;

            bool abort = false;

            request = new Request<bool>(
                delegate
                {
                    lock (_locked.LockToken)
                    {
                        if (abort || _locked.Value)
                            throw new RequestAbortedException();

                        // The root id and the path come from the category being removed, not from
                        // this one, so the server gets that category's full location.
                        r_DeleteCategory = _repository.DeleteSubCategory(((ShapeLibrary)Library).Id, ((Category)category_local.RootCategory)._idOnServer, ((Category)category_local)._GetPath(), _credentials);
                        _activeRequests.Add(request);
                    }

                    r_DeleteCategory.Progress += delegate(object sender, ProgressEventArgs e)
                    {
                        request.OnProgress(e.Progress);
                    };

                    IOnlineShapeLibrary library;
                    lock (SyncRoot)
                        library = Library as IOnlineShapeLibrary;

                    library.SuspendUpdate();
                    try
                    {
                        ((Category)category_local)._Abort();
                        r_DeleteCategory.Execute();

                        // The base removal request runs synchronously inside this request, and its
                        // result is returned.
                        return base.RemoveCategory(category_local).Execute();
                    }
                    finally
                    {
                        library.ResumeUpdate();

                        lock (_locked.LockToken)
                        {
                            _activeRequests.Remove(request);
                        }
                    }
                },
                () =>
                {
                    lock (_locked.LockToken)
                    {
                        abort = true;
                        if (r_DeleteCategory != null)
                            r_DeleteCategory.Abort(false);
                    }
                }
            );

            return new RequestWithProgressManager<bool>(request);
        }

        /// <summary>
        /// Same order as RemoveCategory, applied to a shape: abort the shape's pending work, delete
        /// it on the server, then remove it locally through the base.
        /// </summary>
        public override IRequest<bool> RemoveShape(IShape shape)
        {
            var shape_local = shape;

            Request<bool> request = null;
            IRequest r_DeleteShape = null;

            bool abort = false;

            request = new Request<bool>(
                delegate
                {
                    lock (_locked.LockToken)
                    {
                        if (abort || _locked.Value)
                            throw new RequestAbortedException();

                        // The location comes from the shape's own category, and the shape is
                        // identified by its server id.
                        r_DeleteShape = _repository.DeleteShape(((ShapeLibrary)Library).Id, ((Category)shape_local.Category.RootCategory)._idOnServer, ((Category)shape_local.Category)._GetPath(), ((Shape)shape_local).GetIdOnServer(), _credentials);
                        _activeRequests.Add(request);
                    }

                    r_DeleteShape.Progress += delegate(object sender, ProgressEventArgs e)
                    {
                        request.OnProgress(e.Progress);
                    };

                    IOnlineShapeLibrary library;
                    lock (SyncRoot)
                        library = Library as IOnlineShapeLibrary;

                    library.SuspendUpdate();
                    try
                    {
                        ((Shape)shape_local)._Abort();
                        r_DeleteShape.Execute();

                        return base.RemoveShape(shape_local).Execute();
                    }
                    finally
                    {
                        library.ResumeUpdate();

                        lock (_locked.LockToken)
                        {
                            _activeRequests.Remove(request);
                        }
                    }
                },
                () =>
                {
                    lock (_locked.LockToken)
                    {
                        abort = true;
                        if (r_DeleteShape != null)
                            r_DeleteShape.Abort(false);
                    }
                }
            );

            return new RequestWithProgressManager<bool>(request);
        }

        /// <summary>
        /// Wraps the caller's callback. When this category is a root and the copy is an online
        /// Category, the online configuration in the copy's archive is cleared before the caller's
        /// callback runs.
        /// </summary>
        public override IRequest<ICategory> CopyTo(ICategory category, Action<ICategory> onCategoryCreated)
        {
            var onCategoryCreated_local = onCategoryCreated;
            var onCategoryCreated_merged = new Action<ICategory>(r =>
                {
                    if (ParentCategory == null && r is Category)
                    {
                        var archive = ((Category)r)._GetArchive();
                        if (archive != null)
                            archive.ClearOnlineConfig(false);
                    }

                    if (onCategoryCreated_local != null)
                        onCategoryCreated_local(r);
                }
            );

            return base.CopyTo(category, onCategoryCreated_merged);
        }

        /// <summary>
        /// When copying into a library, the clearing applies only to a root copied as a plain local
        /// category, not as an online one. The caller's callback, if any, runs afterwards.
        /// </summary>
        public override IRequest<ICategory> CopyTo(IShapeLibrary library, Action<ICategory> onCategoryCreated = null, bool tryToMerge = false)
        {
            var onCategoryCreated_local = onCategoryCreated;
            var onCategoryCreated_merged = new Action<ICategory>(r =>
                {
                    if (ParentCategory == null && r is Core.ShapeLibrary.Category && !(r is Category))
                    {
                        var archive = ((Core.ShapeLibrary.Category)r)._GetArchive();
                        if (archive != null)
                            archive.ClearOnlineConfig(false);
                    }

                    if (onCategoryCreated_local != null)
                        onCategoryCreated_local(r);
                }
            );

            return base.CopyTo(library, onCategoryCreated_merged, tryToMerge);
        }

        /// <summary>
        /// Wraps a shape archive in an online Shape that shares this category's repository,
        /// credentials, shape content manager and flags.
        /// </summary>
        internal override Core.ShapeLibrary.Shape _CreateShape(Data.ShapeLibrary.Local.IShapeArchive archive)
        {
            return new Shape(this, archive, _repository, _credentials, _shapeContentManager, _shapeMergeStrategy, _isExportable, _showImportButton);
        }

        /// <summary>
        /// Walks up from this category to the root, inserting each server id at the front. The
        /// root's own id is left out because the loop stops at the category without a parent. For
        /// Root &gt; A &gt; B, B yields [A, B] and the root yields an empty list.
        /// </summary>
        internal IEnumerable<string> _GetPath()
        {
            var category = this as ICategory;
            var path = new List<string>();
            while (category.ParentCategory != null)
            {
                path.Insert(0, ((Category)category)._idOnServer);
                category = category.ParentCategory;
            }

            return path;
        }

        /// <summary>
        /// Applies a root snapshot from the server in order: sub-categories, then shapes, then the
        /// root's own properties. Returns how many counter steps this run accounted for. Content
        /// progress runs to 0.9 and archive closing from 0.9 to 0.98 when this call opened the
        /// archive; otherwise content runs up to 0.98.
        /// </summary>
        internal IRequest<long> _UpdateContent(RootCategoryEntity root, bool save)
        {
            long startModificationId;
            long modificationId;
            lock (SyncRoot)
            {
                // Both start at the current counter. modificationId advances with each step whose
                // changes are accounted for, and its distance from startModificationId is the
                // result.
                startModificationId = _modificationId;
                modificationId = _modificationId;
            }

            // Abort state for this request only. locked is set by the abort delegate, and
            // activeRequest is the nested update currently running, so it can be aborted as well.
            var locked = new SynchronizedValue<bool>();
            IRequest<long> activeRequest = null;
            Request<long> request = null;

            request = new Request<long>(
                delegate
                {
                    lock (SyncRoot)
                    {
                        // The counter moved between creating and executing the request, meaning
                        // some modification happened meanwhile, so the update is abandoned.
                        if (modificationId != _modificationId)
                            throw new AbortedException();
                    }

                    // Only the first of several nested or concurrent updates opens the archive.
                    // requestedClose records that this call must close it in finally and clear
                    // _updatingFromServer.
                    bool requestedClose = false;
                    lock (SyncRoot)
                    {
                        if (!_updatingFromServer)
                        {
                            _GetArchive().Open();
                            requestedClose = true;
                            _updatingFromServer = true;
                        }
                    }

                    try
                    {
                        var result_local = 0f;

                        if (root.Categories != null)
                        {
                            // Sub-categories get a progress share of (total - direct shapes) /
                            // total. Example: sub-category A with two shapes counts 3,
                            // sub-category B with one shape counts 2, and five direct shapes make
                            // a total of 10. Categories then get 0.5 of the 0.9 budget, reaching
                            // 0.45, and shapes fill 0.45 to 0.9.
                            var totalCategoryCountOfServer = _GetCategoryCount(root);
                            var totalShapeCountOfServer = root.Shapes != null ? root.Shapes.Count : 0;

                            IRequest<long> r_UpdateCategories;
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                // The nested request is created under SyncRoot right after the
                                // counter check, so no modification can slip in between.
                                r_UpdateCategories = _UpdateCategories(root.Categories, save);
                            }
                            // Publishing activeRequest under locked.LockToken pairs with the abort
                            // delegate: an abort either finds this request or is seen by this
                            // check.
                            lock (locked.LockToken)
                            {
                                if (locked.Value)
                                    throw new RequestAbortedException();
                                activeRequest = r_UpdateCategories;
                            }
                            r_UpdateCategories.Progress += delegate(object sender, ProgressEventArgs e)
                            {
                                request.OnProgress(e.Progress * (totalCategoryCountOfServer > 0 ? (float)(totalCategoryCountOfServer - totalShapeCountOfServer) / (float)totalCategoryCountOfServer : 1f) * (requestedClose ? 0.9f : 0.98f));
                            };

                            var modifications = r_UpdateCategories.Execute();
                            lock (SyncRoot)
                            {
                                // The nested update measures this same counter. Afterwards the
                                // counter must equal the snapshot plus the modifications it
                                // reports; any other value means a concurrent change, and the
                                // update aborts.
                                if (modificationId + modifications != _modificationId)
                                    throw new AbortedException();
                                modificationId = _modificationId;
                            }

                            result_local = (totalCategoryCountOfServer > 0 ? (float)(totalCategoryCountOfServer - totalShapeCountOfServer) / (float)totalCategoryCountOfServer : 1f) * (requestedClose ? 0.9f : 0.98f);
                        }

                        if (locked.Value)
                            throw new RequestAbortedException();
                        if (root.Shapes != null)
                        {
                            IRequest<long> r_UpdateShapes;
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                r_UpdateShapes = _UpdateShapes(root.Shapes, save);
                            }
                            lock (locked.LockToken)
                            {
                                if (locked.Value)
                                    throw new RequestAbortedException();
                                activeRequest = r_UpdateShapes;
                            }
                            r_UpdateShapes.Progress += delegate(object sender, ProgressEventArgs e)
                            {
                                request.OnProgress(result_local + e.Progress * ((requestedClose ? 0.9f : 0.98f) - result_local));
                            };

                            var modifications = r_UpdateShapes.Execute();
                            lock (SyncRoot)
                            {
                                if (modificationId + modifications != _modificationId)
                                    throw new AbortedException();
                                modificationId = _modificationId;
                            }
                        }
                    }
                    finally
                    {
                        // Closing reports progress as 0.9 + p * 0.08. The flag is cleared only by
                        // the call that opened the archive.
                        if (requestedClose)
                        {
                            _GetArchive().Close(p =>
                                {
                                    request.OnProgress(0.9f + p * 0.08f);
                                });

                            lock (SyncRoot)
                                _updatingFromServer = false;
                        }
                    }

                    if (locked.Value)
                        throw new RequestAbortedException();
                    request.OnProgress(0.98f);

                    // The root's own properties are applied last, under SyncRoot and after a final
                    // counter check.
                    lock (SyncRoot)
                    {
                        if (modificationId != _modificationId)
                            throw new AbortedException();

                        var idChanged = false;
                        // A server id is adopted only when none is stored yet; an existing id is
                        // never overwritten here.
                        if (String.IsNullOrEmpty(_idOnServer) && root.Id != null)
                        {
                            _idOnServer = root.Id;
                            idChanged = true;
                        }

                        // Only values present in the payload are collected. Null fields leave the
                        // local property unchanged.
                        var properties = new Dictionary<CategoryProperty, object>();
                        if (root.Name != null)
                            properties.Add(CategoryProperty.Name, root.Name);
                        if (root.SortKey != null)
                            properties.Add(CategoryProperty.SortKey, root.SortKey);
                        if (root.ShapeIconSize.HasValue)
                            properties.Add(CategoryProperty.ShapeIconSize, root.ShapeIconSize);
                        if (root.ShowShapeNames.HasValue)
                            properties.Add(CategoryProperty.ShowShapeNames, root.ShowShapeNames);
                        if (root.Slug != null)
                            properties.Add(CategoryProperty.Slug, root.Slug);
                        if (root.Author != null)
                            properties.Add(CategoryProperty.Author, root.Author);
                        if (root.AuthorWebsite != null)
                            properties.Add(CategoryProperty.AuthorWebsite, root.AuthorWebsite);
                        if (root.License != null)
                            properties.Add(CategoryProperty.License, root.License);
                        if (root.LicenseLink != null)
                            properties.Add(CategoryProperty.LicenseLink, root.LicenseLink);
                        if (root.Description != null)
                            properties.Add(CategoryProperty.Description, root.Description);
                        if (root.Tags != null)
                            properties.Add(CategoryProperty.Tags, root.Tags);
                        if (root.IsPaid.HasValue)
                            properties.Add(CategoryProperty.IsPaid, root.IsPaid);
                        if (root.Cost.HasValue)
                            properties.Add(CategoryProperty.Cost, root.Cost);
                        // The server hash is always recorded. When the server reports an empty
                        // hash but a local icon exists, the local icon is cleared. A different
                        // non-empty hash is left for the Icon getter to download.
                        if (root.IconHash != null)
                        {
                            _iconHashOnServer = root.IconHash;
                            if (_iconHashOnServer == String.Empty && _iconHash != String.Empty)
                                properties.Add(CategoryProperty.Icon, null);
                        }
                        if (root.ScreenshotHash != null)
                        {
                            _screenshotHashOnServer = root.ScreenshotHash;
                            if (_screenshotHashOnServer == String.Empty && _screenshotHash != String.Empty)
                                properties.Add(CategoryProperty.Screenshot, null);
                        }
                        if (root.IsPublic.HasValue)
                            properties.Add(CategoryProperty.IsPublic, root.IsPublic);
                        if (root.IsFeatured.HasValue)
                            properties.Add(CategoryProperty.IsFeatured, root.IsFeatured);
                        if (root.TrialShapesPerCategory.HasValue)
                            properties.Add(CategoryProperty.TrialShapesPerCategory, root.TrialShapesPerCategory);
                        // The server's ShapeCount is applied only when the payload lacks either
                        // sub-categories or shapes.
                        if (root.ShapeCount.HasValue)
                        {
                            if (root.Categories == null || root.Shapes == null)
                                properties.Add(CategoryProperty.ShapeCount, root.ShapeCount);
                        }

                        var updateCount = 0;
                        // Applied through the base _UpdateProperties, skipping this class's
                        // override, so server values are not sent back to the repository. The
                        // result counts the properties that actually changed.
                        if (properties.Count > 0)
                            updateCount = base._UpdateProperties(properties, true).Count();

                        // If only the id changed, no property update has saved anything. The
                        // configuration is saved and the counter bumped here so the new id is
                        // persisted.
                        if (idChanged && updateCount == 0)
                        {
                            _SaveConfiguration();
                            _TriggerModification();
                        }

                        // Absorbs the modifications made by the property update itself into the
                        // result.
                        modificationId = _modificationId;
                    }

                    return modificationId - startModificationId;
                },
                () =>
                {
                    // Sets the local flag and aborts the nested update that is running, if any.
                    // The checks between steps then throw RequestAbortedException.
                    lock (locked.LockToken)
                    {
                        locked.Value = true;
                        if (activeRequest != null)
                            activeRequest.Abort(false);
                    }
                }
            );

            return request;
        }

        /// <summary>
        /// Stops all repository work for this category and its descendants. It sets the locked flag
        /// for good, aborts every registered request, recurses into sub-categories and shapes, and
        /// cancels this category's pending downloads at the content manager.
        /// </summary>
        internal void _Abort()
        {
            List<IRequestBase> activeRequests;
            List<ICategory> subCategories;
            List<IShape> shapes;

            lock (_locked.LockToken)
            {
                _locked.Value = true;

                // The lists are copied under the lock and processed outside it, so requests that
                // finish and remove themselves from _activeRequests do not disturb the iteration.
                activeRequests = new List<IRequestBase>(_activeRequests);
                subCategories = new List<ICategory>(_subCategories);
                shapes = new List<IShape>(_shapes);
            }

            foreach (IRequestBase request in activeRequests)
                request.Abort(true);

            foreach (ICategory subCategory in subCategories)
                ((Category)subCategory)._Abort();

            foreach (IShape shape in shapes)
                ((Shape)shape)._Abort();

            _contentManager.CancelCategoryRequests(this);
        }

        /// <summary>
        /// Bumps the counter for any property change except a lone Icon or Screenshot change whose
        /// hash matched the server, such as an icon equal to the server copy. Example: {Name}
        /// triggers; {Icon} with _iconHashChanged false does not; {Icon, Name} triggers because
        /// more than one property changed.
        /// </summary>
        protected override void _ModifyProperties(IEnumerable<CategoryProperty> props)
        {
            bool action;
            lock (SyncRoot)
                action = ((props.Count() != 1 || (props.First() != CategoryProperty.Icon || _iconHashChanged)
                        && (props.First() != CategoryProperty.Screenshot || _screenshotHashChanged)));

            if (action)
                _TriggerModification();

            base._ModifyProperties(props);
        }

        /// <summary>
        /// Bumps the counter and subscribes to an online child's ModificationChanged before the
        /// base adds it, so the child's later changes bubble up.
        /// </summary>
        protected override void _InternalAddCategory(ICategory category)
        {
            lock (SyncRoot)
            {
                _TriggerModification();

                var cat = category as Category;
                if (cat != null)
                {
                    cat.ModificationChanged += _SubCategory_ModificationChanged;
                }
            }

            base._InternalAddCategory(category);
        }

        /// <summary>
        /// Unsubscribes from the child, lets the base remove it, then disposes it. The removed
        /// category must not be used afterwards.
        /// </summary>
        protected override void _InternalRemoveCategory(ICategory category)
        {
            lock (SyncRoot)
            {
                _TriggerModification();

                Category cat = category as Category;
                if (cat != null)
                {
                    cat.ModificationChanged -= _SubCategory_ModificationChanged;
                }
            }

            base._InternalRemoveCategory(category);
            category.Dispose();
        }

        /// <summary>
        /// Same as for categories: bump the counter and subscribe to the shape's
        /// ModificationChanged before the base adds it.
        /// </summary>
        protected override void _InternalAddShape(IShape shape)
        {
            lock (SyncRoot)
            {
                _TriggerModification();

                Shape sha = shape as Shape;
                if (sha != null)
                {
                    sha.ModificationChanged += _Shape_ModificationChanged;
                }
            }
            base._InternalAddShape(shape);
        }

        /// <summary>
        /// Unsubscribes, removes through the base, then disposes the removed shape.
        /// </summary>
        protected override void _InternalRemoveShape(IShape shape)
        {
            lock (SyncRoot)
            {
                _TriggerModification();

                Shape sha = shape as Shape;
                if (sha != null)
                {
                    sha.ModificationChanged -= _Shape_ModificationChanged;
                }
            }

            base._InternalRemoveShape(shape);
            shape.Dispose();
        }

        /// <summary>
        /// Sub-categories created from archives use the private constructor, with this category as
        /// parent and the same shared dependencies.
        /// </summary>
        protected override Core.ShapeLibrary.Category _CreateCategory(Data.ShapeLibrary.Local.ICategoryArchive archive)
        {
            return new Category(this, archive, _repository, _credentials, _contentManager, _shapeContentManager, _categoryMergeStrategy, _shapeMergeStrategy, _isExportable, _showImportButton);
        }

        /// <summary>
        /// Local property updates go through _SetProperties and run synchronously, so they reach
        /// the repository before the local copy changes.
        /// </summary>
        protected override IEnumerable<CategoryProperty> _UpdateProperties(Dictionary<CategoryProperty, object> props, bool save = true)
        {
            return _SetProperties(props, save).Execute();
        }

        /// <summary>
        /// Returns true when at least one property was actually changed.
        /// </summary>
        protected override bool _ModifyProperty(CategoryProperty prop, object value, bool save = true)
        {
            return _UpdateProperties(
                new Dictionary<CategoryProperty, object>()
                {
                    { prop, value }
                }, save).Count() > 0;
        }

        /// <summary>
        /// Besides the base fields, loads the server id and both server hashes from the stored
        /// configuration.
        /// </summary>
        protected override void _UpdateConfiguration(Data.ShapeLibrary.Local.Config.ICategoryConfig config)
        {
            lock (SyncRoot)
            {
                base._UpdateConfiguration(config);

                _idOnServer = config.Id;
                _iconHashOnServer = config.IconHash;
                _screenshotHashOnServer = config.ScreenshotHash;
            }
        }

        /// <summary>
        /// Writes the same three values back into the configuration, mirroring
        /// _UpdateConfiguration.
        /// </summary>
        protected override void _UpdateArchive(Data.ShapeLibrary.Local.Config.ICategoryConfig config)
        {
            lock (SyncRoot)
            {
                base._UpdateArchive(config);

                config.Id = _idOnServer;
                config.IconHash = _iconHashOnServer;
                config.ScreenshotHash = _screenshotHashOnServer;
            }
        }

        /// <summary>
        /// Hashes the stored icon with SHA-256 so the Icon getter can compare it with the server
        /// hash. With no stored icon the hash is empty, which matches an empty server hash.
        /// </summary>
        protected override Stream _GetIcon()
        {
            lock (SyncRoot)
            {
                var stream = base._GetIcon();
                if (stream != null)
                    _iconHash = Utils.ComputeSha256Hash(stream);
                else
                    _iconHash = String.Empty;

                return stream;
            }
        }

        /// <summary>
        /// After storing, _iconHashChanged records whether the new local hash differed from the
        /// server hash, and the local hash then becomes the server hash. A stream equal to the
        /// server copy leaves the flag false, so _ModifyProperties does not count the change.
        /// </summary>
        protected override void _SetIcon(Stream value)
        {
            lock (SyncRoot)
            {
                base._SetIcon(value);

                if (value != null)
                    _iconHash = Utils.ComputeSha256Hash(value);
                else
                    _iconHash = String.Empty;

                _iconHashChanged = (_iconHashOnServer != _iconHash);
                _iconHashOnServer = _iconHash;

            }
        }

        /// <summary>
        /// Same hashing as _GetIcon, for the screenshot.
        /// </summary>
        protected override Stream _GetScreenshot()
        {
            lock (SyncRoot)
            {
                var stream = base._GetScreenshot();
                if (stream != null)
                    _screenshotHash = Utils.ComputeSha256Hash(stream);
                else
                    _screenshotHash = String.Empty;

                return stream;
            }
        }

        /// <summary>
        /// Same flag logic as _SetIcon, for the screenshot.
        /// </summary>
        protected override void _SetScreenshot(Stream value)
        {
            lock (SyncRoot)
            {
                base._SetScreenshot(value);

                if (value != null)
                    _screenshotHash = Utils.ComputeSha256Hash(value);
                else
                    _screenshotHash = String.Empty;

                _screenshotHashChanged = (_screenshotHashOnServer != _screenshotHash);
                _screenshotHashOnServer = _screenshotHash;

            }
        }

        /// <summary>
        /// Raises ModificationChanged if anyone listens. Because it is called from
        /// _TriggerModification while SyncRoot is held, handlers run under this category's lock.
        /// </summary>
        protected void _TriggerModificationChanged()
        {
            if (ModificationChanged != null)
                ModificationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Counts every sub-category node and every shape below a server entity, not counting the
        /// entity itself. Example: two sub-categories with two shapes and one shape, plus five
        /// direct shapes, give (1+2) + (1+1) + 5 = 10. A null entity counts 0.
        /// </summary>
        static int _GetCategoryCount(RootCategoryEntity category)
        {
            var count = 0;
            if (category != null)
            {
                if (category.Categories != null)
                    foreach (var c in category.Categories)
                        count += 1 + _GetCategoryCount(c.Value);
                if (category.Shapes != null)
                    count += category.Shapes.Count;
            }

            return count;
        }

        /// <summary>
        /// Same count for a sub-category entity, used in the recursion above and by
        /// _UpdateCategories.
        /// </summary>
        static int _GetCategoryCount(SubCategoryEntity category)
        {
            var count = 0;
            if (category != null)
            {
                if (category.Categories != null)
                    foreach (var c in category.Categories)
                        count += 1 + _GetCategoryCount(c.Value);
                if (category.Shapes != null)
                    count += category.Shapes.Count;
            }

            return count;
        }

        /// <summary>
        /// Increments the counter and raises ModificationChanged inside one SyncRoot lock, so
        /// listeners see a counter that already includes this change.
        /// </summary>
        void _TriggerModification()
        {
            lock (SyncRoot)
            {
                _modificationId++;
                _TriggerModificationChanged();
            }
        }

        /// <summary>
        /// Builds the request that sends property changes to the repository and, once that
        /// succeeds, applies them locally through the base. It returns the properties the base
        /// reports as changed. An empty dictionary returns an empty list without a server call.
        /// </summary>
        IRequest<IEnumerable<CategoryProperty>> _SetProperties(Dictionary<CategoryProperty, object> props, bool save)
        {
            bool abort = false;

            IRequest r_UpdateSubCategory = null;
            Request<IEnumerable<CategoryProperty>> request = null;

            request = new Request<IEnumerable<CategoryProperty>>(
                delegate
                {
                    if (props.Count == 0)
                        return new List<CategoryProperty>();

                    IOnlineShapeLibrary library;
                    // A root sends the full root entity. A sub-category entity carries only name,
                    // sort key, icon size, name display and trial shape count; other keys are not
                    // sent but are still passed to the local update below.
                    if (ParentCategory == null)
                    {
                        var entity = new AddOrUpdateRootCategoryEntity();
                        // Values are cast to the entity's types, so each must hold exactly that
                        // type; Cost, for example, must be a boxed decimal to unbox.
                        if (props.ContainsKey(CategoryProperty.Name))
                            entity.Name = (string)props[CategoryProperty.Name];
                        if (props.ContainsKey(CategoryProperty.SortKey))
                            entity.SortKey = (string)props[CategoryProperty.SortKey];
                        if (props.ContainsKey(CategoryProperty.ShapeIconSize))
                            entity.ShapeIconSize = (ShapeIconSize)props[CategoryProperty.ShapeIconSize];
                        if (props.ContainsKey(CategoryProperty.ShowShapeNames))
                            entity.ShowShapeNames = (bool)props[CategoryProperty.ShowShapeNames];
                        if (props.ContainsKey(CategoryProperty.Slug))
                            entity.Slug = (string)props[CategoryProperty.Slug];
                        if (props.ContainsKey(CategoryProperty.Author))
                            entity.Author = (string)props[CategoryProperty.Author];
                        if (props.ContainsKey(CategoryProperty.AuthorWebsite))
                            entity.AuthorWebsite = (string)props[CategoryProperty.AuthorWebsite];
                        if (props.ContainsKey(CategoryProperty.License))
                            entity.License = (string)props[CategoryProperty.License];
                        if (props.ContainsKey(CategoryProperty.LicenseLink))
                            entity.LicenseLink = (string)props[CategoryProperty.LicenseLink];
                        if (props.ContainsKey(CategoryProperty.Description))
                            entity.Description = (string)props[CategoryProperty.Description];
                        if (props.ContainsKey(CategoryProperty.Tags))
                            entity.Tags = (string)props[CategoryProperty.Tags];
                        if (props.ContainsKey(CategoryProperty.IsPaid))
                            entity.IsPaid = (bool)props[CategoryProperty.IsPaid];
                        if (props.ContainsKey(CategoryProperty.Cost))
                            entity.Cost = (decimal)props[CategoryProperty.Cost];
                        if (props.ContainsKey(CategoryProperty.Icon))
                            entity.Icon = (Image)props[CategoryProperty.Icon];
                        if (props.ContainsKey(CategoryProperty.Screenshot))
                            entity.Screenshot = (Image)props[CategoryProperty.Screenshot];
                        if (props.ContainsKey(CategoryProperty.IsPublic))
                            entity.IsPublic = (bool)props[CategoryProperty.IsPublic];
                        if (props.ContainsKey(CategoryProperty.IsFeatured))
                            entity.IsFeatured = (bool)props[CategoryProperty.IsFeatured];
                        if (props.ContainsKey(CategoryProperty.TrialShapesPerCategory))
                            entity.TrialShapesPerCategory = (int)props[CategoryProperty.TrialShapesPerCategory];

                        // As in AddCategory, the abort checks and the registration happen under
                        // one lock.
                        lock (_locked.LockToken)
                        {
                            if (abort || _locked.Value)
                                throw new RequestAbortedException();

                            r_UpdateSubCategory = _repository.UpdateRootCategory(((ShapeLibrary)Library).Id, _idOnServer, entity, _credentials);
                            _activeRequests.Add(request);
                        }
                    }
                    else
                    {
                        var entity = new AddOrUpdateSubCategoryEntity();
                        if (props.ContainsKey(CategoryProperty.Name))
                            entity.Name = (string)props[CategoryProperty.Name];
                        if (props.ContainsKey(CategoryProperty.SortKey))
                            entity.SortKey = (string)props[CategoryProperty.SortKey];
                        if (props.ContainsKey(CategoryProperty.ShapeIconSize))
                            entity.ShapeIconSize = (ShapeIconSize)props[CategoryProperty.ShapeIconSize];
                        if (props.ContainsKey(CategoryProperty.ShowShapeNames))
                            entity.ShowShapeNames = (bool)props[CategoryProperty.ShowShapeNames];
                        if (props.ContainsKey(CategoryProperty.TrialShapesPerCategory))
                            entity.TrialShapesPerCategory = (int)props[CategoryProperty.TrialShapesPerCategory];

                        lock (_locked.LockToken)
                        {
                            if (abort || _locked.Value)
                                throw new RequestAbortedException();

                            // A sub-category is addressed by the root's server id and the path of
                            // ids below the root.
                            r_UpdateSubCategory = _repository.UpdateSubCategory(((ShapeLibrary)Library).Id, ((Category)RootCategory)._idOnServer, _GetPath(), entity, _credentials);
                            _activeRequests.Add(request);
                        }
                    }

                    r_UpdateSubCategory.Progress += delegate(object sender, ProgressEventArgs e)
                    {
                        request.OnProgress(e.Progress);
                    };

                    lock (SyncRoot)
                        library = Library as IOnlineShapeLibrary;

                    library.SuspendUpdate();
                    try
                    {
                        r_UpdateSubCategory.Execute();

                        // The local update runs only after the repository call returned without an
                        // exception; a failing call leaves the local properties unchanged.
                        return base._UpdateProperties(props, save);
                    }
                    finally
                    {
                        library.ResumeUpdate();
                        lock (_locked.LockToken)
                        {
                            _activeRequests.Remove(request);
                        }
                    }
                },
                () =>
                {
                    lock (_locked.LockToken)
                    {
                        abort = true;
                        if (r_UpdateSubCategory != null)
                            r_UpdateSubCategory.Abort(false);
                    }
                }
            );

            return request;
        }

        /// <summary>
        /// Reconciles the local sub-categories with a server dictionary. With save set, local ones
        /// missing on the server are removed first. Then each entry is removed (null value),
        /// updated recursively or created. Progress spends 0.03 on the removal pass when there were
        /// local sub-categories and spreads the rest up to 0.97 by node count.
        /// </summary>
        IRequest<long> _UpdateCategories(IDictionary<string, SubCategoryEntity> categories, bool save)
        {
            long startModificationId;
            long modificationId;
            lock (SyncRoot)
            {
                startModificationId = _modificationId;
                modificationId = _modificationId;
            }

            var locked = new SynchronizedValue<bool>();
            IRequest<long> activeRequest = null;
            Request<long> request = null;

            request = new Request<long>(
                delegate
                {
                    lock (SyncRoot)
                    {
                        if (modificationId != _modificationId)
                            throw new AbortedException();
                    }

                    float result_local = 0;

                    if (save)
                    {
                        var count = _subCategories.Count;
                        // Walks backwards so that a removal does not shift the indices still to
                        // visit. This pass rises to 0.03; with 4 local sub-categories that is
                        // 0.0075 per step.
                        for (var i = count - 1; i >= 0; i--)
                        {
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                Category subCategory = _subCategories[i] as Category;
                                if (subCategory != null)
                                {
                                    // A local sub-category survives only when some non-null server
                                    // entity carries its id.
                                    if (categories.Select(c => c.Value).FirstOrDefault(r => r != null && r.Id == subCategory.Id) == null)
                                    {
                                        Logger.Verbose("Removing category: Category [{0}] no longer exists on the server", subCategory.Id);
                                        _subCategories.Remove(subCategory);
                                    }
                                }
                                // Any change the removal makes is absorbed into modificationId
                                // inside the same lock, so only outside changes fail the next
                                // check.
                                modificationId = _modificationId;
                            }

                            if (locked.Value)
                                throw new RequestAbortedException();

                            request.OnProgress((float)(count - i)/(float)count*0.03f);
                        }
                        if (count > 0)
                            result_local = 0.03f;
                    }

                    var totalCategoryCountOfServer = 0;
                    var currentCategoryCount = 0;
                    var ressourceCounts = new Dictionary<string, int>();
                    // Each server entry weighs its node count plus one for itself. Example:
                    // entries counting 3 and 1 give a total of 6. After the first entry, progress
                    // reaches 0.03 + 4/6 * 0.94, about 0.657, when result_local is 0.03.
                    foreach (var category in categories)
                    {
                        var subCategoryCount = _GetCategoryCount(category.Value);
                        ressourceCounts.Add(category.Key, subCategoryCount);
                        totalCategoryCountOfServer = totalCategoryCountOfServer + subCategoryCount + 1;
                    }

                    if (locked.Value)
                        throw new RequestAbortedException();

                    foreach (var category in categories)
                    {
                        // The local sub-category is looked up by comparing the dictionary key with
                        // each child's server id.
                        var subCategory = _GetCategory(category.Key);

                        // A null value marks a category deleted on the server.
                        if (category.Value == null)
                        {
                            if (subCategory != null)
                            {
                                Logger.Verbose("Removing category: Category [{0}] no longer exists on the server", subCategory.Id);
                                lock (SyncRoot)
                                {
                                    if (modificationId != _modificationId)
                                        throw new AbortedException();
                                    _subCategories.Remove(subCategory);
                                    modificationId = _modificationId;
                                }
                            }
                        }
                        else if (subCategory != null)
                        {
                            Logger.Verbose("Updating category: Updating local category [{0}]", subCategory.Id);

                            var subCategoryCount = ressourceCounts[category.Key];

                            IRequest<long> r_UpdateContent;
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                // Existing sub-categories update recursively with the same save
                                // flag, and their progress is scaled into their share of the node
                                // total.
                                r_UpdateContent = subCategory._UpdateContent(category.Value, save);
                            }
                            lock (locked.LockToken)
                            {
                                if (locked.Value)
                                    throw new RequestAbortedException();
                                activeRequest = r_UpdateContent;
                            }
                            r_UpdateContent.Progress += delegate(object sender, ProgressEventArgs e)
                            {
                                request.OnProgress(result_local + ((float)currentCategoryCount + (float)subCategoryCount * e.Progress) / (float)totalCategoryCountOfServer * (0.97f - result_local));
                            };

                            var modifications = r_UpdateContent.Execute();
                            lock (SyncRoot)
                            {
                                if (modificationId + modifications != _modificationId)
                                    throw new AbortedException();
                                modificationId = _modificationId;
                            }
                        }
                        else
                        {
                            // A new category gets an archive named after the server name and is
                            // filled, with save false, before it is added.
                            Logger.Verbose("Creating category: Creating local category [{0}]", category.Value.Id);

                            var archive = _GetArchive().AddSubCategory(category.Value.Name);
                            var success = false;
                            try
                            {
                                var subCategory_local = (Category)_CreateCategory(archive);
                                var subCategoryCount = ressourceCounts[category.Key];

                                IRequest<long> r_UpdateContent;
                                lock (SyncRoot)
                                {
                                    if (modificationId != _modificationId)
                                        throw new AbortedException();
                                    r_UpdateContent = subCategory_local._UpdateContent(category.Value, false);
                                }
                                lock (locked.LockToken)
                                {
                                    if (locked.Value)
                                        throw new RequestAbortedException();
                                    activeRequest = r_UpdateContent;
                                }
                                r_UpdateContent.Progress += delegate(object sender, ProgressEventArgs e)
                                {
                                    request.OnProgress(result_local + ((float)currentCategoryCount + (float)subCategoryCount * e.Progress) / (float)totalCategoryCountOfServer * (0.97f - result_local));
                                };

                                // Its reported modifications are not added: the new category is
                                // not yet in _subCategories, and the check below expects this
                                // counter to be unchanged.
                                r_UpdateContent.Execute();

                                lock (SyncRoot)
                                {
                                    if (modificationId != _modificationId)
                                        throw new AbortedException();
                                    _subCategories.Add(subCategory_local);
                                    success = true;
                                    modificationId = _modificationId;
                                }
                            }
                            finally
                            {
                                // If anything failed before the category was added, including an
                                // abort, the archive just created is deleted again.
                                if (!success)
                                    archive.Delete();
                            }
                        }

                        if (locked.Value)
                            throw new RequestAbortedException();
                        // Progress after each entry uses the running node count; see the example
                        // above.
                        currentCategoryCount = currentCategoryCount + ressourceCounts[category.Key] + 1;
                        request.OnProgress(result_local + (float)currentCategoryCount/(float)totalCategoryCountOfServer*(0.97f - result_local));
                    }

                    return modificationId - startModificationId;
                },
                () =>
                {
                    lock (locked.LockToken)
                    {
                        locked.Value = true;
                        if (activeRequest != null)
                            activeRequest.Abort(false);
                    }
                }
            );

            return request;
        }

        /// <summary>
        /// Reconciles local shapes with a server dictionary the same way _UpdateCategories does: an
        /// optional removal pass up to 0.03, then removal, update or creation per entry, with
        /// progress up to 0.99 by entry count. Its abort only sets the flag, as shape updates run
        /// directly without nested requests.
        /// </summary>
        IRequest<long> _UpdateShapes(IDictionary<string, ShapeEntity> shapes, bool save)
        {
            long startModificationId;
            long modificationId;
            lock (SyncRoot)
            {
                startModificationId = _modificationId;
                modificationId = _modificationId;
            }

            var locked = new SynchronizedValue<bool>();
            Request<long> request = null;

            request = new Request<long>(
                delegate
                {
                    lock (SyncRoot)
                    {
                        if (modificationId != _modificationId)
                            throw new AbortedException();
                    }

                    float result_local = 0;

                    if (save)
                    {
                        var count = _shapes.Count;
                        for (var i = count - 1; i >= 0; i--)
                        {
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                Shape shape = _shapes[i] as Shape;
                                if (shape != null)
                                {
                                    // A local shape stays only if some non-null server entity
                                    // carries its server id.
                                    if (shapes.Select(c => c.Value).FirstOrDefault(r => r != null && r.Id == shape.GetIdOnServer()) == null)
                                    {
                                        Logger.Verbose("Removing shape: Shape [{0}] no longer exists on the server", shape.GetIdOnServer());
                                        _shapes.Remove(shape);
                                    }
                                }
                                modificationId = _modificationId;
                            }

                            if (locked.Value)
                                throw new RequestAbortedException();

                            request.OnProgress((float)(count - i) / (float)count * 0.03f);
                        }
                        if (count > 0)
                            result_local = 0.03f;
                    }

                    // current starts at -1 so that inside the loop body it is the entry's
                    // zero-based index. With 4 entries and result_local 0.03, progress after the
                    // second entry is 0.03 + 2/4 * 0.96 = 0.51.
                    var current = -1;
                    foreach (var shape in shapes)
                    {
                        current++;

                        var oldShape = _GetShape(shape.Key);

                        if (shape.Value == null)
                        {
                            if (oldShape != null)
                            {
                                Logger.Verbose("Removing shape: Shape [{0}] no longer exists on the server", oldShape.GetIdOnServer());
                                lock (SyncRoot)
                                {
                                    if (modificationId != _modificationId)
                                        throw new AbortedException();
                                    _shapes.Remove(oldShape);
                                    modificationId = _modificationId;
                                }
                            }
                        }
                        else if (oldShape != null)
                        {
                            Logger.Verbose("Updating shape: Updating local shape [{0}]", oldShape.GetIdOnServer());
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                // An existing shape takes the server values in place. Any counter
                                // change this causes is absorbed into modificationId.
                                oldShape._UpdateContent(shape.Value);
                                modificationId = _modificationId;
                            }
                        }
                        else
                        {
                            Logger.Verbose("Creating shape: Creating local shape [{0}]", shape.Value.Id);
                            lock (SyncRoot)
                            {
                                if (modificationId != _modificationId)
                                    throw new AbortedException();
                                // A new shape gets an archive named after the server name, is
                                // filled from the entity and is then added, all under one lock.
                                var archive = _GetArchive().AddShape(shape.Value.Name);
                                var newShape = _CreateShape(archive) as Shape;
                                newShape._UpdateContent(shape.Value);
                                _shapes.Add(newShape);
                                modificationId = _modificationId;
                            }
                        }

                        if (locked.Value)
                            throw new RequestAbortedException();

                        request.OnProgress(result_local + (float)(current + 1) / (float)shapes.Count * (0.99f - result_local));
                    }

                    return modificationId - startModificationId;
                },
                () =>
                {
                    locked.Value = true;
                }
            );

            return request;
        }

        /// <summary>
        /// Applies a sub-category snapshot: nested categories, then shapes, then the few
        /// sub-category properties. It never opens or closes the archive, so content progress runs
        /// to 0.97 and then jumps to 0.98 before the properties.
        /// </summary>
        IRequest<long> _UpdateContent(SubCategoryEntity subCategory, bool save)
        {
            long startModificationId;
            long modificationId;
            lock (SyncRoot)
            {
                startModificationId = _modificationId;
                modificationId = _modificationId;
            }

            var locked = new SynchronizedValue<bool>();
            IRequest<long> activeRequest = null;
            Request<long> request = null;

            request = new Request<long>(
                delegate
                {
                    lock (SyncRoot)
                    {
                        if (modificationId != _modificationId)
                            throw new AbortedException();
                    }

                    var result_local = 0f;

                    if (subCategory.Categories != null)
                    {
                        var totalCategoryCountOfServer = _GetCategoryCount(subCategory);
                        var totalShapeCountOfServer = subCategory.Shapes != null ? subCategory.Shapes.Count : 0;

                        IRequest<long> r_UpdateCategories;
                        lock (SyncRoot)
                        {
                            if (modificationId != _modificationId)
                                throw new AbortedException();
                            r_UpdateCategories = _UpdateCategories(subCategory.Categories, save);
                        }
                        lock (locked.LockToken)
                        {
                            if (locked.Value)
                                throw new RequestAbortedException();
                            activeRequest = r_UpdateCategories;
                        }
                        r_UpdateCategories.Progress += delegate(object sender, ProgressEventArgs e)
                        {
                            // Same category share as in the root version, scaled to 0.97.
                            request.OnProgress(e.Progress * (totalCategoryCountOfServer > 0 ? (float)(totalCategoryCountOfServer - totalShapeCountOfServer) / (float)totalCategoryCountOfServer : 1f) * 0.97f);
                        };

                        var modifications = r_UpdateCategories.Execute();
                        lock (SyncRoot)
                        {
                            if (modificationId + modifications != _modificationId)
                                throw new AbortedException();
                            modificationId = _modificationId;
                        }

                        result_local = (totalCategoryCountOfServer > 0 ? (float)(totalCategoryCountOfServer - totalShapeCountOfServer) / (float)totalCategoryCountOfServer : 1f) * 0.97f;
                    }

                    if (locked.Value)
                        throw new RequestAbortedException();
                    if (subCategory.Shapes != null)
                    {
                        IRequest<long> r_UpdateShapes;
                        lock (SyncRoot)
                        {
                            if (modificationId != _modificationId)
                                throw new AbortedException();
                            r_UpdateShapes = _UpdateShapes(subCategory.Shapes, save);
                        }
                        lock (locked.LockToken)
                        {
                            if (locked.Value)
                                throw new RequestAbortedException();
                            activeRequest = r_UpdateShapes;
                        }
                        r_UpdateShapes.Progress += delegate(object sender, ProgressEventArgs e)
                        {
                            request.OnProgress(result_local + e.Progress * (0.97f - result_local));
                        };

                        var modifications = r_UpdateShapes.Execute();
                        lock (SyncRoot)
                        {
                            if (modificationId + modifications != _modificationId)
                                throw new AbortedException();
                            modificationId = _modificationId;
                        }
                    }

                    if (locked.Value)
                        throw new RequestAbortedException();
                    request.OnProgress(0.98f);

                    lock (SyncRoot)
                    {
                        if (modificationId != _modificationId)
                            throw new AbortedException();

                        var idChanged = false;
                        // Adopts the server id only when none is stored, as for the root.
                        if (String.IsNullOrEmpty(_idOnServer) && subCategory.Id != null)
                        {
                            _idOnServer = subCategory.Id;
                            idChanged = true;
                        }

                        var properties = new Dictionary<CategoryProperty, object>();
                        if (subCategory.Name != null)
                            properties.Add(CategoryProperty.Name, subCategory.Name);
                        if (subCategory.SortKey != null)
                            properties.Add(CategoryProperty.SortKey, subCategory.SortKey);
                        // Only the properties a sub-category entity carries are applied, again
                        // through the base so that nothing is sent back.
                        if (subCategory.ShapeIconSize.HasValue)
                            properties.Add(CategoryProperty.ShapeIconSize, subCategory.ShapeIconSize.Value);
                        if (subCategory.ShowShapeNames.HasValue)
                            properties.Add(CategoryProperty.ShowShapeNames, subCategory.ShowShapeNames.Value);
                        if (subCategory.TrialShapesPerCategory.HasValue)
                            properties.Add(CategoryProperty.TrialShapesPerCategory, subCategory.TrialShapesPerCategory.Value);

                        var updateCount = 0;
                        if (properties.Count > 0)
                            updateCount = base._UpdateProperties(properties, true).Count();

                        // Persists a newly adopted id when no property change has saved the
                        // configuration.
                        if (idChanged && updateCount == 0)
                        {
                            _SaveConfiguration();
                            _TriggerModification();
                        }

                        modificationId = _modificationId;
                    }

                    return modificationId - startModificationId;
                },
                () =>
                {
                    lock (locked.LockToken)
                    {
                        locked.Value = true;
                        if (activeRequest != null)
                            activeRequest.Abort(false);
                    }
                }
            );

            return request;
        }

        /// <summary>
        /// Searches the local sub-categories by server id under SyncRoot. Returns null when none
        /// matches or when the child is not an online Category.
        /// </summary>
        Category _GetCategory(string id)
        {
            lock (SyncRoot)
            {
                foreach (ICategory c in _subCategories)
                {
                    var category = c as Category;
                    if (category != null && category.Id == id)
                        return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search over the shapes, by their server id.
        /// </summary>
        Shape _GetShape(string id)
        {
            lock (SyncRoot)
            {
                foreach (IShape s in _shapes)
                {
                    var shape = s as Shape;
                    if (shape != null && shape.GetIdOnServer() == id)
                        return shape;
                }
            }

            return null;
        }

        /// <summary>
        /// Bumps the counter when the removed category is this one; other removals are ignored.
        /// </summary>
        void library_CategoryRemoved(object sender, ItemEventArgs<ICategory> e)
        {
            if (e.Item == this)
                _TriggerModification();
        }

        /// <summary>
        /// A child's change bumps this category's counter, which raises its own ModificationChanged
        /// and so continues up to the root.
        /// </summary>
        void _SubCategory_ModificationChanged(object sender, EventArgs e)
        {
            _TriggerModification();
        }

        /// <summary>
        /// Same propagation for changes reported by a shape.
        /// </summary>
        void _Shape_ModificationChanged(object sender, EventArgs e)
        {
            _TriggerModification();
        }
    }
}
