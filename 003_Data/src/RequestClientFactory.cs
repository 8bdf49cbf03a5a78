/*
 * Supplies the RequestOptions that repositories pass to DelegateRequest, and creates an
 * AccountRequestClient from the stored account storage, endpoint resolver and client id. The
 * storage and resolver must not be null; the client id may be anything, including null.
 */
using System;

internal sealed class RequestClientFactory : RequestOptions
{
	private IAccountStorage accountStorage;

	private IEndpointResolver endpointResolver;

	private string clientId = string.Empty;

	public RequestClientFactory(IAccountStorage accountStorage, IEndpointResolver endpointResolver, string clientId)
	{
		if (accountStorage == null)
		{
			throw new ArgumentNullException(ResourceStrings.ResolveString(1128337458));
		}
		if (endpointResolver == null)
		{
			throw new ArgumentNullException(ResourceStrings.ResolveString(1128337433));
		}
		this.accountStorage = accountStorage;
		this.endpointResolver = endpointResolver;
		this.clientId = clientId;
	}

	/// <summary>
	/// Each call returns a new client; nothing is cached between requests.
	/// </summary>
	public ApiClient CreateClient()
	{
		return new AccountRequestClient(this.accountStorage, this.endpointResolver, this.clientId);
	}
}
