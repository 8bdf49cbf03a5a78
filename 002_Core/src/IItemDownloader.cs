using System;
using System.IO;
using Lantevex.QuataTor.Common.Model.Account;

/// <summary>
/// Downloads data, previews and files of online shapes.
/// </summary>
internal interface IItemDownloader : IDisposable
{
	/// <summary>
	/// Gets the owning shape library manager.
	/// </summary>
	IShapeLibraryManager Manager { get; }

	/// <summary>
	/// Stops a pending download of the shape's item.
	/// </summary>
	void CancelItemDownload(OnlineShape shape);

	/// <summary>
	/// Each download reports through exactly one of the completion, cancel or error callbacks.
	/// </summary>
	void DownloadItemIcon(OnlineShape shape, Action<Stream> onCompleted, Action onCancelled, Action<Exception> onError, AccountCredentials accountCredentials);

	void DownloadItemPreview(OnlineShape shape, Action<Stream> onCompleted, Action onCancelled, Action<Exception> onError, AccountCredentials accountCredentials);

	void DownloadItemFile(OnlineShape shape, Action<Stream> onCompleted, Action onCancelled, Action<Exception> onError, AccountCredentials accountCredentials);
}
