/*
 * Settings of one shape library, as an interface and the plain class that implements it.
 */
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
	public interface IShapeLibraryConfig
	{
		string Id { get; set; }
		string Name { get; set; }
		/// <summary>
		/// Nullable, like ShapeLibraryEntity.Revision.
		/// </summary>
		int? Revision { get; set; }
		string SortKey { get; set; }
		bool IsPublic { get; set; }
		/// <summary>
		/// Held as the enum here, where ShapeLibraryEntity carries the rights as a name string.
		/// </summary>
		ShapeLibraryAccessRights? AccessRights { get; set; }
	}

	/// <summary>
	/// Local settings of one shape library as stored in its config.json.
	/// </summary>
	public class ShapeLibraryConfig : IShapeLibraryConfig
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public int? Revision { get; set; }
		public string SortKey { get; set; }
		public bool IsPublic { get; set; }
		public ShapeLibraryAccessRights? AccessRights { get; set; }
	}
}
