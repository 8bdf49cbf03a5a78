/*
 * Account calls of the web API, each returned as a request, beside getting and setting the stored
 * credentials; the factory makes one repository per client id.
 */
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Data.Account
{
	public interface IAccountRepository
	{
		AccountCredentials GetAccountCredentials();

		void SetAccountCredentials(AccountCredentials accountCredentials);

		IRequest<string> AddAccount(string email, string name, string password);

		/// <summary>
		/// The password defaults to null, which GetCheckAccountUrl leaves out of the address.
		/// </summary>
		IRequest<AccountCheckResult> CheckAccount(string username, string password = null);

		IRequest<IEnumerable<ShapeLibraryItem>> GetShapeLibraries(AccountCredentials accountCredentials);
	}

	public interface IAccountRepositoryFactory
	{
		IAccountRepository CreateAccountRepository(string clientId);
	}
}
