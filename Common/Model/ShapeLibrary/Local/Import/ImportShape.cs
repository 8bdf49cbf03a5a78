using System.Drawing;
using System.IO;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import
{
    /// <summary>A shape read from an import file.</summary>
    public class ImportShape
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Tags { get; set; }

        public Stream Data { get; set; }

        public string DataFormat { get; set; }

        public Image Icon { get; set; }

        public Image Preview { get; set; }

        public PointF? Position { get; set; }
    }
}
