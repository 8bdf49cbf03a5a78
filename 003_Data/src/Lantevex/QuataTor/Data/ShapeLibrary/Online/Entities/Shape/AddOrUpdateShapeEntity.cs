using System.Drawing;
using System.IO;
using Newtonsoft.Json;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape
{
	/// <summary>
	/// Represents a shape in the Smart Shapes Online portal as sent to the server.
	/// </summary>
	public class AddOrUpdateShapeEntity : ShapeEntityBase
	{
		#region Properties

		#region Public

		/// <summary>
		/// Gets or sets a small icon representing the shape in the user interface.
		/// </summary>
		/// <value>A <see cref="Image" />.</value>
		[JsonIgnore]
		public Image Icon
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a larger preview of the shape.
		/// </summary>
		/// <value>A <see cref="Image" />.</value>
		[JsonIgnore]
		public Image Preview
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a stream with raw data representing the shape.
		/// </summary>
		/// <value>A <see cref="Stream" />.</value>
		[JsonIgnore]
		public Stream Data
		{
			// Excluded from JSON; DataFormat must be set whenever this stream is sent or changed.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the format of the Data stream.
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
		/// Initializes a new instance of the <see cref="AddOrUpdateShapeEntity" /> class.
		/// </summary>
		public AddOrUpdateShapeEntity() : base()
		{
			// Same rule as for categories: null leaves a field unchanged, while an empty string
			// clears it.
			Name = null;
			SortKey = null;
			Tags = null;
			DataFormat = null;
			EditShapeName = null;
		}

		#endregion // Default

		#endregion // Public

		#endregion // Constructors
	}
}
