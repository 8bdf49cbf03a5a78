using System;
using System.IO;
using Lantevex.QuataTor.Common.Model.Account;

/// <summary>
/// Downloads data and previews of online categories.
/// </summary>
internal interface ICategoryDownloader : IDisposable
{
	/// <summary>
	/// Gets the owning shape library manager.
	/// </summary>
	IShapeLibraryManager Manager { get; }

	void CancelCategoryDownload(OnlineCategory category);

	/// <summary>
	/// Each download reports through exactly one of the completion, cancel or error callbacks.
	/// </summary>
	void DownloadCategoryIcon(OnlineCategory category, Action<Stream> onCompleted, Action onCancelled, Action<Exception> onError, AccountCredentials accountCredentials);

	void DownloadCategoryScreenshot(OnlineCategory category, Action<Stream> onCompleted, Action onCancelled, Action<Exception> onError, AccountCredentials accountCredentials);
}
