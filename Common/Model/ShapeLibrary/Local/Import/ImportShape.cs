using System.Drawing;
using System.IO;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import
{
    /// <summary>A shape read from an import file; Icon and Preview are PNG streams.</summary>
    public class ImportShape
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Tags { get; set; }

        public Stream Data { get; set; }

        public string DataFormat { get; set; }

        public Stream Icon { get; set; }

        public Stream Preview { get; set; }

        public PointF? Position { get; set; }
    }
}
