/*
 * Body of AddShapeLibraryUser: the user's name, email address and access rights.
 */
namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibraryUser
{
	public class AddOrUpdateShapeLibraryUserEntity
	{
		public string Name { get; set; }

		public string EmailAddress { get; set; }

		/// <summary>A ShapeLibraryAccessRights name.</summary>
		public string AccessRights { get; set; }
	}
}
