using System.Collections.Generic;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary
{
	public abstract class ShapeLibraryEntityBase
	{
		public string Name { get; set; }
	}

	public class ShapeLibraryEntity : ShapeLibraryEntityBase
	{
		public string Id { get; set; }

		public int? Revision { get; set; }

		/// <summary>
		/// Null for the whole library; set when only what changed after this revision is sent, where a category
		/// of null has been deleted.
		/// </summary>
		public int? FromRevision { get; set; }

		public bool? IsPublic { get; set; }

		/// <summary>A ShapeLibraryAccessRights name.</summary>
		public string AccessRights { get; set; }

		/// <summary>Null when not included.</summary>
		public IDictionary<string, RootCategoryEntity> Categories { get; set; }
	}

	/// <summary>
	/// The Account fields are given when an account is made together with the library.
	/// </summary>
	public class AddOrUpdateShapeLibraryEntity : ShapeLibraryEntityBase
	{
		public string AccountName { get; set; }

		public string AccountEmailAddress { get; set; }

		public string AccountPassword { get; set; }
	}

	public class ShapeLibraryAccessDetailsEntity
	{
		public string Id { get; set; }
	}
}
