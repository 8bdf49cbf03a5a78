using System.Drawing;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;
using Newtonsoft.Json;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory
{
	/// <summary>
	/// Represents a category in the Smart Shapes Online portal as sent to the server.
	/// </summary>
	public class AddOrUpdateRootCategoryEntity : RootCategoryEntityBase
	{
		#region Properties

		#region Public

		/// <summary>
		/// Gets or sets the read password.
		/// </summary>
		/// <value>The read password.</value>
		public string ReadPassword
		{
			// Both passwords stay null unless they are set, so by the rule in the constructor they
			// are left unchanged.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the write password.
		/// </summary>
		/// <value>The write password.</value>
		public string WritePassword
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets an image representing the category.
		/// </summary>
		/// <value>A <see cref="Image" />.</value>
		[JsonIgnore]
		public Image Icon
		{
			// Images are excluded from the JSON body and have to be sent by other means.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a screenshot image representing the category.
		/// </summary>
		/// <value>A <see cref="Image" />.</value>
		[JsonIgnore]
		public Image Screenshot
		{
			get;
			set;
		}

		#endregion // Public

		#endregion // Properties

		#region Constructors

		#region Public

		#region Default

		/// <summary>
		/// Initializes a new instance of the <see cref="AddOrUpdateRootCategoryEntity" /> class.
		/// </summary>
		public AddOrUpdateRootCategoryEntity()
		{
			// Null-String = Not specified, Empty-String = 'Clear Value' / Unset Value 
			Name = null;
			// Assigning null makes the "leave unchanged" meaning explicit; assigning string.Empty
			// would clear the value on the server instead.
			SortKey = null;
			Slug = null;
			Author = null;
			AuthorWebsite = null;
			License = null;
			LicenseLink = null;
			Description = null;
			Tags = null;

			// Rarely used
			Cost = null;
			ReadPassword = null;
			WritePassword = null;
		}

		#endregion // Default

		#endregion // Public

		#endregion // Constructors
	}
}
