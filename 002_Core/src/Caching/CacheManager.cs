using System.Drawing;
using System.IO;
using System.Threading;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities.Caching;

/// <summary>
/// Caches the icons, previews and data of shapes, shared by every collection of a factory. Content that is not
/// stored locally is kept only here.
/// </summary>
internal sealed class CacheManager : IShapeCacheProvider
{
	private readonly ObjectCache<IShape, Image> _previewImageCache;
	private readonly ObjectCache<IShape, Image> _thumbnailImageCache;
	private readonly ObjectCache<IShape, Stream> _shapeDataCache;

	public CacheManager(SynchronizationContext synchronizationContext)
	{
		_previewImageCache = new ObjectCache<IShape, Image>(synchronizationContext);
		_thumbnailImageCache = new ObjectCache<IShape, Image>(synchronizationContext);
		_shapeDataCache = new ObjectCache<IShape, Stream>(synchronizationContext);
	}

	public ICache<IShape, Image> GetPreviewImageCache()
	{
		return _previewImageCache;
	}

	public ICache<IShape, Image> GetThumbnailImageCache()
	{
		return _thumbnailImageCache;
	}

	public ICache<IShape, Stream> GetShapeDataCache()
	{
		return _shapeDataCache;
	}

	public void Dispose()
	{
		_previewImageCache.Dispose();
		_thumbnailImageCache.Dispose();
		_shapeDataCache.Dispose();
	}
}
