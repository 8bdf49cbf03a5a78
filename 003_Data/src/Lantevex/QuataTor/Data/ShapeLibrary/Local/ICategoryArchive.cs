/*
 * A category held in a local archive: its config, icon and screenshot as streams, its
 * sub-categories and shapes, and copying it into a library or under another category.
 */
using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
	public interface ICategoryArchive
	{
		string ArchiveFileName { get; }

		string SubCategoriesDirectory { get; }

		string ShapesDirectory { get; }

		void Open();

		/// <summary>
		/// Takes an optional progress callback of the same ProgressDelegate type that the copy
		/// methods take.
		/// </summary>
		void Close(ProgressDelegate onProgress = null);

		void Delete();

		ICategoryConfig LoadCategoryConfig();

		void SaveCategoryConfig(ICategoryConfig categoryConfig);

		Stream LoadCategoryIcon();

		void SaveCategoryIcon(Stream categoryIconFileStream);

		Stream LoadCategoryScreenshot();

		void SaveCategoryScreenshot(Stream categoryScreenshotFileStream);

		IList<ICategoryArchive> GetSubCategories();

		ICategoryArchive AddSubCategory(string name);

		IList<IShapeArchive> GetShapes();

		IShapeArchive AddShape(string name);

		/// <summary>
		/// Each overload returns the copy that now lives in the destination.
		/// </summary>
		ICategoryArchive CopyTo(IShapeLibraryArchive shapeLibraryArchive, ProgressDelegate onProgress = null);

		ICategoryArchive CopyTo(ICategoryArchive categoryArchive, ProgressDelegate onProgress = null);

		void ClearOnlineConfig(bool clearSortKey = false);
	}
}
