/*
 * Holds two per-category image caches, one for screenshots and one for icons, and hands them out
 * to categories. Both caches are built on the same synchronization context and are disposed
 * together.
 */
using System.Drawing;
using System.Threading;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities.Caching;

/// <summary>
/// Caches the screenshots and icons of categories, shared by every collection of a factory.
/// </summary>
internal sealed class ShapeLibraryPreviewCache : ICategoryCacheProvider
{
	private readonly ObjectCache<ICategory, Image> _previewCache;
	private readonly ObjectCache<ICategory, Image> _thumbnailCache;

	public ShapeLibraryPreviewCache(SynchronizationContext synchronizationContext)
	{
		_previewCache = new ObjectCache<ICategory, Image>(synchronizationContext);
		_thumbnailCache = new ObjectCache<ICategory, Image>(synchronizationContext);
	}

	public ICache<ICategory, Image> GetCategoryPreviewCache()
	{
		return _previewCache;
	}

	public ICache<ICategory, Image> GetCategoryThumbnailCache()
	{
		return _thumbnailCache;
	}

	/// <summary>
	/// Each cache disposes its remaining images on the synchronization context, so this returns
	/// before those images are necessarily disposed.
	/// </summary>
	public void Dispose()
	{
		_previewCache.Dispose();
		_thumbnailCache.Dispose();
	}
}
