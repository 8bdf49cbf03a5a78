/*
 * Reads and writes this installation's settings: the client id, flags for which features show or
 * are disabled, the log level, task pane settings, license details and the installation date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lantevex.QuataTor.Common.Model.Settings;

namespace Lantevex.QuataTor.Data.Settings
{
    public interface ISettingsRepository
    {
        void UpgradeOldSettings();
        /// <summary>
        /// The client id is the value CreateAccountRepository and CreateShapeLibraryRepository
        /// take.
        /// </summary>
        string GetClientId();
        void SetClientId(string clientId);
        bool GetIsConfigSmartResizeVisible();
        bool GetIsCheckForUpdatesVisible();
        bool GetOnlineShapeLibrariesVisible();
        bool GetDownloadShapesVisible();
        bool GetOverwriteProofingLanguage();
        bool GetDisablePreviewCache();
        bool GetDisableDataCache();
        TraceLevel GetLogLevel();
        TaskPaneSettings GetTaskPaneSettings();
        void SaveTaskPaneSettings(TaskPaneSettings taskPaneSettings);
        KeyValuePair<string, string> GetLicenseDetails();
        void SaveLicenseDetails(string licenseName, string licenseCode);
        DateTime GetInstallationDate();
        void SetInstallationDate(DateTime installationDate);
    }
}
