/*
 * Keys for IShape.GetProperty, SetProperty and SetProperties, and for the arguments of its
 * PropertiesChanged event.
 */
namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties
{
    public enum ShapeProperty
    {
        Name,
        SortKey,
        Tags,
        Icon,
        Preview,
        Data,
        DataFormat,
        EditShapeName,
        Position,
        TrialShapes
    }
}
