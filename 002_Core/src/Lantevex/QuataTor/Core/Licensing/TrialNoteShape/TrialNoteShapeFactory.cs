/*
 * Reads the first shape from the "Note" category archive embedded in this assembly next to this
 * namespace, and returns its data stream together with the data format from its config.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;

namespace Lantevex.QuataTor.Core.Licensing.TrialNoteShape
{
	public static class TrialNoteShapeFactory
	{
		public static Stream GetTrialNoteShapeData(out string dataFormat)
		{
			string resourceName = typeof(TrialNoteShapeFactory).Namespace + ".Note.zip";

			using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				var categoryArchive = CategoryArchive.CreateCategoryArchive(resourceStream, "Note");
				var shape = categoryArchive.GetShapes().FirstOrDefault();

				if (shape != null)
				{
					var shapeConfig = shape.LoadShapeConfig();
					if (shapeConfig != null)
					{
						dataFormat = shapeConfig.DataFormat;
						return shape.LoadShapeData();
					}
				}
			}

			// When the archive has no shape or the shape has no config, the result is null with an
			// empty format.
			dataFormat = string.Empty;

			return null;
		}
	}
}
