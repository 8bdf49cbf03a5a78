/*
 * One shape in a local archive, whose data, config, icon and preview are loaded and saved one by
 * one; CopyTo returns the copy made in another category.
 */
using System.IO;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
	public interface IShapeArchive
	{
		string Directory { get; }

		void Delete();

		Stream LoadShapeData();

		void SaveShapeData(Stream data);

		IShapeConfig LoadShapeConfig();

		void SaveShapeConfig(IShapeConfig shapeConfig);

		Stream LoadShapeIcon();

		void SaveShapeIcon(Stream image);

		Stream LoadShapePreviewImage();

		void SaveShapePreviewImage(Stream image);

		IShapeArchive CopyTo(ICategoryArchive destCategory);
	}
}
