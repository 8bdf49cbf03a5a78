/*
 * Exposes four named log texts as properties; each read looks the text up by its own name in the
 * core's resources, in the current UI culture.
 */
using System.Globalization;
using System.Resources;

namespace Lantevex.QuataTor.Core.Language
{
	/// <summary>
	/// Named log texts of the core, read from SR.resx.
	/// </summary>
	internal static class SR
	{
		/// <summary>
		/// The resource base name comes from the type's full name, so namespace and class name must
		/// match the resources.
		/// </summary>
		private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(SR));

		internal static string RSID_ERROR_ONLINE_SHAPE_LOAD_ICON_ASYNC_FAILED { get { return Get("RSID_ERROR_ONLINE_SHAPE_LOAD_ICON_ASYNC_FAILED"); } }

		internal static string RSID_ERROR_ONLINE_SHAPE_LOAD_PREVIEW_ASYNC_FAILED { get { return Get("RSID_ERROR_ONLINE_SHAPE_LOAD_PREVIEW_ASYNC_FAILED"); } }

		internal static string RSID_ERROR_ONLINE_SHAPE_READ_LOCAL_ICON_FAILED { get { return Get("RSID_ERROR_ONLINE_SHAPE_READ_LOCAL_ICON_FAILED"); } }

		internal static string RSID_TRACE_SHAPE_DOWNLOAD_ASYNC { get { return Get("RSID_TRACE_SHAPE_DOWNLOAD_ASYNC"); } }

		private static string Get(string name)
		{
			return ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
		}
	}
}
