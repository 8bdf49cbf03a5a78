/*
 * Adds shape libraries, by name alone or with a given id, and lists those held.
 */
using System.Collections.Generic;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
	public interface IShapeLibraryCollectionArchive
	{
		IShapeLibraryArchive AddShapeLibrary(string name);

		IShapeLibraryArchive AddShapeLibrary(string name, string id);

		IList<IShapeLibraryArchive> GetShapeLibraries();
	}
}
