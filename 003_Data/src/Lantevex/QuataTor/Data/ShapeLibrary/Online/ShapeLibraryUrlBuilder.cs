/*
 * Builds each call's address by extending a shorter one: the library, then its root category, then
 * any chain of sub-categories, then shapes and finally a resource suffix such as "/icon" or
 * "/data". Every id passes through Uri.EscapeDataString, which throws ArgumentNullException on a
 * null id. The results are plain strings.
 */
using System;
using System.Collections.Generic;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online
{
	/// <summary>
	/// Addresses of the web API's shape library calls, under the given base address:
	/// shape-libraries/{id}[/categories/{rootId}[/categories/{subId}...][/shapes/{shapeId}]], ids escaped.
	/// </summary>
	internal sealed class ShapeLibraryUrlBuilder
	{
		/// <summary>
		/// Ends with "/" unless null, so each builder can append a segment directly.
		/// </summary>
		private readonly string baseUrl;

		public ShapeLibraryUrlBuilder(string baseUrl)
		{
			// A base "api" becomes "api/", giving "api/shape-libraries"; a null base stays null,
			// and since string concatenation treats null as empty, the addresses then start at
			// "shape-libraries".
			this.baseUrl = baseUrl == null || baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
		}

		public string BuildAddShapeLibraryUrlString()
		{
			return baseUrl + "shape-libraries";
		}

		public string BuildShapeLibraryUrlString(string id)
		{
			// An id "a b/c" becomes "a%20b%2Fc", so a slash inside an id cannot add a path
			// segment.
			return BuildAddShapeLibraryUrlString() + "/" + Uri.EscapeDataString(id);
		}

		/// <summary>
		/// A revision asks only for what changed after it.
		/// </summary>
		public string BuildGetShapeLibraryUrlString(string id, int? fromRevision, GetShapeLibraryIncludeOptions include)
		{
			// The enum is appended by name: id "L1", include Shapes and fromRevision 7 give
			// ".../shape-libraries/L1?include=Shapes&fromRevision=7"; with fromRevision null that
			// last part is left off.
			return BuildShapeLibraryUrlString(id) + "?include=" + include + (fromRevision.HasValue ? "&fromRevision=" + fromRevision.Value : string.Empty);
		}

		public string BuildAddShapeLibraryUserUrlString(string shapeLibraryId)
		{
			return BuildShapeLibraryUrlString(shapeLibraryId) + "/users";
		}

		public string BuildAddRootCategoryUrlString(string shapeLibraryId)
		{
			return BuildShapeLibraryUrlString(shapeLibraryId) + "/categories";
		}

		public string BuildRootCategoryUrlString(string shapeLibraryId, string id)
		{
			return BuildAddRootCategoryUrlString(shapeLibraryId) + "/" + Uri.EscapeDataString(id);
		}

		public string BuildGetRootCategoryIconUrlString(string shapeLibraryId, string id)
		{
			return BuildRootCategoryUrlString(shapeLibraryId, id) + "/icon";
		}

		public string BuildGetRootCategoryScreenshotUrlString(string shapeLibraryId, string id)
		{
			return BuildRootCategoryUrlString(shapeLibraryId, id) + "/screenshot";
		}

		public string BuildGetRootCategoryArchiveUrlString(string shapeLibraryId, string id)
		{
			return BuildRootCategoryUrlString(shapeLibraryId, id) + "/archive";
		}

		/// <summary>
		/// The last of subCategoryIds is the sub-category meant.
		/// </summary>
		public string BuildSubCategoryUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds)
		{
			string url = BuildRootCategoryUrlString(shapeLibraryId, rootCategoryId);
			if (subCategoryIds != null)
			{
				// Ids are appended in order, each as another "/categories/{id}" level: root "R"
				// with ["s1", "s2"] gives ".../categories/R/categories/s1/categories/s2". Null or
				// empty subCategoryIds leaves the root category's address.
				foreach (string id in subCategoryIds)
				{
					url += "/categories/" + Uri.EscapeDataString(id);
				}
			}
			return url;
		}

		public string BuildAddSubCategoryUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds)
		{
			// Adds "/categories" under the deepest sub-category, or under the root category when
			// there are none.
			return BuildSubCategoryUrlString(shapeLibraryId, rootCategoryId, subCategoryIds) + "/categories";
		}

		public string BuildAddShapeUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds)
		{
			return BuildSubCategoryUrlString(shapeLibraryId, rootCategoryId, subCategoryIds) + "/shapes";
		}

		public string BuildShapeUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id)
		{
			return BuildAddShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds) + "/" + Uri.EscapeDataString(id);
		}

		public string BuildGetShapeIconUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id)
		{
			return BuildShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id) + "/icon";
		}

		public string BuildGetShapePreviewUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id)
		{
			return BuildShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id) + "/preview";
		}

		public string BuildGetShapeDataUrlString(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id)
		{
			return BuildShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id) + "/data";
		}
	}
}
