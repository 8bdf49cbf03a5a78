/*
 * Holds the shape's remote id, its running requests, the shared abort flag, the remote and local
 * hashes for each resource, the change counter and the injected services.
 */
#region Using Directives

using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

#endregion

partial class OnlineShape
{
    #region Private Fields

    private string _id;

    private readonly List<IRequestBase> _requests = new List<IRequestBase>();

    private readonly SynchronizedValue<bool> _isAborted = new SynchronizedValue<bool>(false);

    /// <summary>
    /// Last hashes known from the remote side. Null means none known yet; empty means the remote
    /// has no content.
    /// </summary>
    private string _cachedIconHash;
    private string _cachedPreviewHash;
    private string _cachedDataHash;
    /// <summary>
    /// Computed on each local stream read or write; empty when there is no local stream.
    /// </summary>
    private string _sha256HashIcon;
    private string _sha256HashPreview;
    private string _sha256HashData;
    private long _changeVersion;
    private readonly IShapeLibraryRepository _repository;
    private readonly AccountCredentials _credentials;
    private readonly IItemDownloader _downloader;
    private readonly bool _savePreviewImages;
    private readonly bool _saveDataFiles;

    #endregion
}
