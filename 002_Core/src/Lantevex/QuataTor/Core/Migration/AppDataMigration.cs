using System;
using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;

namespace Lantevex.QuataTor.Core.Migration
{
	/// <summary>
	/// Every step logs and swallows its own errors, so migration never throws and always ends with
	/// a final progress report of 1.0.
	/// </summary>
	public static class AppDataMigration
	{
		private static readonly string OldAppDataDirectory = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Consts.AppName);
		private static readonly string OldAppDataDirectoryRoaming = Path.Combine(Path.Combine(Environment.GetFolderPath(
			Environment.SpecialFolder.ApplicationData), Consts.AppName), "Data");
		private static readonly string OldCacheDirectory = Path.Combine(OldAppDataDirectory, "Cache");
		private static readonly string OldLogFilesDirectory = Path.Combine(OldAppDataDirectory, "LogFiles");
		private static readonly string OldBasicSettingsFile = Path.Combine(OldAppDataDirectory, "Settings.xml");
		private static readonly string OldAccountConfigFile = Path.Combine(OldAppDataDirectory, "Account.xml");

		/// <summary>
		/// Migrates old application data directories and contents into the new respective directories.
		/// </summary>
		/// <param name="onProgress"><see cref="ProgressDelegate"/> method to be called with progress updates.</param>
		/// <remarks>
		/// This method has to be called on the UI thread.
		/// </remarks>
		public static void MigrateAppData(ProgressDelegate onProgress = null)
		{
			// A no-op delegate stands in for a missing callback so every later report can call it
			// without a null check.
			onProgress = onProgress ?? (p => { });
			// NaN as the previous value marks the first report; each call returns the value to
			// pass as previous on the next call.
			double lastReportedProgress = onProgress.Invoke(0.0, double.NaN);

			try
			{
				ProgressDelegate onLocalLibraryProgress = null;
				ProgressDelegate onCacheProgress = null;
				ProgressDelegate onDataProgress = null;

				bool hasAppDataDirectory = Directory.Exists(OldAppDataDirectory);
				bool hasAppDataDirectoryRoaming = Directory.Exists(OldAppDataDirectoryRoaming);
				// When both old folders exist each gets half the progress range, so the local part
				// spans 0 to 0.5 and the roaming part 0.5 to 1.
				float weight = hasAppDataDirectory && hasAppDataDirectoryRoaming ? 0.5f : 1f;

				if (hasAppDataDirectory)
				{
					onLocalLibraryProgress = (
						p =>
						{
							// Cache migration fills the first 70% of the local part, so with
							// weight 0.5 an inner 0.5 reports 0.175.
							lastReportedProgress = onProgress.Invoke(p * 0.7f * weight, lastReportedProgress);
						});

					// Move existing cache into local shape library directory
					MigrateCacheData(onLocalLibraryProgress);

					lastReportedProgress = onProgress.Invoke(0.7f * weight, lastReportedProgress);

					MigrateAccountConfig();

					lastReportedProgress = onProgress.Invoke(0.71f * weight, lastReportedProgress);

					onCacheProgress = (
						p =>
						{
							// The second move fills 0.71 to 0.90 of the local part; 0.98 and 0.99
							// below leave a gap for the later single-file steps.
							lastReportedProgress = onProgress.Invoke(
								(0.7099999785423279 + p * 0.1899999976158142) * weight, lastReportedProgress);
						});

					// Move cache files to new directory
					MigrateCacheDirectory(OldCacheDirectory, onCacheProgress);

					lastReportedProgress = onProgress.Invoke(0.98f * weight, lastReportedProgress);

					// This passes the old log files directory, which MigrateLogFileData only handles
					// if it exists.
					MigrateLogFileData(OldLogFilesDirectory);

					lastReportedProgress = onProgress.Invoke(0.99f * weight, lastReportedProgress);

					// The old folder is deleted only when no file at any depth is left, so files
					// that failed to move are kept.
					bool isEmpty = Directory.GetFiles(
						OldAppDataDirectory, "*", SearchOption.AllDirectories).Length == 0;
					if (isEmpty)
					{
						Directory.Delete(OldAppDataDirectory, true);
					}
				}

				if (hasAppDataDirectoryRoaming)
				{
					onDataProgress = (
						p =>
						{
							// This maps the roaming part onto the last weight of the range, for
							// example 0.5 + p * 0.5 when both folders exist.
							lastReportedProgress = onProgress.Invoke(1f - weight + p * weight, lastReportedProgress);
						});

					// Move old data folder and just rename it
					MigrateDataData(onDataProgress);

					// The parent is the old application folder holding Data, and it is removed
					// only when it holds no files at all.
					string parentDirectory = Directory.GetParent(OldAppDataDirectoryRoaming).FullName;
					bool isEmpty = Directory.GetFiles(parentDirectory, "*", SearchOption.AllDirectories).Length == 0;
					if (isEmpty)
					{
						Directory.Delete(parentDirectory, true);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("App data migration error: {0}, {1}", ex, OldAppDataDirectory, Consts.DataDirectory);
			}

			lastReportedProgress = onProgress.Invoke(1.0, lastReportedProgress);
		}

		/// <summary>
		/// Migrates old (v3) local shape library directory and contents into the new (v4) local shape library directory.
		/// </summary>
		/// <param name="onProgress">Optional <see cref="ProgressDelegate" /> method to be called with progress updates.</param>
		/// <remarks>
		/// This method has to be called on the UI thread.
		/// </remarks>
		private static void MigrateCacheData(ProgressDelegate onProgress)
		{
			try
			{
				MigrateData(OldCacheDirectory, Consts.LocalShapeLibrariesDirectory, onProgress);
			}
			catch (Exception ex)
			{
				Logger.Error("Local shape library directory migration error", ex);
			}
		}

		/// <summary>
		/// Migrates the old account configuration file into the new location.
		/// </summary>
		private static void MigrateAccountConfig()
		{
			try
			{
				// An account file already at the new location is replaced by the old one, because
				// the old file is moved over it.
				if (File.Exists(OldAccountConfigFile))
				{
					string directory = Path.GetDirectoryName(Consts.AccountConfigFileName);
					if (!Directory.Exists(directory))
						Directory.CreateDirectory(directory);
					else if (File.Exists(Consts.AccountConfigFileName))
						File.Delete(Consts.AccountConfigFileName);

					File.Move(OldAccountConfigFile, Consts.AccountConfigFileName);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Account configuration file migration error", ex);
			}
		}

		/// <summary>
		/// Migrates old (v3) cache directory and contents into the new (v4) cache directory.
		/// </summary>
		/// <param name="oldCacheDirectory">Path of the old (v3) cache directory.</param>
		/// <param name="onProgress">Optional <see cref="ProgressDelegate" /> method to be called with progress updates.</param>
		/// <remarks>
		/// This method has to be called on the UI thread.
		/// </remarks>
		private static void MigrateCacheDirectory(string oldCacheDirectory, ProgressDelegate onProgress)
		{
			try
			{
				MigrateData(oldCacheDirectory, Consts.CacheDirectory, onProgress);
			}
			catch (Exception ex)
			{
				Logger.Error("Cache directory migration error", ex);
			}
		}

		/// <summary>
		/// Cleans up the old (v3) log file directory and moves its log files into the new log file directory.
		/// </summary>
		/// <param name="oldLogFileDirectory">Path of the old (v3) log file directory.</param>
		private static void MigrateLogFileData(string oldLogFileDirectory)
		{
			try
			{
				if (Directory.Exists(oldLogFileDirectory))
				{
					// 1. Remove files that are forbidden now in log file directory
					string path = Path.Combine(oldLogFileDirectory, "MainLog.txt");
					if (File.Exists(path))
						File.Delete(path);
					path = Path.Combine(oldLogFileDirectory, "Account.config");
					if (File.Exists(path))
						File.Delete(path);

					// 2. Move old error and debug log files to the new log file directory
					path = Path.Combine(oldLogFileDirectory, "Error.log");
					string newPath = Path.Combine(Consts.LogFileDirectory, Path.GetFileName(path));
					if (File.Exists(path))
					{
						if (!File.Exists(newPath))
							File.Move(path, newPath);
						else
							File.Delete(path);
					}
					path = Path.Combine(oldLogFileDirectory, "Debug.log");
					newPath = Path.Combine(Consts.LogFileDirectory, Path.GetFileName(path));
					if (File.Exists(path))
					{
						if (!File.Exists(newPath))
							File.Move(path, newPath);
						else
							File.Delete(path);
					}

					// 3. Increment log file count to maintain only 5 logs at any given time
					int newCount = 1;
					// Respect existing logs
					while (newCount < 5 &&
						   File.Exists(Path.Combine(Consts.LogFileDirectory, string.Format(Consts.LogFileCountFormat, newCount))))
						newCount++;

					// newCount keeps rising alongside count, so old logs fill the numbered slots
					// after existing ones and any beyond slot 4 are deleted.
					for (int count = 0; count < 5; newCount++, count++)
					{
						// Count 0 gives the base log name and counts 1 to 4 give suffixes ".1" to
						// ".4".
						path = Path.Combine(oldLogFileDirectory, string.Format(Consts.LogFileFormat, count > 0 ? string.Format(".{0}", count) : string.Empty));
						if (!File.Exists(path))
							continue;

						if (newCount < 5)
						{
							newPath = Path.Combine(Consts.LogFileDirectory, string.Format(Consts.LogFileCountFormat, newCount));

							Logger.Info("Moving '{0}' to '{1}'...", path, newPath);
							try
							{
								// A failed move is logged and the loop continues with the next
								// file.
								File.Move(path, newPath);
							}
							catch (Exception ex)
							{
								Logger.Error("Local data file '{0}' migration to '{1}' error", ex, path, newPath);
							}
						}
						// Delete old rest files over 5
						else
						{
							try
							{
								File.Delete(path);
							}
							catch (Exception ex)
							{
								Logger.Error("Local log data file '{0}' deletion error", ex, path);
							}
						}
					}

					// Remove if empty
					bool hasFiles = Directory.GetFiles(oldLogFileDirectory, "*", SearchOption.AllDirectories).Length > 0;
					if (!hasFiles)
					{
						Directory.Delete(oldLogFileDirectory, true);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Local log data directory migration error", ex);
			}
		}

		/// <summary>
		/// Migrates the old (v3) roaming data directory and contents into the new data directory.
		/// </summary>
		/// <param name="onProgress">Optional <see cref="ProgressDelegate" /> method to be called with progress updates.</param>
		/// <remarks>
		/// This method has to be called on the UI thread.
		/// </remarks>
		private static void MigrateDataData(ProgressDelegate onProgress)
		{
			try
			{
				MigrateData(OldAppDataDirectoryRoaming, Consts.DataDirectory, onProgress);
			}
			catch (Exception ex)
			{
				Logger.Error("Local data directory migration error", ex);
			}
		}

		/// <summary>
		/// Migrates a directory and contents into another directory.
		/// </summary>
		/// <param name="oldDirectory">Source directory to migrate.</param>
		/// <param name="newDirectory">Target directory to migrate to.</param>
		/// <param name="onProgress">Optional <see cref="ProgressDelegate"/> method to be called with progress updates.</param>
		/// <remarks>
		/// This method has to be called on the UI thread.
		/// </remarks>
		private static void MigrateData(string oldDirectory, string newDirectory, ProgressDelegate onProgress)
		{
			onProgress = onProgress ?? (p => { });
			double lastReportedProgress = onProgress.Invoke(0.0, double.NaN);

			// A missing source directory still reports 0 and 1.0, so callers see a complete run.
			if (Directory.Exists(oldDirectory))
			{
				string[] allFiles = Directory.GetFiles(oldDirectory, "*", SearchOption.AllDirectories);
				// Listing the files takes the first 2% of progress and moving them the remaining
				// 98%; with 4 files, the second reports 0.02 + 0.5 * 0.98 = 0.51.
				lastReportedProgress = onProgress.Invoke(0.02f, lastReportedProgress);

				for (int i = 0; i < allFiles.Length; i++)
				{
					string oldFilePath = allFiles[i];
					// The relative path is kept by cutting the source path and its separator, so
					// subfolders are recreated under the target.
					string newFilePath = Path.Combine(newDirectory, oldFilePath.Remove(0, oldDirectory.Length + 1));
					Logger.Info("Moving '{0}' to '{1}'...", oldFilePath, newFilePath);
					try
					{
						string parentDirectory = Path.GetDirectoryName(newFilePath);
						// A target file is deleted only when its folder already existed; a new
						// folder cannot hold it.
						if (!Directory.Exists(parentDirectory))
							Directory.CreateDirectory(parentDirectory);
						else if (File.Exists(newFilePath))
							File.Delete(newFilePath);

						// Each file is moved in its own try, so one failure does not stop the
						// others and the file stays in the old folder.
						File.Move(oldFilePath, newFilePath);
					}
					catch (Exception ex)
					{
						Logger.Error("Local data file '{0}' migration to '{1}' error", ex, oldFilePath, newFilePath);
					}

					lastReportedProgress = onProgress.Invoke(0.02f + (float)(i + 1) / allFiles.Length * 0.98f, lastReportedProgress);
				}
			}

			lastReportedProgress = onProgress.Invoke(1.0, lastReportedProgress);
		}
	}
}
