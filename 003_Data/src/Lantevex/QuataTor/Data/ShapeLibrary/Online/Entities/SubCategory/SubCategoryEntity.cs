using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory
{
	/// <summary>
	/// Value fields are nullable, so a field not given can be told from false or zero.
	/// </summary>
	public abstract class SubCategoryEntityBase
	{
		public string Name { get; set; }

		public string SortKey { get; set; }

		public ShapeIconSize? ShapeIconSize { get; set; }

		public bool? ShowShapeNames { get; set; }

		public int? TrialShapesPerCategory { get; set; }
	}

	public class SubCategoryEntity : SubCategoryEntityBase
	{
		public string Id { get; set; }

		/// <summary>Null when not loaded.</summary>
		public IDictionary<string, SubCategoryEntity> Categories { get; set; }

		/// <summary>Null when not loaded.</summary>
		public IDictionary<string, ShapeEntity> Shapes { get; set; }
	}

	/// <summary>
	/// Null leaves a field unchanged, an empty string clears it.
	/// </summary>
	public class AddOrUpdateSubCategoryEntity : SubCategoryEntityBase
	{
	}
}
