using System;

namespace Lantevex.QuataTor.Data.Account
{
	internal interface IServiceEndpoints
	{
		string GetAddAccountUrl();

		string GetCheckAccountUrl(string username, string password);

		string GetShapeLibrariesUrl();
	}

	/// <summary>
	/// Addresses of the web API's account calls, under the given base address.
	/// </summary>
	internal sealed class ServiceEndpoints : IServiceEndpoints
	{
		private readonly string baseUrl;

		public ServiceEndpoints(string baseUrl)
		{
			this.baseUrl = baseUrl == null || baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
		}

		public string GetAddAccountUrl()
		{
			return this.baseUrl + "accounts";
		}

		/// <summary>
		/// The password is left out when null, which asks only whether the account exists.
		/// </summary>
		public string GetCheckAccountUrl(string username, string password)
		{
			return this.baseUrl + "accounts/check?username=" + Uri.EscapeDataString(username) + (password != null ? "&password=" + Uri.EscapeDataString(password) : string.Empty);
		}

		public string GetShapeLibrariesUrl()
		{
			return this.baseUrl + "account/shape-libraries";
		}
	}
}
