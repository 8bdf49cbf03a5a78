/*
 * Keeps the account's credentials and an observable list of shape libraries in step with an
 * account repository. Credentials are loaded lazily on first use. Any later change to them is
 * written back through their Changed event and marks the list for reload. UpdateShapeLibraries
 * throttles and serializes refreshes under one lock and runs the repository request
 * asynchronously. It merges the result into the existing list in place, so observers see single
 * inserts, removals and renames rather than a new list. Progress, completion and failure go out
 * through the three events, and AbortShapeLibrariesUpdate cancels the running request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Collections;
using Lantevex.QuataTor.Common.Utilities.Collections.Observable;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.Account;

namespace Lantevex.QuataTor.Core.Account
{
	public class AccountManager : IAccountManager
	{
		/// <summary>
		/// Builds its repository through the factory for the given client id.
		/// </summary>
		public  AccountManager(string clientId)
			: this(new AccountRepositoryFactory().CreateAccountRepository(clientId))
		{
		}

		internal AccountManager(IAccountRepository accountRepository)
		{
			if (accountRepository == null)
				throw new ArgumentNullException("accountRepository");

			_accountRepository = accountRepository;
		}

		public event EventHandler<ProgressEventArgs> ShapeLibrariesUpdateProgress;

		public event EventHandler ShapeLibrariesUpdated;

		public event EventHandler<ItemEventArgs<Exception>> ShapeLibraryUpdateError;

		/// <summary>
		/// Loads credentials lazily, so the first read may go to the repository.
		/// </summary>
		public AccountCredentials Credentials
		{
			get
			{
				LoadCredentialsIfRequired();

				return _credentials;
			}
		}

		public IRequest<string> CreateAccount(string emailAddress, string name, string password)
		{
			return new RequestWithProgressManager<string>(_accountRepository.AddAccount(emailAddress, name, password));
		}

		/// <summary>
		/// Makes sure credentials and their Changed handler are set up, though the check itself
		/// uses only the passed email address and password.
		/// </summary>
		public IRequest<AccountCheckResult> CheckAccount(string emailAddress, string password = null)
		{
			LoadCredentialsIfRequired();

			return new RequestWithProgressManager<AccountCheckResult>(_accountRepository.CheckAccount(emailAddress, password));
		}

		public IObservableList<ShapeLibraryItem> ShapeLibraries
		{
			get
			{
				return _shapeLibraries;
			}
		}

		public void UpdateShapeLibraries(bool forceUpdate = false)
		{
			LoadCredentialsIfRequired();

			// With no username or password the list is emptied and nothing is requested.
			if (string.IsNullOrEmpty(_credentials.Username) || string.IsNullOrEmpty(_credentials.Password))
			{
				_shapeLibraries.Clear();

				return;
			}

			// An unforced call is skipped when nothing changed and the last success was under
			// UPDATE_INTERVAL seconds ago; with the timestamp still at MinValue the first call
			// always passes.
			if (!forceUpdate)
			{
				lock (_workSyncObj)
				{
					if (!_needsReload)
					{
						if (DateTime.UtcNow.Subtract(_lastSuccessfullUpdateOn).TotalSeconds < UPDATE_INTERVAL)
						{
							return;
						}
					}
				}
			}

			// Claims the single in-progress slot; an unforced call gives up if another update is
			// running, while a forced one polls every millisecond until that update finishes.
			while (true)
			{
				lock (_workSyncObj)
				{
					if (!_updateInProgress)
					{
						_updateInProgress = true;
						break;
					}
					else if(!forceUpdate)
					{
						return;
					}
				}

				Thread.Sleep(1);
			}

			LoadCredentialsIfRequired();

			_request = new RequestWithProgressManager<IEnumerable<ShapeLibraryItem>>(_accountRepository.GetShapeLibraries(_credentials));
			// Progress that arrives after the update stopped being marked in progress is dropped.
			_request.Progress += (s, ev) =>
			{
				lock (_workSyncObj)
				{
					if (!_updateInProgress)
					{
						return;
					}
				}

				OnShapeLibrariesUpdateProgress(ev.Progress);
			};
			_request.ExecuteAsync(items =>
			{
				try
				{
					lock (_shapeLibraries.SyncRoot)
					{
						// Items are matched by Id and the differences are walked in order, with
						// equivalentIndex as the position in the current list; e.g. for Changed A,
						// Deleted B, Inserted C on [A,B], the index moves 0→1, B is removed at 1
						// and C inserted at 1, giving [A,C].
						var differenceList = CollectionDiffer.FindDifference(_shapeLibraries, items.ToList(), new ShapeLibraryItemComparer());
						int equivalentIndex = 0;
						foreach (var difference in differenceList)
						{
							switch (difference.ModificationType)
							{
								case ModificationType.Changed:
									difference.BaselineItem.Name = difference.RevisionItem.Name;
									++equivalentIndex;
									break;
								case ModificationType.Deleted:
									_shapeLibraries.RemoveAt(equivalentIndex);
									break;
								case ModificationType.Inserted:
									_shapeLibraries.Insert(equivalentIndex++, difference.RevisionItem);
									break;
							}
						}
					}

					OnShapeLibrariesUpdated();

					// The throttle timestamp moves only on success, while the finally clears both
					// flags even if the merge or a handler throws.
					_lastSuccessfullUpdateOn = DateTime.UtcNow;
				}
				finally
				{
					lock (_workSyncObj)
					{
						_updateInProgress = false;
						_needsReload = false;
					}
				}
			}, ex =>
			{
				// _needsReload is left set on failure, so a pending credential change still forces
				// the next unforced update.
				lock (_workSyncObj)
				{
					_updateInProgress = false;
				}

				OnShapeLibraryUpdateError(ex);
			});
		}

		/// <summary>
		/// Aborts only while an update is marked running, since _request keeps its last value after
		/// completion.
		/// </summary>
		public void AbortShapeLibrariesUpdate()
		{
			lock (_workSyncObj)
			{
				if (_updateInProgress && _request != null)
					_request.Abort(true);
			}
		}

		protected void OnShapeLibrariesUpdateProgress(double progress)
		{
			var handler = ShapeLibrariesUpdateProgress;
			if (handler != null)
				handler(this, new ProgressEventArgs(progress));
		}

		protected void OnShapeLibrariesUpdated()
		{
			var handler = ShapeLibrariesUpdated;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		protected void OnShapeLibraryUpdateError(Exception ex)
		{
			var handler = ShapeLibraryUpdateError;
			if (handler != null)
				handler(this, new ItemEventArgs<Exception>(ex));
		}

		private void LoadCredentialsIfRequired()
		{
			lock (_workSyncObj)
			{
				if (_credentials == null)
				{
					_credentials = _accountRepository.GetAccountCredentials();
					// Attached once, because credentials load only while null; each change is
					// persisted and flags the list for reload.
					_credentials.Changed += (s, e) =>
					{
						_accountRepository.SetAccountCredentials(_credentials);

						lock (_workSyncObj)
						{
							_needsReload = true;
						}
					};
				}
			}
		}

		/// <summary>
		/// Treats items with the same Id as one item, so a name difference shows up as Changed.
		/// </summary>
		private sealed class ShapeLibraryItemComparer : EqualityComparer<ShapeLibraryItem>
		{
			public override bool Equals(ShapeLibraryItem x, ShapeLibraryItem y)
			{
				return x.Id == y.Id;
			}

			public override int GetHashCode(ShapeLibraryItem obj)
			{
				return obj.Id.GetHashCode();
			}
		}

		/// <summary>
		/// Minimum number of seconds between unforced refreshes.
		/// </summary>
		private const double UPDATE_INTERVAL = 30;

		/// <summary>
		/// Guards _credentials, _needsReload and _updateInProgress; the list itself is locked
		/// through its own SyncRoot.
		/// </summary>
		private readonly object _workSyncObj = new object();

		private readonly IObservableList<ShapeLibraryItem> _shapeLibraries = new SynchronizedObservableList<ShapeLibraryItem>();

		private readonly IAccountRepository _accountRepository;

		private AccountCredentials _credentials;

		private bool _needsReload;

		private bool _updateInProgress;

		private IRequest<IEnumerable<ShapeLibraryItem>> _request;

		private DateTime _lastSuccessfullUpdateOn = DateTime.MinValue;
	}
}
