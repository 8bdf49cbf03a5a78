using System;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary.Online
{
    public interface IOnlineShape : IShape
    {
        /// <summary>Raised before the shape's data is fetched from the server.</summary>
        event EventHandler BeforeDataDownload;

        bool DataDownloadRequired { get; }
    }
}
