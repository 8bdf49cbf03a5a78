/*
 * Downloads icon, preview and data files for shapes through the shared downloader base, keyed by
 * the shape so they can be aborted per shape. Each call queues a deferred action that builds the
 * repository request when it runs, from the library id, the root category id, the category path
 * and the shape name. Shape data takes priority over previews, and previews take priority over
 * icons. Aborting a shape removes its entries from all three queues and aborts its running
 * requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

namespace Lantevex.QuataTor.Core.ShapeLibrary.Online.Downloader
{
	internal sealed class ShapeFileDownloader : FileDownloaderBase, IShapeFileDownloader
	{
		private List<KeyValuePair<Shape, Action>> _iconsQueue = new List<KeyValuePair<Shape, Action>>();
		private List<KeyValuePair<Shape, Action>> _previewsQueue = new List<KeyValuePair<Shape, Action>>();
		private List<KeyValuePair<Shape, Action>> _dataQueue = new List<KeyValuePair<Shape, Action>>();

		public ShapeFileDownloader(FileDownloadManagerBase manager, IShapeLibraryRepository libraryRepository)
			: base(manager, libraryRepository)
		{
		}

		public void AbortDownload(Shape shape = null)
		{
			base.AbortDownload(shape);
		}

		/// <summary>
		/// Icons are the lowest priority and can be skipped when they start if a
		/// FileDownloadManager says so.
		/// </summary>
		public void DownloadShapeIconFile(Shape shape, Action<Stream> success, Action complete, Action<Exception> error, AccountCredentials credentials)
		{
			lock (_syncLock)
			{
				_iconsQueue.Add(new KeyValuePair<Shape, Action>(shape, delegate
				{
					// The casts assume the shape's category, root category and library are of
					// these concrete types; otherwise the action throws when it runs.
					IRequest<Stream> request = _libraryRepository.GetShapeIconFile(((ShapeLibrary.ShapeLibrary)shape.Category.ShapeLibrary).Id, ((Category)shape.Category.RootCategory).Id, ((Category)shape.Category).Path, shape.Name, credentials);
					Func<bool> checkAbort = () =>
					{
						var fileDownloadManager = _manager as FileDownloadManager;
						return fileDownloadManager != null && fileDownloadManager.ShouldAbortDownloadIcon(shape);
					};
					Download(shape, request, checkAbort, success, complete, error);
				}));
			}
			DownloadNextQueued();
		}

		public void DownloadShapePreviewFile(Shape shape, Action<Stream> success, Action complete, Action<Exception> error, AccountCredentials credentials)
		{
			lock (_syncLock)
			{
				_previewsQueue.Add(new KeyValuePair<Shape, Action>(shape, delegate
				{
					IRequest<Stream> request = _libraryRepository.GetShapePreviewFile(((ShapeLibrary.ShapeLibrary)shape.Category.ShapeLibrary).Id, ((Category)shape.Category.RootCategory).Id, ((Category)shape.Category).Path, shape.Name, credentials);
					// Previews are only stopped by an explicit abort.
					Func<bool> shouldAbortDownload = () => false;
					Download(shape, request, shouldAbortDownload, success, complete, error);
				}));
			}
			DownloadNextQueued();
		}

		/// <summary>
		/// Queued in the highest-priority queue, so it starts ahead of any waiting preview or icon
		/// once a slot frees up.
		/// </summary>
		public void DownloadShapeFile(Shape shape, Action<Stream> success, Action complete, Action<Exception> error, AccountCredentials credentials)
		{
			lock (_syncLock)
			{
				_dataQueue.Add(new KeyValuePair<Shape, Action>(shape, delegate
				{
					IRequest<Stream> request = _libraryRepository.GetShapeData(((ShapeLibrary.ShapeLibrary)shape.Category.ShapeLibrary).Id, ((Category)shape.Category.RootCategory).Id, ((Category)shape.Category).Path, shape.Name, credentials);
					// Data downloads are never skipped at start time.
					Func<bool> shouldAbortDownload = () => false;
					Download(shape, request, shouldAbortDownload, success, complete, error);
				}));
			}
			DownloadNextQueued();
		}

		/// <summary>
		/// Strict priority, data then previews then icons, with first in first out inside each
		/// queue. A steady stream of data requests keeps previews and icons waiting, and the method
		/// returns null when all three queues are empty.
		/// </summary>
		protected override Action GetNextQueuedItem()
		{
			Action downloadAction = null;
			lock (_syncLock)
			{
				if (_dataQueue.Count > 0)
				{
					downloadAction = _dataQueue[0].Value;
					_dataQueue.RemoveAt(0);
				}
				else if (_previewsQueue.Count > 0)
				{
					downloadAction = _previewsQueue[0].Value;
					_previewsQueue.RemoveAt(0);
				}
				else if (_iconsQueue.Count > 0)
				{
					downloadAction = _iconsQueue[0].Value;
					_iconsQueue.RemoveAt(0);
				}
			}
			return downloadAction;
		}

		protected override void EliminateFromQueue(object queueItem)
		{
			lock (_syncLock)
			{
				if (queueItem != null)
				{
					// Removal uses reference equality on the Shape key, across all three queues.
					_iconsQueue.RemoveAll(p => p.Key == queueItem);
					_previewsQueue.RemoveAll(p => p.Key == queueItem);
					_dataQueue.RemoveAll(p => p.Key == queueItem);
				}
				else
				{
					// Clearing the queues does not touch running requests; AbortDownload aborts
					// those separately.
					_iconsQueue.Clear();
					_previewsQueue.Clear();
					_dataQueue.Clear();
				}
			}
		}
	}
}
