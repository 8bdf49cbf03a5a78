/*
 * Keeps a shape's locally archived icon, preview and data in step with an online repository by
 * comparing the SHA-256 hash of each local stream with the hash last reported remotely. Reads go
 * through lazily executed request objects that wait on a per-resource in-progress flag, use local
 * content when the hashes match, and fetch from the repository only when they differ. Writes are
 * sent to the repository first and applied locally only afterwards. Hash and flag state is guarded
 * by SyncRoot, while the list of running requests and the shared abort flag are guarded by
 * _isAborted.LockToken. AbortPendingRequests sets that flag, so every request started afterwards
 * fails.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Core.Language;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;

#endregion

partial class OnlineShape
{
    #region Event Declarations

    /// <summary>
    ///     Occurs before the shapes data will be downloaded from the repository
    /// </summary>
    public event EventHandler BeforeDataDownload;

    #endregion

    #region Private Fields

    /// <summary>
    /// Backing delegate for the change notification, raised by OnChanged. Add/RemoveChangedHandler
    /// update it without taking a lock.
    /// </summary>
    private EventHandler _changed;

    #endregion

    #region Properties

    /// <summary>
    ///     Gets whether the shapes data needs to be downloaded from the repository
    /// </summary>
    public bool DataDownloadRequired
    {
        // Polls every millisecond until no data request holds _isDataDownloadInProgress, so the
        // answer is not taken from a half-finished download.
        get
        {
            while (true)
            {
                lock (SyncRoot)
                {
                    if (!_isDataDownloadInProgress)
                        break;
                }

                Thread.Sleep(1);
            }

            // The stream returned here is discarded; the data is read through the base getter only
            // for its side effects.
            base.GetPropertyValue<Stream>(ShapeProperty.Data);

            lock (SyncRoot)
            {
                // True only when a remote hash is known and differs from the local one. For
                // example, remote "r1" with local "" gives true, while a null remote hash (nothing
                // reported yet) gives false.
                return _cachedDataHash != null && _sha256HashData != _cachedDataHash;
            }
        }
    }

    #endregion

    #region Internal Methods

    internal string GetShapeId()
    {
        lock (SyncRoot)
        {
            return _id;
        }
    }

    /// <summary>
    /// The local cache is discarded and the change version bumped only when the id really changes,
    /// both while SyncRoot is held.
    /// </summary>
    internal void SetShapeId(string id)
    {
        lock (SyncRoot)
        {
            if (_id != id)
            {
                _id = id;
                ResetLocalCachedFiles();
                OnShapeInformationUpdated();
            }
        }
    }

    internal long GetChangeVersion()
    {
        lock (SyncRoot)
        {
            return _changeVersion;
        }
    }


    /// <summary>
    /// Compare-and-swap loop: combine the handler with the delegate last seen and retry if another
    /// thread replaced _changed in between. This way no concurrent subscription is lost.
    /// </summary>
    internal void AddChangedHandler(EventHandler handler)
    {
        EventHandler comparand = _changed;
        EventHandler previous;
        do
        {
            previous = comparand;
            var combined = (EventHandler) Delegate.Combine(previous, handler);
            comparand = Interlocked.CompareExchange(ref _changed, combined, previous);
        } while (comparand != previous);
    }

    /// <summary>
    /// Same retry loop, using Delegate.Remove. A handler that was never added leaves the delegate
    /// unchanged.
    /// </summary>
    internal void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler comparand = _changed;
        EventHandler previous;
        do
        {
            previous = comparand;
            EventHandler combined = (EventHandler) Delegate.Remove(previous, handler);
            comparand = Interlocked.CompareExchange(ref _changed, combined, previous);
        } while (comparand != previous);
    }

    /// <summary>
    ///     Gets a property of the shape
    /// </summary>
    /// <typeparam name="T">Expected data type of the property</typeparam>
    /// <param name="property">The property to get</param>
    /// <returns>Request for property value</returns>
    public override IRequest<T> GetProperty<T>(ShapeProperty property)
    {
        IRequest<T> request;
        // Icon, Preview and Data get dedicated request objects, and every other property goes to
        // the base. The casts require T to be Image for icon and preview and Stream for data; any
        // other T throws InvalidCastException here.
        switch (property)
        {
            case ShapeProperty.Icon:
                request = (IRequest<T>) DownloadShapeIconAsync();
                break;
            case ShapeProperty.Preview:
                request = (IRequest<T>) CreatePreviewRequest();
                break;
            case ShapeProperty.Data:
                request = (IRequest<T>) CreateDataRequest();
                break;
            default:
                request = base.GetProperty<T>(property);
                break;
        }
        // Every request is wrapped in a RequestWithProgressManager, whatever the property.
        return new RequestWithProgressManager<T>(request);
    }

    /// <summary>
    ///     Set multiple of the shapes properties
    /// </summary>
    /// <param name="properties">The properties and their values that should be set</param>
    /// <returns>Request for setting the property</returns>
    public override IRequest SetProperties(Dictionary<ShapeProperty, object> properties)
    {
        // Remote-then-local update. The list of changed properties it produces is dropped by the
        // wrapper request built below.
        IRequest<IEnumerable<ShapeProperty>> onlineRequest = UpdateLocalAndRemoteAsync(properties, true);
        Request request = null;
        // The wrapper only forwards Execute, Abort(false) and progress reports to the inner
        // request.
        request = new Request(() => onlineRequest.Execute(), () => onlineRequest.Abort(false));
        onlineRequest.Progress += (s, e) => request.OnProgress(e.Progress);
        return new RequestWithProgressManager(request);
    }

    /// <summary>
    ///     Set a shape property
    /// </summary>
    /// <param name="property">The property to set</param>
    /// <param name="value">The new property value</param>
    /// <returns>Request for setting the property</returns>
    public override IRequest SetProperty(ShapeProperty property, object value)
    {
        var properties = new Dictionary<ShapeProperty, object> {{property, value}};
        return SetProperties(properties);
    }

    /// <summary>
    ///     Release all resources used by the current shape
    /// </summary>
    public override void Dispose()
    {
        // Pending requests and queued background downloads are cancelled before the base releases
        // the shape's resources.
        AbortPendingRequests();
        base.Dispose();
    }


    /// <summary>
    /// Merges a remote shape description into this shape. A null field means the value was not sent
    /// and is skipped. Remote hashes are stored, but changed content is not fetched here; it is
    /// only flagged, and a later read downloads it.
    /// </summary>
    internal void ApplyShapeEntity(ShapeEntity shape)
    {
        var properties = new Dictionary<ShapeProperty, object>();
        var changedProperties = new List<ShapeProperty>();
        var onlineChangedProperties = new List<ShapeProperty>();
        var idWasEmpty = false;
        lock (SyncRoot)
        {
            // A remote id is adopted only when the shape has none yet; an existing id is never
            // overwritten here.
            if (string.IsNullOrEmpty(_id) && shape.Id != null)
            {
                _id = shape.Id;
                idWasEmpty = true;
            }

            if (shape.Name != null)
                properties.Add(ShapeProperty.Name, shape.Name);
            if (shape.SortKey != null)
                properties.Add(ShapeProperty.SortKey, shape.SortKey);
            if (shape.Tags != null)
                properties.Add(ShapeProperty.Tags, shape.Tags);
            // Position is also passed on when only DataHash is present, so a data update can reset
            // the position to null.
            if (shape.Position != null || shape.DataHash != null)
                properties.Add(ShapeProperty.Position, shape.Position);
            if (shape.IconHash != null)
            {
                _cachedIconHash = shape.IconHash;
                // An empty remote hash means the remote icon was removed, so a non-empty local
                // icon is cleared. A differing non-empty hash only marks the icon as changed
                // remotely; for example, local "h1" with remote "h2" adds Icon to
                // onlineChangedProperties.
                if (_cachedIconHash == string.Empty && _sha256HashIcon != string.Empty) properties.Add(ShapeProperty.Icon, null);
                else if (_cachedIconHash != _sha256HashIcon) //hashes differ -> icon changed remotely
                    onlineChangedProperties.Add(ShapeProperty.Icon);
            }
            if (shape.PreviewHash != null)
            {
                _cachedPreviewHash = shape.PreviewHash;
                if (_cachedPreviewHash == string.Empty && _sha256HashPreview != string.Empty) properties.Add(ShapeProperty.Preview, null);
                else if (_cachedPreviewHash != _sha256HashPreview) //hashes differ -> preview changed remotely
                    onlineChangedProperties.Add(ShapeProperty.Preview);
            }
            // Same hash logic as for the icon. The remote data hash stored here is what
            // DataDownloadRequired compares against.
            if (shape.DataHash != null)
            {
                _cachedDataHash = shape.DataHash;
                if (_cachedDataHash == string.Empty && _sha256HashData != string.Empty) properties.Add(ShapeProperty.Data, null);
                else if (_cachedDataHash != _sha256HashData) //hashes differ -> data changed remotely
                    onlineChangedProperties.Add(ShapeProperty.Data);
            }
            if (shape.DataFormat != null)
                properties.Add(ShapeProperty.DataFormat, shape.DataFormat);
            if (shape.EditShapeName != null)
                properties.Add(ShapeProperty.EditShapeName, shape.EditShapeName);
        }
        // Calling the base rather than the override applies the values locally without sending
        // them back to the repository they came from.
        if (properties.Count > 0)
            changedProperties.AddRange(base.GetChangedProperties(properties, true));

        if (onlineChangedProperties.Count > 0)
        {
            // Only-remote changes are announced even though no local value changed yet; listeners
            // can then request the new content.
            OnPropertiesChanged(onlineChangedProperties);
            changedProperties.AddRange(onlineChangedProperties);
        }

        // A newly adopted id with no property change still invalidates the local cache and bumps
        // the change version, as SetShapeId does.
        if (idWasEmpty && changedProperties.Count() == 0)
        {
            ResetLocalCachedFiles();
            OnShapeInformationUpdated();
        }
    }


    /// <summary>
    /// Sets the shared abort flag, which nothing here resets. After this, every request of this
    /// shape throws RequestAbortedException when it starts or reaches its next check.
    /// </summary>
    internal void AbortPendingRequests()
    {
        List<IRequestBase> requests;
        lock (_isAborted.LockToken)
        {
            _isAborted.Value = true;
            // The list is copied under the lock because each aborted request removes itself from
            // _requests in its finally block, which would alter the list during enumeration.
            requests = new List<IRequestBase>(_requests);
        }

        foreach (IRequestBase request in requests)
            request.Abort(true);

        // Background downloads started through _downloader are not in _requests, so they are
        // cancelled separately.
        _downloader.CancelItemDownload(this);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    ///     Gets a local property value
    /// </summary>
    /// <typeparam name="T">Expected type of the property</typeparam>
    /// <param name="property">Property whose value is requested</param>
    /// <returns>Local value of the property</returns>
    protected override T GetPropertyValue<T>(ShapeProperty property)
    {
        T values;
        // The icon and preview cases return the current local value at once and may start a
        // background download whose result is stored later. The data case instead blocks on a full
        // data request.
        switch (property)
        {
            case ShapeProperty.Icon:
                values = base.GetPropertyValue<T>(property);
                lock (SyncRoot)
                {
                    // Nothing is started while a DownloadShapeIconAsync request holds
                    // DownloadForSameShapeInProgress, while another icon download runs, when no
                    // remote hash is known, or when the hashes already match.
                    if (DownloadForSameShapeInProgress || _isIconDownloadInProgress || _cachedIconHash == null || _sha256HashIcon == _cachedIconHash)
                        return values;

                    // The flag is claimed under the lock before the download starts, so a second
                    // caller in between returns at the check above instead of starting another
                    // download.
                    _isIconDownloadInProgress = true;
                }
                Logger.Verbose("Starting asynchronous download of shape 'icon' property, shape id: {0}", _id);
                _downloader.DownloadItemIcon(this,
                                             stream =>
                                                 {
                                                     try
                                                     {
                                                         // The downloaded stream is stored through the base
                                                         // setter, so it is not uploaded again, and it is
                                                         // disposed even if storing fails.
                                                         base.SetPropertyValue(ShapeProperty.Icon, stream, true);
                                                     }
                                                     finally
                                                     {
                                                         stream.Dispose();
                                                     }
                                                 },
                                             () =>
                                                 {
                                                     lock (SyncRoot)
                                                     {
                                                         // The completion callback releases the flag, which
                                                         // re-enables later icon refreshes.
                                                         _isIconDownloadInProgress = false;
                                                     }
                                                 },
                                             e =>
                                                 {
                                                     // Aborted downloads are expected during
                                                     // AbortPendingRequests and are not logged as errors.
                                                     if (!(e is RequestAbortedException))
                                                         Logger.Error(
                                                             SR.RSID_ERROR_ONLINE_SHAPE_LOAD_ICON_ASYNC_FAILED,
                                                             e);
                                                 },
                                             _credentials);
                return values;
            case ShapeProperty.Preview:
                values = base.GetPropertyValue<T>(property);
                lock (SyncRoot)
                {
                    // A matching hash with no local image still triggers a download. This covers
                    // previews that WritePreviewStream did not keep in the archive.
                    if (_isPreviewDownloadInProgress || _cachedPreviewHash == null || (_sha256HashPreview == _cachedPreviewHash && values != null))
                        return values;
                    _isPreviewDownloadInProgress = true;
                }
                Logger.Verbose("Starting asynchronous download of shape 'preview' property, shape id: {0}", _id);
                _downloader.DownloadItemPreview(this,
                    stream =>
                        {
                            try
                            {
                                base.SetPropertyValue(ShapeProperty.Preview, stream, true);
                            }
                            finally
                            {
                                stream.Dispose();
                            }
                        }
                                            , () =>
                        {
                            lock (SyncRoot)
                            {
                                _isPreviewDownloadInProgress = false;
                            }
                        },
                        e =>
                        {
                            if (!(e is RequestAbortedException))
                                Logger.Error(
                                    SR.RSID_ERROR_ONLINE_SHAPE_LOAD_PREVIEW_ASYNC_FAILED,
                                    e);
                        },
                        _credentials);

                return values;
            case ShapeProperty.Data:
                // Data is fetched synchronously on the calling thread and may block on the
                // network. The double cast is needed because T is generic; a T other than Stream
                // or a base type of it throws.
                return (T) (object) CreateDataRequest().Execute();
            default:
                return base.GetPropertyValue<T>(property);
        }
    }

    /// <summary>
    ///     Update local and remote shape property
    /// </summary>
    /// <param name="property">Property to update</param>
    /// <param name="propertyValue">The new property value</param>
    /// <param name="retryOnLocalError"></param>
    /// <returns>Whether the property changed</returns>
    protected override bool SetPropertyValue(ShapeProperty property, object propertyValue,
                                             bool retryOnLocalError = true)
    {
        // Goes through the GetChangedProperties override, so even a single property set is sent to
        // the repository and blocks until that finishes.
        var properties = new Dictionary<ShapeProperty, object> {{property, propertyValue}};
        return GetChangedProperties(properties, retryOnLocalError).Count() > 0;
    }

    /// <summary>
    ///     Updates local and remote properties for the shape
    /// </summary>
    /// <param name="properties">The properties that should be updated</param>
    /// <param name="retryOnLocalError"></param>
    /// <returns>The changed properties</returns>
    protected override IEnumerable<ShapeProperty> GetChangedProperties(Dictionary<ShapeProperty, object> properties,
                                                                       bool retryOnLocalError = true)
    {
        // Executes the remote-then-local update synchronously on the caller's thread.
        return UpdateLocalAndRemoteAsync(properties, retryOnLocalError).Execute();
    }

    /// <summary>
    ///     Called when a shape configuration should be loaded into the properties of the current shape
    /// </summary>
    /// <param name="config">The shape configuration which should be applied to the shape object</param>
    protected override void LoadConfig(IShapeConfig config)
    {
        lock (SyncRoot)
        {
            // Restores the id and the last known remote hashes. Local hashes are not part of the
            // config and are computed on the next stream read.
            base.LoadConfig(config);
            _id = config.Id;
            _cachedIconHash = config.IconHash;
            _cachedPreviewHash = config.PreviewHash;
            _cachedDataHash = config.DataHash;
        }
    }

    /// <summary>
    ///     Called when the shape should be serialized to a configuration object
    /// </summary>
    /// <param name="config">The configuration object where the properties of the shape should be stored</param>
    protected override void SaveConfig(IShapeConfig config)
    {
        // Persists the remote hashes, not the local ones, so a reloaded shape can still detect
        // that content is stale.
        lock (SyncRoot)
        {
            base.SaveConfig(config);
            config.Id = _id;
            config.IconHash = _cachedIconHash;
            config.PreviewHash = _cachedPreviewHash;
            config.DataHash = _cachedDataHash;
        }
    }

    /// <summary>
    /// The base read runs outside SyncRoot, and only the hash update is locked. A missing icon
    /// yields an empty hash rather than null, so it can equal an empty remote hash.
    /// </summary>
    protected override Stream ReadIconStream()
    {
        Stream stream = base.ReadIconStream();

        string shaHash = string.Empty;
        if (stream != null)
            shaHash = Utils.ComputeSha256Hash(stream);

        lock (SyncRoot)
        {
            _sha256HashIcon = shaHash;
            // A plain read never counts as a content update.
            _isIconUpdated = false;
        }

        return stream;
    }

    protected override void WriteIconStream(Stream stream)
    {
        lock (SyncRoot)
        {
            base.WriteIconStream(stream);

            _sha256HashIcon = stream != null ? Utils.ComputeSha256Hash(stream) : string.Empty;

            // A new icon is flagged as updated only if it differs from the last known remote hash.
            // The remote hash is then set to the local one, so the shape counts as in sync. For
            // example, remote "r1" plus a written icon hashing to "l2" gives updated = true, and
            // both hashes become "l2".
            _isIconUpdated = _cachedIconHash != _sha256HashIcon;
            _cachedIconHash = _sha256HashIcon;
        }
    }

    protected override Stream ReadPreviewStream()
    {
        Stream stream;
        lock (SyncRoot)
        {
            stream = base.ReadPreviewStream();
            if (stream != null)
                _sha256HashPreview = Utils.ComputeSha256Hash(stream);
            else
                _sha256HashPreview = string.Empty;
        }
        return stream;
    }

    protected override void WritePreviewStream(Stream stream)
    {
        lock (SyncRoot)
        {
            // The stream is stored only when previews are kept locally; a null stream, meaning
            // deletion, is always passed on. Otherwise any existing local preview is removed from
            // the archive.
            if (_savePreviewImages || stream == null)
                base.WritePreviewStream(stream);
            else
                if (_sha256HashPreview != string.Empty) //preview is not kept locally -> delete local preview
                    ShapeArchive.SaveShapePreviewImage(null);

            // The hash is taken from the incoming stream even when it was not stored, so the shape
            // counts as in sync with the content it was given.
            if (stream != null)
                _sha256HashPreview = Utils.ComputeSha256Hash(stream);
            else
                _sha256HashPreview = string.Empty;

            // Same updated/in-sync bookkeeping as for the icon.
            _isPreviewUpdated = _cachedPreviewHash != _sha256HashPreview;
            _cachedPreviewHash = _sha256HashPreview;
        }
    }

    protected override Stream ReadDataStream()
    {
        Stream stream;
        lock (SyncRoot)
        {
            stream = base.ReadDataStream();
            if (stream != null)
                _sha256HashData = Utils.ComputeSha256Hash(stream);
            else
                _sha256HashData = string.Empty;
        }
        return stream;
    }

    protected override void WriteDataStream(Stream stream)
    {
        lock (SyncRoot)
        {
            // Same storage rule as for previews, controlled by _saveDataFiles.
            if (_saveDataFiles || stream == null)
                base.WriteDataStream(stream);
            else
                if (_sha256HashData != string.Empty) //data is not kept locally -> delete local data
                    ShapeArchive.SaveShapeData(null);
            if (stream != null)
                _sha256HashData = Utils.ComputeSha256Hash(stream);
            else
                _sha256HashData = string.Empty;

            // After this, the cached and local data hashes are equal, so DataDownloadRequired
            // returns false until a new remote hash arrives.
            _isDataUpdated = _cachedDataHash != _sha256HashData;
            _cachedDataHash = _sha256HashData;
        }
    }

    protected override void OnPropertiesChanged(IEnumerable<ShapeProperty> properties)
    {
        bool shapeUpdated;
        lock (SyncRoot)
        {
            // The change version is left unchanged only when exactly one of Icon, Preview or Data
            // changed and its updated flag is false, for example an icon download whose hash
            // matches the remote one. Any change involving several properties always bumps the
            // version.
            shapeUpdated = !(properties.Count() == 1 && //only a single shape property without a content update, the shape information is unchanged
                             ((properties.First() == ShapeProperty.Icon && !_isIconUpdated) ||
                              (properties.First() == ShapeProperty.Preview && !_isPreviewUpdated) ||
                              (properties.First() == ShapeProperty.Data && !_isDataUpdated)));
        }
        if (shapeUpdated)
            OnShapeInformationUpdated();
        base.OnPropertiesChanged(properties);
    }

    protected override void RefreshIconIfNeeded()
    {
        bool refresh;
        lock (SyncRoot)
        {
            // Checks the same conditions as the icon case of GetPropertyValue; that call then
            // starts the background download and returns immediately.
            refresh = !DownloadForSameShapeInProgress && !_isIconDownloadInProgress && _cachedIconHash != null && _sha256HashIcon != _cachedIconHash;
        }
        if (refresh)
            GetPropertyValue<Image>(ShapeProperty.Icon);
        base.RefreshIconIfNeeded();
    }

    protected void OnBeforeDataDownload()
    {
        // Copying the delegate first means a handler removed by another thread between the check
        // and the call cannot cause a null invocation.
        var handler = BeforeDataDownload;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reads the field directly, since handlers are stored by AddChangedHandler rather than by a
    /// public event.
    /// </summary>
    protected void OnChanged()
    {
        var handler = _changed;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    #endregion

    #region Private Methods

    /// <summary>
    ///     Download the shape icon from the remote repository
    /// </summary>
    /// <returns>Request</returns>
    protected override IRequest<System.Drawing.Image> DownloadShapeIconAsync()
    {
        Request<System.Drawing.Image> request = null;
        IRequest<Image> download = null;
        // Per-request cancel flag, set by this request's abort callback. _isAborted, by contrast,
        // cancels every request of the shape.
        bool cancel = false;
        request = new Request<Image>(() =>
        {
            lock (_isAborted.LockToken)
            {
                if (cancel || _isAborted.Value)
                    throw new RequestAbortedException();
                _requests.Add(request);
            }
            try
            {
                // Waits until neither a background icon download nor another icon request is
                // running, then claims both flags. The abort flags are checked on each pass, so a
                // waiting request can still be cancelled.
                while (true)
                {
                    lock (SyncRoot)
                    {
                        if (!DownloadForSameShapeInProgress && !_isIconDownloadInProgress)
                        {
                            DownloadForSameShapeInProgress = true;
                            _isIconDownloadInProgress = true;
                            break;
                        }
                    }
                    lock (_isAborted.LockToken)
                    {
                        if (cancel || _isAborted.Value)
                            throw new RequestAbortedException();
                    }
                    Thread.Sleep(1);
                }

                Image icon = null;
                try
                {
                    lock (SyncRoot)
                    {
                        // If the hashes match and the shape cache from GetPreviewImageCache
                        // already has an image for this shape, it is returned without reading the
                        // archive. The finally block below still releases the flags.
                        if (_sha256HashIcon != null && _sha256HashIcon == _cachedIconHash &&
                            ShapeCacheProvider.GetPreviewImageCache()
                                        .TryGetValue((IShape) this,
                                                     out icon))
                            return icon;
                    }

                    lock (_isAborted.LockToken)
                    {
                        if (cancel || _isAborted.Value)
                            throw new RequestAbortedException();
                    }

                    bool readLocalIcon;
                    lock (SyncRoot)
                    {
                        // A null local hash means the icon was never read; reading it computes the
                        // hash through ReadIconStream. This is why the need to download is checked
                        // again afterwards.
                        readLocalIcon = _sha256HashIcon == null || _sha256HashIcon == _cachedIconHash;
                    }
                    if (readLocalIcon)
                    {
                        try
                        {
                            using (Stream stream = ReadIconStream())
                            {
                                if (stream != null)
                                    icon = Utils.CreateImageFromStream(stream);
                                else
                                {
                                    icon = null;
                                    Logger.Verbose(StringTable.GetString(-456613647), LocalId);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Verbose(SR.RSID_ERROR_ONLINE_SHAPE_READ_LOCAL_ICON_FAILED, e,
                                           LocalId);
                        }
                    }

                    lock (_isAborted.LockToken)
                    {
                        if (cancel || _isAborted.Value)
                            throw new RequestAbortedException();
                    }

                    bool mustDownload;
                    lock (SyncRoot)
                    {
                        mustDownload = _cachedIconHash != null && _sha256HashIcon != _cachedIconHash;
                    }
                    if (mustDownload)
                    {
                        Logger.Verbose(SR.RSID_TRACE_SHAPE_DOWNLOAD_ASYNC, this.Name);
                        lock (_isAborted.LockToken)
                        {
                            if (cancel || _isAborted.Value)
                                throw new RequestAbortedException();
                        }
                        // The download request is kept in the captured variable so this request's
                        // abort callback can abort it.
                        download =
                            _repository.GetShapeIcon(((OnlineShapeLibrary) Category.ShapeLibrary).Id,
                                                     ((OnlineCategory) Category.RootCategory).Id,
                                                     ((OnlineCategory) Category).GetCategoryPath(), GetShapeId(),
                                                     _credentials);
                        download.Progress +=
                            (s, e) => request.OnProgress(e.Progress);

                        icon = download.Execute();
                        // Stored through the base setter so the downloaded icon is written locally
                        // but not uploaded back to the repository.
                        base.SetPropertyValue(ShapeProperty.Icon, icon, true);
                    }
                }
                finally
                {
                    // Released in finally so a failed or aborted download does not block later
                    // icon requests, which would otherwise spin forever.
                    lock (SyncRoot)
                    {
                        DownloadForSameShapeInProgress = false;
                        _isIconDownloadInProgress = false;
                    }
                }
                return icon;
            }
            finally
            {
                lock (_isAborted.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            // Only the per-request flag and the running repository download are cancelled; the
            // shared abort flag is left untouched.
            lock (_isAborted.LockToken)
            {
                cancel = true;
                if (download != null)
                {
                    download.Abort(false);
                }
            }
        }
            );
        return request;
    }

    /// <summary>
    ///     Download the shape preview from the remote repository
    /// </summary>
    /// <returns>Request</returns>
    protected IRequest<System.Drawing.Image> CreatePreviewRequest()
    {
        // Follows the icon request's pattern but waits only on the preview flag. It reads through
        // the base getter, so no background download is started as a side effect.
        Request<Image> request = null;
        IRequest<Image> download = null;
        bool cancel = false;
        request = new Request<Image>(() =>
        {
            lock (_isAborted.LockToken)
            {
                if (cancel || _isAborted.Value)
                    throw new RequestAbortedException();
                _requests.Add(request);
            }
            try
            {
                while (true)
                {
                    lock (SyncRoot)
                    {
                        if (!_isPreviewDownloadInProgress)
                        {
                            _isPreviewDownloadInProgress = true;
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }

                Image stream = base.GetPropertyValue<Image>(ShapeProperty.Preview);
                bool mustDownload = false;
                lock (SyncRoot)
                {
                    // When no download is needed, the flag is released at once and the local
                    // image, possibly null, is returned. Otherwise it is released in the finally
                    // block after the download.
                    if (_cachedPreviewHash != null && _sha256HashPreview != _cachedPreviewHash)
                        mustDownload = true;
                    else
                        _isPreviewDownloadInProgress = false;
                }
                if (mustDownload)
                {
                    Logger.Verbose(SR.RSID_TRACE_SHAPE_DOWNLOAD_ASYNC, Name);
                    try
                    {
                        // The abort check and the creation of the download share one lock, so the
                        // abort callback sees either a cancelled flag or a download it can abort.
                        lock (_isAborted.LockToken)
                        {
                            if (cancel || _isAborted.Value)
                                throw new RequestAbortedException();
                            download = _repository.GetShapePreview(((OnlineShapeLibrary) Category.ShapeLibrary).Id,
                                                                   ((OnlineCategory) Category.RootCategory).Id,
                                                                   ((OnlineCategory) Category).GetCategoryPath(), GetShapeId(),
                                                                   _credentials);
                        }

                        download.Progress +=
                            (s, e) => request.OnProgress(e.Progress);

                        stream = download.Execute();
                        base.SetPropertyValue(ShapeProperty.Preview, stream, true);
                    }
                    finally
                    {
                        lock (SyncRoot)
                        {
                            _isPreviewDownloadInProgress = false;
                        }
                    }
                }
                return stream;
            }
            finally
            {
                lock (_isAborted.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            lock (_isAborted.LockToken)
            {
                cancel = true;
                if (download != null)
                {
                    download.Abort(false);
                }
            }
        }
            );
        return request;
    }

    /// <summary>
    ///     Downloads the shape data from the remote repository
    /// </summary>
    /// <returns>download request</returns>
    protected IRequest<Stream> CreateDataRequest()
    {
        // Like the preview request, but it also downloads when the hashes match and no local
        // stream exists. For example, remote "d1" and local "d1" with the data not kept because
        // _saveDataFiles is false still triggers a download.
        Request<Stream> request = null;
        IRequest<Stream> download = null;
        bool cancel = false;
        request = new Request<Stream>(() =>
        {
            lock (_isAborted.LockToken)
            {
                if (cancel || _isAborted.Value)
                    throw new RequestAbortedException();
                _requests.Add(request);
            }
            try
            {
                while (true)
                {
                    lock (SyncRoot)
                    {
                        if (!_isDataDownloadInProgress)
                        {
                            _isDataDownloadInProgress = true;
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }

                Stream stream = base.GetPropertyValue<Stream>(ShapeProperty.Data);
                bool needDataDownload = false;
                lock (SyncRoot)
                {
                    if (_cachedDataHash != null && (_sha256HashData != _cachedDataHash || stream == null))
                        needDataDownload = true;
                    else
                    {
                        _isDataDownloadInProgress = false;
                    }
                }

                if (needDataDownload)
                {
                    Logger.Verbose(SR.RSID_TRACE_SHAPE_DOWNLOAD_ASYNC, Name);
                    // BeforeDataDownload is raised only when a network fetch will really happen,
                    // and before it starts.
                    OnBeforeDataDownload();
                    try
                    {
                        lock (_isAborted.LockToken)
                        {
                            if (cancel || _isAborted.Value)
                                throw new RequestAbortedException();
                            download = _repository.GetShapeData(
                                ((OnlineShapeLibrary) Category.ShapeLibrary).Id, ((OnlineCategory) Category.RootCategory).Id,
                                ((OnlineCategory) Category).GetCategoryPath(), GetShapeId(), _credentials);
                        }

                        download.Progress +=
                            (s, e) => request.OnProgress(e.Progress);
                        stream = download.Execute();

                        // The returned stream is the same object that was handed to the base
                        // setter for storing.
                        base.SetPropertyValue(ShapeProperty.Data, stream, true);
                    }
                    finally
                    {
                        lock (SyncRoot)
                        {
                            _isDataDownloadInProgress = false;
                        }
                    }
                }
                return stream;
            }
            finally
            {
                lock (_isAborted.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            lock (_isAborted.LockToken)
            {
                cancel = true;
                if (download != null)
                {
                    download.Abort(false);
                }
            }
        }
            );
        return request;
    }

    /// <summary>
    /// Sends the changes to the repository first and applies them locally only if that succeeds, so
    /// a failed upload leaves local values unchanged.
    /// </summary>
    private IRequest<IEnumerable<ShapeProperty>> UpdateLocalAndRemoteAsync(Dictionary<ShapeProperty, object> properties, bool retryOnLocalError)
    {
        Request<IEnumerable<ShapeProperty>> request = null;
        IRequest remoteRequest = null;
        bool cancel = false;
        request = new Request<IEnumerable<ShapeProperty>>(() =>
        {
            // An empty dictionary finishes at once without registering the request or checking the
            // abort flags.
            if (properties.Count == 0)
                return new List<ShapeProperty>();

            lock (_isAborted.LockToken)
            {
                if (cancel || _isAborted.Value)
                    throw new RequestAbortedException();
                _requests.Add(request);
            }
            try
            {
                // A shape without an id is not in the repository yet, so its changes are applied
                // locally only.
                if (string.IsNullOrEmpty(_id))
                    return base.GetChangedProperties(properties, retryOnLocalError);

                IOnlineShapeLibrary library;
                lock (SyncRoot)
                {
                    library = Category.ShapeLibrary as IOnlineShapeLibrary;
                }

                // Library updates stay suspended for the whole upload and local apply, and
                // ResumeUpdate runs in finally.
                library.SuspendUpdate();
                try
                {
                    // Only properties present in the dictionary are set on the entity. Each value
                    // must have the expected type: string, Image, PointF? or Stream. Otherwise the
                    // cast throws before anything is sent.
                    AddOrUpdateShapeEntity shapeToUpdate = new AddOrUpdateShapeEntity();
                    if (properties.ContainsKey(ShapeProperty.Name))
                        shapeToUpdate.Name = (string) properties[ShapeProperty.Name];
                    if (properties.ContainsKey(ShapeProperty.SortKey))
                        shapeToUpdate.SortKey = (string) properties[ShapeProperty.SortKey];
                    if (properties.ContainsKey(ShapeProperty.Icon))
                        shapeToUpdate.Icon = (Image) properties[ShapeProperty.Icon];
                    if (properties.ContainsKey(ShapeProperty.Preview))
                        shapeToUpdate.Preview = (Image) properties[ShapeProperty.Preview];
                    if (properties.ContainsKey(ShapeProperty.Tags))
                        shapeToUpdate.Tags = (string) properties[ShapeProperty.Tags];
                    if (properties.ContainsKey(ShapeProperty.Position))
                        shapeToUpdate.Position = (PointF?) properties[ShapeProperty.Position];
                    if (properties.ContainsKey(ShapeProperty.Data))
                        shapeToUpdate.Data = (Stream) properties[ShapeProperty.Data];
                    if (properties.ContainsKey(ShapeProperty.DataFormat))
                        shapeToUpdate.DataFormat = (string) properties[ShapeProperty.DataFormat];
                    if (properties.ContainsKey(ShapeProperty.EditShapeName))
                        shapeToUpdate.EditShapeName = (string) properties[ShapeProperty.EditShapeName];

                    lock (_isAborted.LockToken)
                    {
                        if (cancel || _isAborted.Value)
                            throw new RequestAbortedException();
                        remoteRequest = _repository.UpdateShape(((OnlineShapeLibrary) Category.ShapeLibrary).Id,
                                                                ((OnlineCategory) Category.RootCategory).Id,
                                                                ((OnlineCategory) Category).GetCategoryPath(), GetShapeId(),
                                                                shapeToUpdate, _credentials);
                    }

                    remoteRequest.Progress +=
                        (s, e) => request.OnProgress(e.Progress);
                    remoteRequest.Execute();

                    // The base call applies the values locally without going through this override
                    // again.
                    return base.GetChangedProperties(properties, retryOnLocalError);
                }
                finally
                {
                    library.ResumeUpdate();
                }
            }
            finally
            {
                lock (_isAborted.LockToken)
                {
                    _requests.Remove(request);
                }
            }
        }, () =>
        {
            lock (_isAborted.LockToken)
            {
                cancel = true;
                if (remoteRequest != null)
                {
                    remoteRequest.Abort(false);
                }
            }
        }
            );
        return request;
    }

    /// <summary>
    /// Bumps the version that GetChangeVersion reports and raises the change notification. Handlers
    /// run while SyncRoot is still held.
    /// </summary>
    private void OnShapeInformationUpdated()
    {
        lock (SyncRoot)
        {
            _changeVersion++;
            OnChanged();
        }
    }
    #endregion
}
