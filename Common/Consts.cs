using System;
using System.Diagnostics;
using System.IO;

namespace Lantevex.QuataTor.Common
{
    /// <summary>Application name, folders under the user's application-data folder, log files and web pages.</summary>
    public static class Consts
    {
        public const string AppName = "QuataTor";

        public const string AppVersion = "4.0";

        public const string AppRegistrySubKey = @"Software\Lantevex\QuataTor";

        public const TraceLevel DefaultLogLevel = TraceLevel.Info;

        // Not %APPDATA%\QuataTor: its "Data" subfolder is the old (v3) roaming folder that AppDataMigration moves from.
        private static readonly string AppDataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lantevex", AppName);

        // Made when first named: the account file is written into it.
        public static readonly string DataDirectory = Directory.CreateDirectory(Path.Combine(AppDataDirectory, "Data")).FullName;

        public static readonly string CacheDirectory = Path.Combine(AppDataDirectory, "Cache");

        public static readonly string LocalShapeLibrariesDirectory = Path.Combine(AppDataDirectory, "ShapeLibraries", "Local");

        public static readonly string OnlineShapeLibrariesDirectory = Path.Combine(AppDataDirectory, "ShapeLibraries", "Online");

        public static readonly string DownloadShapeLibrariesDirectory = Path.Combine(AppDataDirectory, "ShapeLibraries", "Download");

        public static readonly string ImportDirectory = Path.Combine(AppDataDirectory, "Import");

        public static readonly string ImportBackupDirectory = Path.Combine(AppDataDirectory, "ImportBackup");

        public static readonly string LogFileDirectory = Path.Combine(AppDataDirectory, "Logs");

        /// <summary>{0}: empty or a ".n" suffix.</summary>
        public const string LogFileFormat = AppName + "{0}.log";

        /// <summary>{0}: the number of an older log file.</summary>
        public const string LogFileCountFormat = AppName + ".{0}.log";

        public static readonly string AccountConfigFileName = Path.Combine(DataDirectory, "Account.xml");

        public const string AccountUrl = "https://www.example.com/account";

        /// <summary>{0}: the e-mail address.</summary>
        public const string LostPasswordUrl = "https://www.example.com/account/lost-password?email={0}";

        public const string BuyLicenseUrl = "https://www.example.com/buy";

        /// <summary>{0}: licence name, {1}: licence code.</summary>
        public const string UpgradeLicenseUrl = "https://www.example.com/upgrade?name={0}&code={1}";

        public const string CheckForUpdatesUrl = "https://www.example.com/updates";
    }
}
