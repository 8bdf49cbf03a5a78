/*
 * Reads and writes the add-in's per-user settings as named values under one registry subkey
 * (Consts.AppRegistrySubKey), mostly in HKEY_CURRENT_USER. Getters open the key read-only and fall
 * back to a fixed default when the key or value is missing. Setters use CreateSubKey, so they also
 * work on a first run when nothing has been stored yet. Three visibility flags are also read from
 * HKEY_LOCAL_MACHINE, where a false value hides the feature whatever the user chose. Every method
 * catches all exceptions and logs them, so registry problems show up as defaults or lost writes,
 * never as thrown errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.Settings;
using Lantevex.QuataTor.Common.Utilities.Logging;

namespace Lantevex.QuataTor.Data.Settings
{
    /// <summary>
    /// Has no fields; each call opens and disposes its own RegistryKey, so calls share no in-memory
    /// state and see the registry's current contents.
    /// </summary>
    public class SettingsRepository : ISettingsRepository
    {
        #region ISettingsRepository

        /// <summary>
        /// Renames and prunes values left by an older layout. It opens the key writable because it
        /// both sets and deletes values. Running it again changes nothing further.
        /// </summary>
        public void UpgradeOldSettings()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey, true))
                {
                    if (key != null)
                    {
                        // upgrade the serial number to the new name
                        var registrationCodeString = (string)key.GetValue("RegistrationCodeString", null);
                        // The legacy value is copied only when no LicenseCode exists yet, so a
                        // newer code is never overwritten. If LicenseCode is already set,
                        // RegistrationCodeString is left in place rather than deleted.
                        if (registrationCodeString != null && key.GetValue("LicenseCode", null) == null)
                        {
                            key.SetValue("LicenseCode", registrationCodeString);
                            key.DeleteValue("RegistrationCodeString", false);
                        }

                        // DeleteValue with throwOnMissingValue false is a no-op for an absent
                        // value, so these deletions run every time without checking first.
                        key.DeleteValue("RegistrationDate", false);
                        key.DeleteValue("ProductType", false);
                        key.DeleteValue("LicenseType", false);
                        key.DeleteValue("RegUserName", false);
                    }
                    else
                    {
                        // Verbose rather than Error: a missing key is the normal state before
                        // anything has been saved.
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not upgrade old settings in registry", ex);
            }
        }

        /// <summary>
        /// Returns null when the key or value is absent. It also returns null when the stored value
        /// is not a string, because the cast then throws and the catch falls through to the final
        /// return.
        /// </summary>
        public string GetClientId()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        return (string)key.GetValue("ClientId", null);
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve ClientId from registry", ex);
            }
            return null;
        }

        /// <summary>
        /// RegistryKey.SetValue throws for a null value, so passing null is logged as an error and
        /// stores nothing. It does not clear an existing ClientId.
        /// </summary>
        public void SetClientId(string clientId)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        key.SetValue("ClientId", clientId);
                    }
                    else
                    {
                        Logger.Error("Could not create key for client id: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not store ClientId in registry", ex);
            }
        }

        /// <summary>
        /// The web API's base address, so a run can point it at a server of its own. Null when
        /// the value is not set.
        /// </summary>
        public string GetWebApiUrl()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // As with ClientId, a non-string value makes the cast throw, and the
                        // method logs it and returns null.
                        return (string)key.GetValue("WebApiUrl", null);
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve WebApiUrl from registry", ex);
            }
            return null;
        }

        /// <summary>
        /// Convert.ToBoolean accepts a DWORD (nonzero is true) or the strings "True"/"False". Other
        /// text throws, and the catch turns that into the false default.
        /// </summary>
        public bool GetIsConfigSmartResizeVisible()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        return Convert.ToBoolean(key.GetValue("IsConfigSmartResizeVisible", false));
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve IsConfigSmartResizeVisible from registry", ex);
            }
            return false;
        }

        /// <summary>
        /// Combines two hives: the user value is read first, and the machine value is read only if
        /// the user value left the flag on. So a 0 in either hive hides the feature. For example,
        /// HKCU 1 with HKLM 0 gives false; HKCU 0 gives false without reading HKLM; no value in
        /// either gives true.
        /// </summary>
        public bool GetIsCheckForUpdatesVisible()
        {
            var isVisible = true;

            try
            {
                // first check if there's a user specific setting
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        isVisible = Convert.ToBoolean(key.GetValue("IsCheckForUpdatesVisible", true));
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }

                // then this should overwrite what's found in user settings
                if (isVisible)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(Consts.AppRegistrySubKey))
                    {
                        if (key != null)
                        {
                            isVisible = Convert.ToBoolean(key.GetValue("IsCheckForUpdatesVisible", true));
                        }
                        else
                        {
                            Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve IsCheckForUpdatesVisible from registry", ex);
            }

            return isVisible;
        }

        /// <summary>
        /// Uses the same user-then-machine rule as GetIsCheckForUpdatesVisible, with the value name
        /// IsOnlineShapeLibrariesVisible: a false in either hive wins, and true is the default when
        /// neither hive sets it.
        /// </summary>
        public bool GetOnlineShapeLibrariesVisible()
        {
            var isVisible = true;

            try
            {
                // first check if there's a user specific setting
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        isVisible = Convert.ToBoolean(key.GetValue("IsOnlineShapeLibrariesVisible", true));
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }

                // then this should overwrite what's found in user settings
                if (isVisible)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(Consts.AppRegistrySubKey))
                    {
                        if (key != null)
                        {
                            isVisible = Convert.ToBoolean(key.GetValue("IsOnlineShapeLibrariesVisible", true));
                        }
                        else
                        {
                            Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve IsOnlineShapeLibrariesVisible from registry", ex);
            }

            return isVisible;
        }

        /// <summary>
        /// Uses the same two-hive rule with the value name DownloadShapes, even though the method
        /// name suggests a visibility flag.
        /// </summary>
        public bool GetDownloadShapesVisible()
        {
            var isVisible = true;

            try
            {
                // first check if there's a user specific setting
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        isVisible = Convert.ToBoolean(key.GetValue("DownloadShapes", true));
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }

                // then this should overwrite what's found in user settings
                if (isVisible)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(Consts.AppRegistrySubKey))
                    {
                        if (key != null)
                        {
                            isVisible = Convert.ToBoolean(key.GetValue("DownloadShapes", true));
                        }
                        else
                        {
                            Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve DownloadShapes from registry", ex);
            }

            return isVisible;
        }

        /// <summary>
        /// The method is named Overwrite, but the stored value is named OverrideProofingLanguage. A
        /// missing key or value reads as false.
        /// </summary>
        public bool GetOverwriteProofingLanguage()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        return Convert.ToBoolean(key.GetValue("OverrideProofingLanguage", false));
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve OverrideProofingLanguage from registry", ex);
            }
            return false;
        }

        /// <summary>
        /// Only the per-user hive is consulted. Unset means the preview cache stays enabled.
        /// </summary>
        public bool GetDisablePreviewCache()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        return Convert.ToBoolean(key.GetValue("DisablePreviewCache", false));
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve DisablePreviewCache from registry", ex);
            }
            return false;
        }

        /// <summary>
        /// Same pattern as GetDisablePreviewCache, for the DisableDataCache value.
        /// </summary>
        public bool GetDisableDataCache()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        return Convert.ToBoolean(key.GetValue("DisableDataCache", false));
                    }
                    Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve DisableDataCache from registry", ex);
            }
            return false;
        }

        /// <summary>
        /// Starts from Consts.DefaultLogLevel and keeps it unless a readable value is found. For
        /// example, a DWORD 4 becomes TraceLevel.Verbose.
        /// </summary>
        public TraceLevel GetLogLevel()
        {
            var logLevel = Consts.DefaultLogLevel;

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // The unboxing cast requires a DWORD. A string value throws
                        // InvalidCastException, which the outer catch logs while the default is
                        // returned.
                        var logLevelInt = (int)key.GetValue("LogLevel", (int)logLevel);
                        try
                        {
                            logLevel = (TraceLevel)logLevelInt;
                        }
                        catch (Exception)
                        {
                            Logger.Error("Invalid log level configuration");
                        }
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve LogLevel from registry", ex);
            }
            return logLevel;
        }

        /// <summary>
        /// Starts from a new TaskPaneSettings and overwrites its properties in order. If a read
        /// throws partway, properties already assigned keep the stored values and the rest keep
        /// whatever the constructor set.
        /// </summary>
        public TaskPaneSettings GetTaskPaneSettings()
        {
            var taskPaneSettings = new TaskPaneSettings();

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // Defaults are ints (1) because SaveTaskPaneSettings stores booleans as
                        // 0/1 DWORDs.
                        taskPaneSettings.Visible = Convert.ToBoolean(key.GetValue("Visible", 1));
                        // Clamps the stored size into 50..1500 before use. For example, 2000 reads
                        // as 1500, 10 reads as 50, and a missing value gives 350.
                        taskPaneSettings.Width = Math.Max(Math.Min(Convert.ToInt32(key.GetValue("Width", 350)), 1500), 50);
                        taskPaneSettings.Height = Math.Max(Math.Min(Convert.ToInt32(key.GetValue("Height", 300)), 1500), 50);
                        // The boxed registry value is cast straight to the enum, so a stored value
                        // of another type (such as a string) throws and falls to the outer catch.
                        taskPaneSettings.DockPosition = (TaskPaneDockPosition)key.GetValue("DockPosition", (int)TaskPaneDockPosition.WindowRight);
                        taskPaneSettings.DownloadPanelExpanded = Convert.ToBoolean(key.GetValue("DownloadPanelExpanded", 1));
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve TaskPaneSettings from registry", ex);
            }

            return taskPaneSettings;
        }

        /// <summary>
        /// Writes all five properties as DWORDs so GetTaskPaneSettings can read them back. Width
        /// and height are stored unclamped; the range is applied only on read.
        /// </summary>
        public void SaveTaskPaneSettings(TaskPaneSettings taskPaneSettings)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // Booleans become 1/0 here, which Convert.ToBoolean maps back to
                        // true/false on read.
                        key.SetValue("Visible", Convert.ToInt32(taskPaneSettings.Visible));
                        key.SetValue("Width", taskPaneSettings.Width);
                        key.SetValue("Height", taskPaneSettings.Height);
                        key.SetValue("DockPosition", (int)taskPaneSettings.DockPosition);
                        key.SetValue("DownloadPanelExpanded", Convert.ToInt32(taskPaneSettings.DownloadPanelExpanded));
                    }
                    else
                    {
                        Logger.Error("Could not create key for task pane settings: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not store TaskPaneSettings in registry", ex);
            }
        }

        /// <summary>
        /// The pair's Key is read from the LicenseCode value and its Value from LicenseKey. These
        /// are the same names SaveLicenseDetails writes and UpgradeOldSettings migrates into. Both
        /// halves are empty strings, never null, when the key or a value is missing or the read
        /// fails.
        /// </summary>
        public KeyValuePair<string, string> GetLicenseDetails()
        {
            var licenseName = string.Empty;
            var licenseCode = string.Empty;

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        licenseName = (string)key.GetValue("LicenseCode", string.Empty);
                        licenseCode = (string)key.GetValue("LicenseKey", string.Empty);
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve license details from registry", ex);
            }

            return new KeyValuePair<string, string>(licenseName, licenseCode);
        }

        /// <summary>
        /// The mirror of GetLicenseDetails: licenseName goes to LicenseCode and licenseCode goes to
        /// LicenseKey.
        /// </summary>
        public void SaveLicenseDetails(string licenseName, string licenseCode)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // A null or empty argument deletes the value instead of storing an empty
                        // string. A later GetLicenseDetails still reports it as empty, through its
                        // default.
                        if (string.IsNullOrEmpty(licenseName))
                        {
                            key.DeleteValue("LicenseCode", false);
                        }
                        else
                        {
                            key.SetValue("LicenseCode", licenseName);
                        }

                        if (string.IsNullOrEmpty(licenseCode))
                        {
                            key.DeleteValue("LicenseKey", false);
                        }
                        else
                        {
                            key.SetValue("LicenseKey", licenseCode);
                        }
                    }
                    else
                    {
                        Logger.Error("Could not create key for license details: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not store license details in registry", ex);
            }
        }

        /// <summary>
        /// Expects the text written by SetInstallationDate in the "u" pattern, such as 2020-01-02
        /// 03:04:05Z. A missing or empty value, text that does not match, or a non-string value all
        /// end at the final return.
        /// </summary>
        public DateTime GetInstallationDate()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        var installationDateString = (string)key.GetValue("InstallationDate", string.Empty);
                        if (!string.IsNullOrEmpty(installationDateString))
                        {
                            return DateTime.ParseExact(installationDateString, "u", CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        Logger.Verbose("Registry key not found: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve installation date from registry", ex);
            }
            // The fallback is the current UTC time and is not stored, so repeated calls on an
            // unset date return different values.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Stores the date as invariant-culture text in the "u" pattern, so GetInstallationDate can
        /// parse it exactly.
        /// </summary>
        public void SetInstallationDate(DateTime installationDate)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
                {
                    if (key != null)
                    {
                        // The "u" pattern formats the value as given and appends Z without
                        // converting time zones, so the stored text is only UTC if the caller
                        // passes a UTC time.
                        key.SetValue("InstallationDate", installationDate.ToString("u", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Logger.Error("Could not create key for installation date: {0}", Consts.AppRegistrySubKey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not store installation date in registry", ex);
            }
        }

        #endregion
    }
}
