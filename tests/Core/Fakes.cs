/*
 * In-memory implementations of the settings and account repositories, used to build
 * SettingsManager and AccountManager without the registry or the web API.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.Settings;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.Account;
using Lantevex.QuataTor.Data.Settings;

namespace Lantevex.QuataTor.Tests.Core
{
    /// <summary>Settings kept in memory, as an empty registry gives them.</summary>
    internal sealed class FakeSettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// Public fields let tests set and inspect the client id, installation date and last saved
        /// task pane settings directly.
        /// </summary>
        public string ClientId;
        /// <summary>
        /// Defaults to now, so trial limits derived from it are those of a fresh installation
        /// unless a test sets another date.
        /// </summary>
        public DateTime InstallationDate = DateTime.UtcNow;
        /// <summary>
        /// Stays null until SaveTaskPaneSettings is called, which lets a test tell whether saving
        /// happened.
        /// </summary>
        public TaskPaneSettings SavedTaskPaneSettings;

        public void UpgradeOldSettings() { }
        public string GetClientId() { return ClientId; }
        public void SetClientId(string clientId) { ClientId = clientId; }
        public bool GetIsConfigSmartResizeVisible() { return false; }
        public bool GetIsCheckForUpdatesVisible() { return false; }
        public bool GetOnlineShapeLibrariesVisible() { return false; }
        public bool GetDownloadShapesVisible() { return false; }
        public bool GetOverwriteProofingLanguage() { return false; }
        public bool GetDisablePreviewCache() { return false; }
        public bool GetDisableDataCache() { return false; }
        public TraceLevel GetLogLevel() { return TraceLevel.Warning; }
        /// <summary>
        /// A new object on each call; only what is passed to SaveTaskPaneSettings is recorded.
        /// </summary>
        public TaskPaneSettings GetTaskPaneSettings() { return new TaskPaneSettings(); }
        public void SaveTaskPaneSettings(TaskPaneSettings taskPaneSettings) { SavedTaskPaneSettings = taskPaneSettings; }
        public KeyValuePair<string, string> GetLicenseDetails() { return new KeyValuePair<string, string>(string.Empty, string.Empty); }
        public void SaveLicenseDetails(string licenseName, string licenseCode) { }
        public DateTime GetInstallationDate() { return InstallationDate; }
        public void SetInstallationDate(DateTime installationDate) { InstallationDate = installationDate; }
    }

    /// <summary>An account whose library list the test sets.</summary>
    internal sealed class FakeAccountRepository : IAccountRepository
    {
        public List<ShapeLibraryItem> Libraries = new List<ShapeLibraryItem>();

        /// <summary>
        /// Fixed credentials, whatever was passed to SetAccountCredentials.
        /// </summary>
        public AccountCredentials GetAccountCredentials() { return new AccountCredentials("ann@example.com", "secret"); }
        public void SetAccountCredentials(AccountCredentials accountCredentials) { }
        /// <summary>
        /// Adding or checking accounts is not supported here and throws.
        /// </summary>
        public IRequest<string> AddAccount(string email, string name, string password) { throw new NotSupportedException(); }
        public IRequest<AccountCheckResult> CheckAccount(string username, string password = null) { throw new NotSupportedException(); }

        public IRequest<IEnumerable<ShapeLibraryItem>> GetShapeLibraries(AccountCredentials accountCredentials)
        {
            // Copies, as the web API returns new objects on every call.
            List<ShapeLibraryItem> items = Libraries.Select(l => new ShapeLibraryItem { Id = l.Id, Name = l.Name }).ToList();
            // The copies are made when GetShapeLibraries is called, not when the request runs, so
            // later changes to Libraries reach only the next call.
            return new Request<IEnumerable<ShapeLibraryItem>>(() => items, null);
        }
    }
}
