namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import
{
    /// <summary>A category read from an import file.</summary>
    public class ImportCategory
    {
        public string Name { get; set; }

        public bool ShowShapeNames { get; set; }
    }
}
