/*
 * Fields shared by the shape entities derived from it; Position is nullable, as in ShapeConfig.
 */
using System.Drawing;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape
{
	public abstract class ShapeEntityBase
	{
		public string Name { get; set; }

		public string SortKey { get; set; }

		public string Tags { get; set; }

		public PointF? Position { get; set; }
	}
}
