/*
 * Lets a local collection create a library by name and return it.
 */
namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Local
{
    public interface ILocalShapeLibraryCollection : IShapeLibraryCollection
    {
        IShapeLibrary AddShapeLibrary(string name);
    }
}
