using System;
using System.Diagnostics;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.Settings;
using Lantevex.QuataTor.Data.Settings;

namespace Lantevex.QuataTor.Core.Settings
{
	/// <summary>
	/// Provides access to the application settings.
	/// </summary>
	public class SettingsManager : IDisposable
	{
		private readonly ISettingsRepository _settingsRepository;
		private string _clientId;
		/// <summary>
		/// Null fields mean not yet read; each value is loaded from the repository once and then
		/// cached for this instance.
		/// </summary>
		private bool? _overwriteProofingLanguage = null;
		private bool? _disablePreviewCache = null;
		private bool? _disableDataCache = null;
		private TraceLevel? _logLevel = null;
		private TaskPaneSettings _taskPaneSettings;
		private DateTime? _installationDate = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsManager"/> class.
		/// </summary>
		/// <param name="settingsRepository"><see cref="ISettingsRepository"/> instance to use for managing settings.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="settingsRepository" /> is <c>null</c>.</exception>
		public SettingsManager(ISettingsRepository settingsRepository)
		{
			if (settingsRepository == null)
			{
				throw new ArgumentNullException("settingsRepository");
			}

			_settingsRepository = settingsRepository;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsManager"/> class.
		/// </summary>
		public SettingsManager()
			: this(new SettingsRepository())
		{
			// Only the parameterless constructor upgrades old settings; an injected repository is
			// used as given.
			_settingsRepository.UpgradeOldSettings();
		}

		/// <summary>
		/// Gets the client identifier.
		/// </summary>
		public string ClientId
		{
			get
			{
				// A stored identifier is read first, and a new one is generated and saved only
				// when none is stored.
				if (_clientId == null)
				{
					_clientId = _settingsRepository.GetClientId();
				}

				if (_clientId == null)
				{
					_clientId = GenerateClientIdentifier();
					_settingsRepository.SetClientId(_clientId);
				}

				return _clientId;
			}
		}

		/// <summary>
		/// Gets whether text resize configuration option should be visible.
		/// </summary>
		public bool IsConfigSmartVisible
		{
			get { return _settingsRepository.GetIsConfigSmartResizeVisible(); }
		}

		/// <summary>
		/// Gets whether check updates configuration option should be visible.
		/// </summary>
		public bool IsCheckForUpdatesVisible
		{
			get { return _settingsRepository.GetIsCheckForUpdatesVisible(); }
		}

		/// <summary>
		/// Gets whether the whole online shape library feature set should be enabled.
		/// </summary>
		public bool IsOnlineShapeLibraryFeatureEnabled
		{
			get { return _settingsRepository.GetOnlineShapeLibrariesVisible(); }
		}

		/// <summary>
		/// Gets whether download shape library option should be visible.
		/// </summary>
		public bool IsDownloadShapesVisible
		{
			get { return _settingsRepository.GetDownloadShapesVisible(); }
		}

		/// <summary>
		/// Gets a value indicating whether current UI language should be overwritten for correct proofing language loading.
		/// </summary>
		/// <value>Whether current UI language should be overwritten for correct proofing language loading.</value>
		public bool OverwriteProofingLanguage
		{
			get
			{
				if (!_overwriteProofingLanguage.HasValue)
				{
					_overwriteProofingLanguage = _settingsRepository.GetOverwriteProofingLanguage();
				}

				return _overwriteProofingLanguage.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether preview cache should be used at all.
		/// </summary>
		public bool DisablePreviewCache
		{
			get
			{
				if (!_disablePreviewCache.HasValue)
				{
					_disablePreviewCache = _settingsRepository.GetDisablePreviewCache();
				}

				return _disablePreviewCache.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether data cache should be used at all.
		/// </summary>
		public bool DisableDataCache
		{
			get
			{
				if (!_disableDataCache.HasValue)
				{
					_disableDataCache = _settingsRepository.GetDisableDataCache();
				}

				return _disableDataCache.Value;
			}
		}

		/// <summary>
		/// Gets the log level.
		/// </summary>
		public TraceLevel LogLevel
		{
			get
			{
				if (!_logLevel.HasValue)
				{
					_logLevel = _settingsRepository.GetLogLevel();
				}

				return _logLevel.Value;
			}
		}

		/// <summary>
		/// Gets the task pane settings.
		/// </summary>
		public TaskPaneSettings TaskPaneSettings
		{
			get
			{
				if (_taskPaneSettings == null)
				{
					_taskPaneSettings = _settingsRepository.GetTaskPaneSettings();
				}

				return _taskPaneSettings;
			}
		}

		/// <summary>
		/// Gets or sets the date for installation or trial start.
		/// </summary>
		public DateTime InstallationDate
		{
			get
			{
				if (!_installationDate.HasValue)
				{
					_installationDate = _settingsRepository.GetInstallationDate();
				}

				return _installationDate.Value;
			}

			set
			{
				// Comparing with the cached nullable avoids writing the repository when the date
				// is unchanged; before the first read the cache is null, so any value is written.
				if (value == _installationDate)
				{
					return;
				}

				_settingsRepository.SetInstallationDate(value);
				_installationDate = value;
			}
		}

		/// <summary>
		/// Gets the total amount of trial shapes.
		/// </summary>
		public int TrialShapesTotal
		{
			get
			{
				// The trial ends 180 days after the installation date, after which no trial shapes
				// are allowed; the date is compared with UtcNow.
				if (InstallationDate.AddDays(180) < DateTime.UtcNow)
				{
					return 0;
				}

				return 8;
			}
		}

		/// <summary>
		/// Gets the total amount of trial shapes per category.
		/// </summary>
		public int TrialShapesPerCategory
		{
			get
			{
				if (InstallationDate.AddDays(180) < DateTime.UtcNow)
				{
					return 0;
				}

				return 4;
			}
		}

		/// <summary>
		/// Disposes all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			// Task pane settings are saved only if they were read, since changes are made on the
			// cached object.
			if (_taskPaneSettings != null)
			{
				_settingsRepository.SaveTaskPaneSettings(_taskPaneSettings);
			}
		}

		/// <summary>
		/// Generates the client identifier.
		/// </summary>
		/// <returns>Newly generated client identifier without any hyphens.</returns>
		private static string GenerateClientIdentifier()
		{
			// A Guid string such as 8-4-4-4-12 hex digits becomes 32 hex digits without hyphens.
			return Guid.NewGuid().ToString().Replace("-", string.Empty);
		}
	}
}
