namespace Lantevex.QuataTor.Data.Account
{
	/// <summary>
	/// The account storage the request clients are given; they read nothing from it.
	/// </summary>
	internal sealed class LocalAccountStorage : IAccountStorage
	{
	}

	/// <summary>
	/// The endpoint resolver the request clients are given; they ask nothing of it.
	/// </summary>
	internal sealed class DefaultEndpointResolver : IEndpointResolver
	{
	}
}
