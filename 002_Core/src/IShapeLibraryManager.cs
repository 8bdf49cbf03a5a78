using System;
using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// Manages downloads of online shapes and categories.
/// </summary>
internal interface IShapeLibraryManager
{
	/// <summary>
	/// Handlers are notified when a shape download is cancelled.
	/// </summary>
	void AddItemCancelHandler(EventHandler<CancelItemEventArgs<OnlineShape>> handler);

	void RemoveItemCancelHandler(EventHandler<CancelItemEventArgs<OnlineShape>> handler);

	void AddCategoryCancelHandler(EventHandler<CancelItemEventArgs<OnlineCategory>> handler);

	void RemoveCategoryCancelHandler(EventHandler<CancelItemEventArgs<OnlineCategory>> handler);

	/// <summary>
	/// The download queues start no new download while this many are running.
	/// </summary>
	int GetMaxConcurrentConnections();

	void SetMaxConcurrentConnections(int count);

	ICategoryDownloader GetCategoryDownloader();

	IItemDownloader GetItemDownloader();
}
