/// <summary>
/// Where the account's data is kept; the request clients read nothing from it.
/// </summary>
internal interface IAccountStorage
{
}

/// <summary>
/// Resolves the service's endpoints; the request clients ask nothing of it.
/// </summary>
internal interface IEndpointResolver
{
}

/// <summary>
/// The web API client of this installation: every request carries the client id (header X-Client-Id).
/// </summary>
internal sealed class AccountRequestClient : ApiClient
{
    private IAccountStorage accountStorage;

    private IEndpointResolver endpointResolver;

    private string clientId;

    public AccountRequestClient(IAccountStorage accountStorage, IEndpointResolver endpointResolver, string clientId)
    {
        this.accountStorage = accountStorage;
        this.endpointResolver = endpointResolver;
        this.clientId = clientId;
    }

    protected override void Prepare(HttpApiRequest request)
    {
        if (!string.IsNullOrEmpty(this.clientId))
        {
            request.AddHeader("X-Client-Id", this.clientId);
        }
    }
}
