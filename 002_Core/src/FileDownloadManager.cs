using System;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

/// <summary>
/// Creates the download queues of an online collection, limits how many downloads run at once and lets listeners
/// cancel queued icon downloads.
/// </summary>
internal sealed class FileDownloadManager : IShapeLibraryManager
{
	private readonly IShapeLibraryRepository _repository;
	private ICategoryDownloader _categoryDownloader;
	private IItemDownloader _itemDownloader;
	/// <summary>
	/// Two, as the per-host connection limit of the .NET HTTP stack.
	/// </summary>
	private int _maxConcurrentConnections = 2;
	private EventHandler<CancelItemEventArgs<OnlineShape>> _itemCancel;
	private EventHandler<CancelItemEventArgs<OnlineCategory>> _categoryCancel;

	public FileDownloadManager(IShapeLibraryRepository repository)
	{
		_repository = repository;
	}

	public ICategoryDownloader CreateCategoryDownloader()
	{
		return _categoryDownloader = new RootCategoryImageQueue(this, _repository);
	}

	public IItemDownloader CreateItemDownloader()
	{
		return _itemDownloader = new ShapeFileRequestQueue(this, _repository);
	}

	public void AddItemCancelHandler(EventHandler<CancelItemEventArgs<OnlineShape>> handler) { lock (this) _itemCancel += handler; }

	public void RemoveItemCancelHandler(EventHandler<CancelItemEventArgs<OnlineShape>> handler) { lock (this) _itemCancel -= handler; }

	public void AddCategoryCancelHandler(EventHandler<CancelItemEventArgs<OnlineCategory>> handler) { lock (this) _categoryCancel += handler; }

	public void RemoveCategoryCancelHandler(EventHandler<CancelItemEventArgs<OnlineCategory>> handler) { lock (this) _categoryCancel -= handler; }

	public int GetMaxConcurrentConnections() { return _maxConcurrentConnections; }

	public void SetMaxConcurrentConnections(int count) { _maxConcurrentConnections = count; }

	public ICategoryDownloader GetCategoryDownloader() { return _categoryDownloader; }

	public IItemDownloader GetItemDownloader() { return _itemDownloader; }

	/// <summary>
	/// Asks the listeners whether the queued icon download of the shape is to be dropped.
	/// </summary>
	internal bool ShouldAbortDownloadIcon(OnlineShape shape)
	{
		return IsCancelled(_itemCancel, shape);
	}

	/// <summary>
	/// Asks the listeners whether the queued icon download of the root category is to be dropped.
	/// </summary>
	internal bool ShouldAbortDownloadIcon(OnlineCategory category)
	{
		return IsCancelled(_categoryCancel, category);
	}

	private bool IsCancelled<T>(EventHandler<CancelItemEventArgs<T>> handler, T item)
	{
		if (handler == null)
			return false;
		var e = new CancelItemEventArgs<T>(item);
		handler(this, e);
		return e.Cancel;
	}
}
