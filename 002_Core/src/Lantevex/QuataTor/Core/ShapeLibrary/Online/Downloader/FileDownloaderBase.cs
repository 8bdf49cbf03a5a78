/*
 * Runs queued file downloads on background threads, limits how many requests are in flight at
 * once, and lets callers abort them per item or all together. Subclasses keep queues of deferred
 * actions and hand the next one out through GetNextQueuedItem. DownloadNextQueued starts that
 * action asynchronously, and when it ends it calls itself again, so each finished item starts the
 * next one. Each action calls Download, which registers its request under the item, executes it,
 * unregisters it and then reports the result. AbortDownload empties the queues, aborts the
 * registered requests and waits until they are unregistered; all shared state is guarded by
 * _syncLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
namespace Lantevex.QuataTor.Core.ShapeLibrary.Online.Downloader
{
	internal abstract class FileDownloaderBase : IDisposable
	{
		protected readonly object _syncLock = new object();
		protected FileDownloadManagerBase _manager;
		protected IShapeLibraryRepository _libraryRepository;
		/// <summary>
		/// Requests currently executing, keyed by queue item. A key is removed as soon as its list
		/// empties, so the presence of a key means that item still has a running request.
		/// </summary>
		protected IDictionary<object, IList<IRequestBase>> _downloadingRequests = new Dictionary<object, IList<IRequestBase>>();
		/// <summary>
		/// Work taken from the queues and not yet ended, and the items aborted meanwhile (_syncLock for
		/// all), so work taken before an abort does not start its request after it.
		/// </summary>
		private int _runningWork;
		private readonly HashSet<object> _abortedItems = new HashSet<object>();

		public FileDownloaderBase(FileDownloadManagerBase manager, IShapeLibraryRepository libraryRepository)
		{
			_manager = manager;
			_libraryRepository = libraryRepository;
		}

		public FileDownloadManagerBase Manager => _manager;

		/// <summary>
		/// A null item means every item. The caller is blocked until the matching requests have
		/// left _downloadingRequests.
		/// </summary>
		protected void AbortDownload(object queueItem)
		{
			lock (_syncLock)
			{
				EliminateFromQueue(queueItem);
				if (_runningWork > 0)
				{
					// _syncLock stands in for an abort of all items, since null is the argument
					// for that case; Download checks for both keys.
					_abortedItems.Add(queueItem ?? _syncLock);
				}
				IList<IRequestBase> downloadingItemRequests = null;
				if (queueItem != null)
				{
					_downloadingRequests.TryGetValue(queueItem, out downloadingItemRequests);
				}
				else
				{
					downloadingItemRequests = _downloadingRequests.SelectMany(pair => pair.Value).ToList();
				}
				if (downloadingItemRequests != null)
				{
					foreach (var request in downloadingItemRequests)
					{
						request.Abort(true);
					}
				}
			}
			// Polls every millisecond until Download's finally block has removed the aborted
			// requests.
			while (true)
			{
				lock (_syncLock)
				{
					if (queueItem == null ? _downloadingRequests.Count == 0 : !_downloadingRequests.ContainsKey(queueItem))
					{
						break;
					}
				}
				Thread.Sleep(1);
			}
		}

		protected abstract void EliminateFromQueue(object queueItem);

		public void Dispose()
		{
			AbortDownload(null);
		}

		/// <summary>
		/// The request is only executed if it is not already aborted, checkAbort returns false and
		/// no abort was recorded. A RequestAbortedException skips both success and error, and
		/// complete runs on every path, including the early returns.
		/// </summary>
		protected void Download<T>(object queueItem, IRequest<T> request, Func<bool> checkAbort, Action<T> success, Action complete, Action<Exception> error)
		{
			try
			{
				if (request.IsAborted)
				{
					return;
				}
				if (checkAbort())
				{
					return;
				}
				try
				{
					T requestResult;
					lock (_syncLock)
					{
						// This is checked under the same lock that registers the request, so an
						// abort made after the action was dequeued but before this point prevents
						// the request from starting.
						if (_abortedItems.Contains(queueItem) || _abortedItems.Contains(_syncLock))
						{
							return;
						}
						IList<IRequestBase> requests;
						if (_downloadingRequests.TryGetValue(queueItem, out requests))
						{
							requests.Add(request);
						}
						else
						{
							_downloadingRequests.Add(queueItem, new List<IRequestBase>()
							{
								request
							});
						}
					}
					try
					{
						requestResult = request.Execute();
					}
					finally
					{
						// The request is unregistered even when Execute throws, because
						// AbortDownload waits for this removal.
						lock (_syncLock)
						{
							IList<IRequestBase> requests;
							if (_downloadingRequests.TryGetValue(queueItem, out requests))
							{
								requests.Remove(request);
								if (requests.Count == 0)
								{
									_downloadingRequests.Remove(queueItem);
								}
							}
						}
					}
					success(requestResult);
				}
				catch (Exception ex)
				{
					if (!(ex is RequestAbortedException))
					{
						error(ex);
					}
				}
			}
			finally
			{
				complete();
			}
		}

		protected void DownloadNextQueued()
		{
			lock (_syncLock)
			{
				// Counts requests rather than items: with a maximum of 4 and 4 requests
				// registered, nothing starts now, and the next start comes from a running action's
				// completion callback.
				if (_downloadingRequests.SelectMany(pair => pair.Value).Count() >= _manager.MaxSimultaneousItems)
				{
					return;
				}
				var getNextQueuedItem = GetNextQueuedItem();
				if (getNextQueuedItem != null)
				{
					// Incremented before the asynchronous start, so an abort issued meanwhile is
					// recorded in _abortedItems.
					_runningWork++;
					getNextQueuedItem.BeginInvoke(
						ar =>
						{
							try
							{
								// Exceptions from the action are swallowed so the chain of starts
								// continues.
								getNextQueuedItem.EndInvoke(ar);
							}
							catch (Exception)
							{
							}
							lock (_syncLock)
							{
								// Aborts are only remembered while some dequeued work is still
								// outstanding.
								if (--_runningWork == 0)
								{
									_abortedItems.Clear();
								}
							}
							DownloadNextQueued();
						},
						null);
				}
			}
		}

		protected abstract Action GetNextQueuedItem();
	}
}
