namespace Lantevex.QuataTor.Data.Account
{
	/// <summary>
	/// The web API's answer to adding an account.
	/// </summary>
	internal sealed class CreatedAccount
	{
		public string Id { get; set; }
	}
}
