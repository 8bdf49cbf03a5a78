/*
 * The settings of one shape, as an interface and the plain property class that implements it, with
 * the hashes of the shape's icon, preview and data beside its name, tags and place.
 */
using System.Drawing;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
	public interface IShapeConfig
	{
		string Id { get; set; }
		string Name { get; set; }
		string SortKey { get; set; }
		string Tags { get; set; }
		PointF? Position { get; set; }
		string IconHash { get; set; }
		string PreviewHash { get; set; }
		string DataHash { get; set; }
		string DataFormat { get; set; }
		string EditShapeName { get; set; }
	}

	/// <summary>
	/// Local settings of one shape as stored in its config.xml.
	/// </summary>
	public class ShapeConfig : IShapeConfig
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string SortKey { get; set; }
		public string Tags { get; set; }
		/// <summary>
		/// Nullable, as in ShapeEntityBase, so a shape with no position is told apart from one at
		/// the point (0, 0).
		/// </summary>
		public PointF? Position { get; set; }
		public string IconHash { get; set; }
		public string PreviewHash { get; set; }
		public string DataHash { get; set; }
		public string DataFormat { get; set; }
		public string EditShapeName { get; set; }
	}
}
