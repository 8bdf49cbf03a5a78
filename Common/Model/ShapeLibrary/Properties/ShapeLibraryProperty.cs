/*
 * Keys for IShapeLibrary.SetProperty and SetProperties and for its PropertiesChanged arguments.
 */
namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties
{
    public enum ShapeLibraryProperty
    {
        Name,
        AccessRights
    }
}
