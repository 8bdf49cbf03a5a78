using System;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Collections.Observable;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Core.Account
{
	/// <summary>
	/// Provides access to all account based operations.
	/// </summary>
	public interface IAccountManager
	{
		/// <summary>
		/// Gets the account credentials.
		/// </summary>
		AccountCredentials Credentials { get; }

		/// <summary>
		/// Gets the subscribed shape libraries.
		/// </summary>
		IObservableList<ShapeLibraryItem> ShapeLibraries { get; }

		/// <summary>
		/// Occurs when shape libraries update progress changed.
		/// </summary>
		event EventHandler<ProgressEventArgs> ShapeLibrariesUpdateProgress;

		/// <summary>
		/// Occurs when shape library update threw an error.
		/// </summary>
		event EventHandler<ItemEventArgs<Exception>> ShapeLibraryUpdateError;

		/// <summary>
		/// Occurs when shape libraries updated.
		/// </summary>
		event EventHandler ShapeLibrariesUpdated;

		/// <summary>
		/// Creates the account on the server.
		/// </summary>
		/// <param name="emailAddress">The email address.</param>
		/// <param name="name">The name.</param>
		/// <param name="password">The password.</param>
		/// <returns>A newly created account user auth token.</returns>
		IRequest<string> CreateAccount(string emailAddress, string name, string password);

		/// <summary>
		/// Checks the account on the server.
		/// </summary>
		/// <param name="emailAddress">The email address.</param>
		/// <param name="password">The password.</param>
		/// <returns><see cref="AccountCheckResult"/> result.</returns>
		IRequest<AccountCheckResult> CheckAccount(string emailAddress, string password = null);

		/// <summary>
		/// Updates the account shape libraries.
		/// </summary>
		/// <param name="forceUpdate">if set to <see langword="true" /> forces update even if last update was some hours ago.</param>
		void UpdateShapeLibraries(bool forceUpdate = false);

		/// <summary>
		/// Aborts any shape libraries update operation immediately.
		/// </summary>
		void AbortShapeLibrariesUpdate();
	}
}
