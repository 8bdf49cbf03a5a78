using System;
using System.Drawing;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities.Caching;

/// <summary>
/// Provides caches for category images.
/// </summary>
internal interface ICategoryCacheProvider : IDisposable
{
	/// <summary>
	/// Preview and thumbnail images are cached separately per category.
	/// </summary>
	ICache<ICategory, Image> GetCategoryPreviewCache();

	ICache<ICategory, Image> GetCategoryThumbnailCache();
}
