/*
 * Downloads icon and screenshot files for root categories through the shared downloader base. Each
 * request queues a deferred action, keyed by its category, that builds the repository request when
 * it runs and passes it to Download. Screenshots are served before icons. Aborting by category
 * removes its queued entries and aborts its running requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;

namespace Lantevex.QuataTor.Core.ShapeLibrary.Online.Downloader
{
	internal sealed class RootCategoryFileDownloader : FileDownloaderBase, IRootCategoryFileDownloader
	{
		private List<KeyValuePair<Category, Action>> _iconsQueue = new List<KeyValuePair<Category, Action>>();
		private List<KeyValuePair<Category, Action>> _screenshotsQueue = new List<KeyValuePair<Category, Action>>();

		public RootCategoryFileDownloader(FileDownloadManagerBase manager, IShapeLibraryRepository libraryRepository)
			: base(manager, libraryRepository)
		{
		}

		public void AbortDownload(Category category = null)
		{
			base.AbortDownload(category);
		}

		/// <summary>
		/// Only root categories are accepted; any other category throws before anything is queued.
		/// </summary>
		public void DownloadCategoryIconFile(Category category, Action<Stream> success, Action complete, Action<Exception> error, AccountCredentials credentials)
		{
			if (category.RootCategory != category)
			{
				throw new ArgumentException(Resources.RootCategoryOnly, nameof(category));
			}
			lock (_syncLock)
			{
				_iconsQueue.Add(new KeyValuePair<Category, Action>(category, delegate
				{
					// The request is created when the queued action runs, not when it is added to
					// the queue.
					IRequest<Stream> request = _libraryRepository.GetRootCategoryIconFile(((ShapeLibrary.ShapeLibrary)category.ShapeLibrary).Id, category.Id, credentials);
					// The icon is skipped at start time if the manager is a FileDownloadManager
					// that reports it should be aborted; any other manager never skips.
					Func<bool> shouldAbortDownloadIcon = () =>
					{
						var fileDownloadManager = _manager as FileDownloadManager;
						return fileDownloadManager != null && fileDownloadManager.ShouldAbortDownloadIcon(category);
					};
					Download(category, request, shouldAbortDownloadIcon, success, complete, error);
				}));
			}
			// Called after the lock is released; it returns without starting anything if the
			// concurrency limit is reached.
			DownloadNextQueued();
		}

		public void DownloadCategoryScreenshotFile(Category category, Action<Stream> success, Action complete, Action<Exception> error, AccountCredentials credentials)
		{
			lock (_syncLock)
			{
				_screenshotsQueue.Add(new KeyValuePair<Category, Action>(category, delegate
				{
					IRequest<Stream> request = _libraryRepository.GetRootCategoryScreenshotFile(((ShapeLibrary.ShapeLibrary)category.ShapeLibrary).Id, category.Id, credentials);
					// Screenshot downloads are never skipped by this check, only by an abort.
					Func<bool> shouldAbortDownload = () => false;
					Download(category, request, shouldAbortDownload, success, complete, error);
				}));
			}
			DownloadNextQueued();
		}

		/// <summary>
		/// Drains the whole screenshot queue before any icon, first in first out within each queue,
		/// and returns null when both are empty.
		/// </summary>
		protected override Action GetNextQueuedItem()
		{
			Action downloadAction = null;
			lock (_syncLock)
			{
				if (_screenshotsQueue.Count > 0)
				{
					downloadAction = _screenshotsQueue[0].Value;
					_screenshotsQueue.RemoveAt(0);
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
					// Matches by reference, so only entries queued for this exact Category
					// instance are removed.
					_iconsQueue.RemoveAll(p => p.Key == queueItem);
					_screenshotsQueue.RemoveAll(p => p.Key == queueItem);
				}
				else
				{
					_iconsQueue.Clear();
					_screenshotsQueue.Clear();
				}
			}
		}
	}
}
