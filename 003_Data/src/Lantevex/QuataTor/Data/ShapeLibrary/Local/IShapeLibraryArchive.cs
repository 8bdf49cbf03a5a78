/*
 * A shape library held locally: adding and listing its categories, loading and saving its config,
 * and an event for changes of its archive file name.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
	public interface IShapeLibraryArchive
	{
		event EventHandler ArchiveFileNameChanged;

		string ArchiveFileName { get; }

		bool IsSingleFile { get; }

		ICategoryArchive AddCategory(string name, string authorName);

		IList<ICategoryArchive> GetCategories();

		void Delete();

		IShapeLibraryConfig LoadShapeLibraryConfig();

		void SaveShapeLibraryConfig(IShapeLibraryConfig shapeLibraryConfig);
	}
}
