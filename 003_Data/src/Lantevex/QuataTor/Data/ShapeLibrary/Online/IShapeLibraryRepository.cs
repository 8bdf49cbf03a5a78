/*
 * Declares the web API's shape library calls and the small types they need. A root category sits
 * directly under a library; a sub-category or shape is reached through the root category id and
 * then the chain of sub-category ids, in the order ShapeLibraryUrlBuilder appends them to the
 * address. GetShapeLibraryIncludeOptions picks how much of a library comes back, Constants names
 * the file parts and their media types, and MultipartFile carries one such part into ApiClient's
 * multipart calls.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibraryUser;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online
{
	/// <summary>
	/// The web API's shape library calls; each returns a request that runs the call when executed.
	/// </summary>
	public interface IShapeLibraryRepository
	{
		IRequest<string> AddRootCategory(string shapeLibraryId, AddOrUpdateRootCategoryEntity rootCategory, AccountCredentials accountCredentials);
		IRequest<Stream> GetRootCategoryIconFile(string shapeLibraryId, string id, AccountCredentials accountCredentials);
		IRequest<Stream> GetRootCategoryScreenshotFile(string shapeLibraryId, string id, AccountCredentials accountCredentials);
		/// <summary>
		/// ShapeLibraryUrlBuilder has one address builder for each of these three root category
		/// files: icon, screenshot and archive.
		/// </summary>
		IRequest<Stream> GetRootCategoryArchiveFile(string shapeLibraryId, string id, AccountCredentials accountCredentials);
		IRequest UpdateRootCategory(string shapeLibraryId, string id, AddOrUpdateRootCategoryEntity rootCategory, AccountCredentials accountCredentials);
		IRequest DeleteRootCategory(string shapeLibraryId, string id, AccountCredentials accountCredentials);
		IRequest AddShapeLibraryUser(string shapeLibraryId, AddOrUpdateShapeLibraryUserEntity shapeLibrary, AccountCredentials accountCredentials);
		/// <summary>
		/// subCategoryIds lists the path from the root category down to the sub-category holding
		/// the shape; null or empty means the root category itself, as in
		/// BuildSubCategoryUrlString.
		/// </summary>
		IRequest<string> AddShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateShapeEntity shape, AccountCredentials accountCredentials);
		/// <summary>
		/// The shape icon and preview each have two calls, one giving an Image and one giving the
		/// file as a Stream.
		/// </summary>
		IRequest<Image> GetShapeIcon(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		IRequest<Stream> GetShapeIconFile(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		IRequest<Image> GetShapePreview(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		IRequest<Stream> GetShapePreviewFile(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		IRequest<Stream> GetShapeData(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		IRequest UpdateShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AddOrUpdateShapeEntity shape, AccountCredentials accountCredentials);
		IRequest DeleteShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials);
		/// <summary>
		/// ShapeLibraryAccessDetailsEntity carries only the new library's Id.
		/// </summary>
		IRequest<ShapeLibraryAccessDetailsEntity> AddShapeLibrary(AddOrUpdateShapeLibraryEntity shapeLibrary, AccountCredentials accountCredentials);
		/// <summary>
		/// A fromRevision of null asks for the whole library, a value only for what changed after
		/// it; include picks how deep the reply goes.
		/// </summary>
		IRequest<ShapeLibraryEntity> GetShapeLibrary(string id, int? fromRevision, GetShapeLibraryIncludeOptions include, AccountCredentials accountCredentials);
		IRequest UpdateShapeLibrary(string id, AddOrUpdateShapeLibraryEntity shapeLibrary, AccountCredentials accountCredentials);
		IRequest DeleteShapeLibrary(string id, AccountCredentials accountCredentials);
		/// <summary>
		/// The new sub-category goes under the last of subCategoryIds, or under the root category
		/// when there are none.
		/// </summary>
		IRequest<string> AddSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateSubCategoryEntity subCategory, AccountCredentials accountCredentials);
		/// <summary>
		/// Takes no separate id: the last of subCategoryIds names the sub-category updated, as with
		/// DeleteSubCategory.
		/// </summary>
		IRequest UpdateSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateSubCategoryEntity subCategory, AccountCredentials accountCredentials);
		IRequest DeleteSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AccountCredentials accountCredentials);
	}

	/// <summary>
	/// Sent by name as the include query value, for example include=Shapes.
	/// </summary>
	public enum GetShapeLibraryIncludeOptions
	{
		None,
		RootCategories,
		Categories,
		Shapes,
		All,
		UnletteredOnly
	}

	/// <summary>
	/// Names and media types of the file parts sent with categories and shapes.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// These part names match the last segment of the icon, screenshot, preview and data
		/// addresses ShapeLibraryUrlBuilder builds.
		/// </summary>
		public const string IconResourceName = "icon";
		public const string ScreenshotResourceName = "screenshot";
		public const string PreviewResourceName = "preview";
		public const string DataResourceName = "data";
		/// <summary>
		/// Media types given with each MultipartFile; ApiClient passes them to AddFilePart.
		/// </summary>
		public const string PngMediaType = "image/png";
		public const string JpegMediaType = "image/jpeg";
		public const string ZipMediaType = "application/zip";
	}

	/// <summary>
	/// One file part of a multipart request.
	/// </summary>
	internal sealed class MultipartFile
	{
		/// <summary>
		/// ApiClient.Send uses Name twice, as the part's field name and as its file name, so a part
		/// sent as "icon" is also named "icon".
		/// </summary>
		public MultipartFile(string name, string mediaType, Stream stream)
		{
			Name = name;
			MediaType = mediaType;
			Stream = stream;
		}

		public string Name { get; private set; }

		public string MediaType { get; private set; }

		/// <summary>
		/// Handed to AddFilePart as the part's content; Send itself neither rewinds nor closes it.
		/// </summary>
		public Stream Stream { get; private set; }
	}
}
