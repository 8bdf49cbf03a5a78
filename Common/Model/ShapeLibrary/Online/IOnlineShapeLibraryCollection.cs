/*
 * Adds online operations to the collection: registering a known library by name and id, and
 * requests that create, download or completely remove libraries.
 */
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Online
{
    public interface IOnlineShapeLibraryCollection : IShapeLibraryCollection
    {
        IOnlineShapeLibrary AddShapeLibrary(string name, string id);

        /// <summary>
        /// Creates an account together with its first library in one request.
        /// </summary>
        IRequest<IOnlineShapeLibrary> CreateAccountAndShapeLibrary(string username, string accountName, string password);

        IRequest<IOnlineShapeLibrary> CreateShapeLibrary();

        IRequest<IOnlineShapeLibrary> DownloadShapeLibrary(string id);

        IRequest<bool> RemoveShapeLibraryCompletely(IShapeLibrary shapeLibrary);
    }
}
