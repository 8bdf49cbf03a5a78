namespace Lantevex.QuataTor.Common.Model.Account
{
    /// <summary>The web API's answer to an account check.</summary>
    public class AccountCheckResult
    {
        public bool Exists { get; set; }

        public bool PasswordMatch { get; set; }
    }
}
