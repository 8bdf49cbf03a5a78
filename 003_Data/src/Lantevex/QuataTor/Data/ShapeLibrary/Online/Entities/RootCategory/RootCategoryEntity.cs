using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory
{
	/// <summary>
	/// Represents a category in the Smart Shapes Online portal as received from the server.
	/// </summary>
	public class RootCategoryEntity : RootCategoryEntityBase
	{
		#region Properties

		#region Public

		/// <summary>
		/// Gets or sets a unique identifier of the category. Globally unique as long as the client connection is trusted.
		/// </summary>
		/// <value>A GUID, or <c>null</c> if the category was not yet assigned an identifier (i.e. was not yet saved on the server).</value>
		/// <remarks>All categories in all Smart Shapes-compatible applications share the same ID namesace on the server.</remarks> 
		public string Id
		{
			// Null until the server has saved the category; used as the key of the category on the
			// server.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the hash (MD5) of the icon image of this category in Base64 notation.
		/// </summary>
		/// <value>An MD5 hash value of the icon image or <c>null</c> if the category does not have an icon.</value>
		public string IconHash
		{
			// Comparing these hashes with local ones shows whether the icon or screenshot must be
			// downloaded again.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the hash (MD5) of the screenshot image of this category in Base64 notation.
		/// </summary>
		/// <value>An MD5 hash value of the screenshot image or <c>null</c> if the category does not have a screenshot.</value>
		public string ScreenshotHash
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the shape count.
		/// </summary>
		/// <value>An integer that describes the number of shapes in the category on the server.</value>
		public int? ShapeCount
		{
			// Nullable so that a count the server did not send can be told apart from zero.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the last modified date.
		/// </summary>
		/// <value>A <see cref="DateTime" /> object that describes the modification date of this category.</value>
		public DateTime? LastModified
		{
			get;
			set;
		}

		#region Lazy properties

		/// <summary>
		/// Gets or sets the sub-categories of this category.
		/// </summary>
		/// <value>A dictionary of <see cref="SubCategoryEntity" />.</value>
		/// <remarks>This property is only filled if the sub-categories were actually loaded.</remarks>
		public IDictionary<string, SubCategoryEntity> Categories
		{
			// Null means the sub-categories were not loaded, not that none exist.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the shapes of this catgory.
		/// </summary>
		/// <value>A dictionary of <see cref="ShapeEntity" />.</value>
		/// <remarks>This property is only filled if the shapes were actually loaded.</remarks>
		public IDictionary<string, ShapeEntity> Shapes
		{
			// Null means the shapes were not loaded, not that the category is empty.
			get;
			set;
		}

		#endregion // Lazy properties

		#endregion // Public

		#endregion // Properties

		#region Constructors

		#region Public

		#region Default

		/// <summary>
		/// Initializes a new instance of the <see cref="RootCategoryEntity" /> class.
		/// </summary>
		public RootCategoryEntity()
		{
		}

		#endregion // Default

		#endregion // Public

		#endregion // Constructors
	}
}
