/*
 * Adds a server id to a category and shows whether its screenshot is being downloaded.
 */
namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Online
{
    public interface IOnlineCategory : ICategory
    {
        string Id { get; }

        bool IsDownloadingScreenshot { get; }
    }
}
