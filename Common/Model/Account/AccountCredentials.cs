/*
 * Holds the online account's user name and password. The property setters and Set replace both
 * values together and raise Changed, while the constructors assign the fields without raising it.
 * Setting Username alone still passes the current password back through Set.
 */
using System;

namespace Lantevex.QuataTor.Common.Model.Account
{
    /// <summary>The user name and password of the online account; every change raises <see cref="Changed"/>.</summary>
    public class AccountCredentials
    {
        private string username;

        private string password;

        public AccountCredentials()
            : this(string.Empty, string.Empty)
        {
        }

        public AccountCredentials(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public event EventHandler Changed;

        public string Username
        {
            get { return username; }
            set { Set(value, password); }
        }

        public string Password
        {
            get { return password; }
            set { Set(username, value); }
        }

        public bool IsEmpty
        {
            // True only when both values are null or empty, so a user name without a password
            // already makes the credentials non-empty.
            get { return string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password); }
        }

        public void Set(string username, string password)
        {
            this.username = username;
            this.password = password;
            // Raised on every call, even when both values are unchanged.
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
