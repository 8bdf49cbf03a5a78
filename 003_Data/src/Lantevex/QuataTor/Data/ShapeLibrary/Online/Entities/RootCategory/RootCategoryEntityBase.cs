using Newtonsoft.Json;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory
{
	/// <summary>
	/// Represents a category in the Smart Shapes Online portal as received from the server.
	/// </summary>
	public abstract class RootCategoryEntityBase
	{
		#region Properties

		#region Public

		/// <summary>
		/// Gets or sets the name of the category.
		/// </summary>
		/// <value>The category name.</value>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the sorting key of the category.
		/// </summary>
		/// <value>The sorting key.</value>
		public string SortKey
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the size of shapes in the category in the user interface.
		/// </summary>
		/// <value>The size of shapes.</value>
		public ShapeIconSize? ShapeIconSize
		{
			// All value properties are nullable so that a missing value can be told apart from
			// false or zero.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the shape name in the user interface.
		/// </summary>
		/// <value><c>true</c> to show the shape name, <c>false</c> otherwise.</value>
		public bool? ShowShapeNames
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the slug of the category.
		/// </summary>
		/// <value>The category slug.</value>
		/// <remarks>The slug of a category must be unique within a vendor's portal. The slug can only contain numbers (0-9), letters (a-z, A-Z), underscore (_) and dash (-).</remarks> 
		public string Slug
		{
			// The slug may contain only 0-9, a-z, A-Z, underscore and dash, and must be unique
			// within a vendor's portal.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the author of the category.
		/// </summary>
		/// <value>The name of the author.</value>
		/// <remarks>If <see cref="AuthorWebsite">AuthorWebsite</see> is also given, the author will be turned into a link to the author's website.</remarks>
		public string Author
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the author's website.
		/// </summary>
		/// <value>The author's URL.</value>
		public string AuthorWebsite
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the category's license.
		/// </summary>
		/// <value>The license name of the shapes in this category.</value>
		public string License
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a link to the license for this category.
		/// </summary>
		/// <value>The license link.</value>
		public string LicenseLink
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the description of the license.
		/// </summary>
		/// <value>A description.</value>
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the tags of the category.
		/// </summary>
		/// <value>A list of tags.</value>
		/// <remarks>A list of tags is a comma-separated list, where each list item consists of only letters (a-z, A-Z), digits (0-9), white-spaces, dash (-) and underscores (_). Two tags are only considered different if not only the text but also the letter-case is different, whereas two urls are considered being the same even if their character casing is different.</remarks>
		public string Tags
		{
			// Tag comparison is case-sensitive here, unlike the case-insensitive removal of
			// duplicates in SbsxFileReader.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this category is for sale.
		/// </summary>
		/// <value><c>true</c> if the category is for sale, <c>false</c> otherwise.</value>
		public bool? IsPaid
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the cost of the category if for sale.
		/// </summary>
		/// <value>The price in US dollars.</value>
		/// <remarks>The <see cref="Cost" /> is only honored if the category is for sale.</remarks>
		public decimal? Cost
		{
			// Ignored unless IsPaid is true.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the category is being made available to the public at the given date.
		/// </summary>
		/// <value><c>true</c> if the category is public, <c>false</c> otherwise.</value>
		/// <remarks>If a category is not public, no one but explicitly allowed users and administrators will be able to access it.</remarks>
		public bool? IsPublic
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this category is featured on the vendor's portal.
		/// </summary>
		/// <value><c>true</c> if the category is featured, <c>false</c> otherwise.</value>
		public bool? IsFeatured
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the number of trial shapes for every category in a vendor's root category.
		/// </summary>
		/// <value>Number of trial shapes in a category. A value of -1 indicates an unlimited number of trial shapes.</value>
		public int? TrialShapesPerCategory
		{
			// A value of -1 means unlimited trial shapes, so it must not be treated as a count.
			get;
			set;
		}

		#endregion // Public

		#endregion // Properties

		#region Constructors

		#region Protected

		#region Default

		/// <summary>
		/// Initializes a new instance of the <see cref="RootCategoryEntityBase" /> class.
		/// </summary>
		protected RootCategoryEntityBase()
		{
		}

		#endregion // Default

		#endregion Protected

		#endregion // Constructors
	}
}
