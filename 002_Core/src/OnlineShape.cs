#region Using Directives

using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

#endregion

/// <summary>
///     Represents an archived online shape
/// </summary>
internal sealed partial class OnlineShape : ShapeItem, IOnlineShape
{
    #region Constructors

    /// <summary>
    ///     Creates the archived shape
    /// </summary>
    /// <param name="category">The shape library category of the shape</param>
    /// <param name="shapeArchive">The shape archive where the shape is stored in</param>
    /// <param name="repository">The online shape library repository to use to get the online resources</param>
    /// <param name="credentials">The user credentials</param>
    /// <param name="downloader">The downloader used for asynchronous downloads of the shape resources</param>
    /// <param name="cacheProvider">The provider of the shape caches</param>
    /// <param name="savePreviewImages">Whether the preview is stored in the local shape archive</param>
    /// <param name="saveDataFiles">Whether the data is stored in the local shape archive</param>
    internal OnlineShape(OnlineCategory category, IShapeArchive shapeArchive,
                         IShapeLibraryRepository repository,
                         AccountCredentials credentials, IItemDownloader downloader,
                         IShapeCacheProvider cacheProvider, bool savePreviewImages, bool saveDataFiles)
        : base(category, shapeArchive, cacheProvider)
    {
        // The repository, credentials and downloader are kept for the lifetime of the shape; every
        // remote call and background download made by this instance uses them.
        _repository = repository;
        _credentials = credentials;
        _downloader = downloader;
        // These flags only govern writes of non-null preview and data streams; a null stream is
        // always passed to the base writer so the local copy is removed.
        _savePreviewImages = savePreviewImages;
        _saveDataFiles = saveDataFiles;
    }

    #endregion
}
