namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape
{
	/// <summary>
	/// Represents a shape in the Smart Shapes Online portal as received from the server.
	/// </summary>
	public class ShapeEntity : ShapeEntityBase
	{
		#region Properties

		#region Public

		/// <summary>
		/// Gets or sets a unique out of the shape. Globally unique as long as the client connection is trusted.
		/// </summary>
		/// <value>An Id as an arbitrary string but not the empty string.</value>
		/// <remarks>All shapes in all Smart Shapes-compatible applications share the same Id namesace on the server.</remarks>
		public string Id
		{
			// Never the empty string; it shares one ID namespace with every Smart
			// Shapes-compatible application.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the hash (MD5) of the icon image of this shape in Base64 notation.
		/// </summary>
		/// <value>An MD5 hash value of the icon image or <c>null</c> if the shape does not have an icon.</value>
		public string IconHash
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the hash (MD5) of the preview image of this shape in Base64 notation.
		/// </summary>
		/// <value>An MD5 hash value of the preview image or <c>null</c> if the shape does not have an preview.</value>
		public string PreviewHash
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the hash (MD5) of the data of this shape in Base64 notation.
		/// </summary>
		/// <value>An MD5 hash value of the shape data.</value>
		public string DataHash
		{
			// Comparing this with a local hash shows whether the shape data must be downloaded
			// again; unlike the image hashes it is always present.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the data format of this shape.
		/// </summary>
		/// <value>The shape data format.</value>
		/// <remarks>The Data format must only be specified if any data has been uploaded with the request. If the data itself is changed, the format must be specified too.</remarks>
		public string DataFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the shape name of the vendor's document stencil the user will be edit when they click this shape.
		/// </summary>
		/// <value>The name of the Visio shape.</value>
		public string EditShapeName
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
		/// Initializes a new instance of the <see cref="ShapeEntity" /> class.
		/// </summary>
		public ShapeEntity() : base()
		{
		}

		#endregion // Default

		#endregion // Public

		#endregion // Constructors
	}
}
