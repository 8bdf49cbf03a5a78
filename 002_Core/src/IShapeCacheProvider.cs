using System;
using System.Drawing;
using System.IO;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities.Caching;

/// <summary>
/// Provides caches for shape images and data.
/// </summary>
internal interface IShapeCacheProvider : IDisposable
{
	/// <summary>
	/// Preview and thumbnail images are cached separately, keyed by shape.
	/// </summary>
	ICache<IShape, Image> GetPreviewImageCache();

	ICache<IShape, Image> GetThumbnailImageCache();

	ICache<IShape, Stream> GetShapeDataCache();
}
