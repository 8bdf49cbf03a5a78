/*
 * Builds an AccountRepository from concrete parts: endpoints from the Web API URL in
 * SettingsRepository, plus a RequestClientFactory built from local account storage, the default
 * endpoint resolver and the given client id. Each call creates fresh instances; none are shared
 * between repositories.
 */
using Lantevex.QuataTor.Data.Settings;

namespace Lantevex.QuataTor.Data.Account
{
	public class AccountRepositoryFactory : IAccountRepositoryFactory
	{
		public AccountRepositoryFactory()
		{
		}

		public IAccountRepository CreateAccountRepository(string clientId)
		{
			ServiceEndpoints endpoints = new ServiceEndpoints(new SettingsRepository().GetWebApiUrl());
			LocalAccountStorage accountStorage = new LocalAccountStorage();
			DefaultEndpointResolver endpointResolver = new DefaultEndpointResolver();
			RequestClientFactory clientFactory = new RequestClientFactory(accountStorage, endpointResolver, clientId);
			return new AccountRepository(endpoints, clientFactory);
		}
	}
}
