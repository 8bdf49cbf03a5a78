/*
 * Decides whether the application is activated from license details parsed out of a name and code
 * pair, which is kept encoded in the settings repository. The stored pair is read and parsed on
 * first access to LicenseDetails. Activation parses a new pair, rejects expired, old or
 * blacklisted licenses, then keeps and saves it, and deactivation clears both. IsActivatedChanged
 * fires only when the computed activation state flips.
 */
using System;
using Lantevex.QuataTor.Common.Model.Licensing;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.Settings;

namespace Lantevex.QuataTor.Core.Licensing
{
	public class AppLicenseManager : IAppLicenseManager
	{
		public AppLicenseManager(ISettingsRepository settingsRepository)
		{
			if (settingsRepository == null)
				throw new ArgumentNullException("settingsRepository");

			_settingsRepository = settingsRepository;
		}

		public AppLicenseManager() : this(new SettingsRepository())
		{
		}

		public event EventHandler IsActivatedChanged;

		public bool IsActivated
		{
			get
			{
				// A license that exists but is expired, old or blacklisted counts as not
				// activated.
				return LicenseDetails != null && !LicenseDetails.IsExpired && !LicenseDetails.IsOld && !LicenseDetails.IsBlacklisted;
			}
		}

		public IAppLicenseDetails LicenseDetails
		{
			get
			{
				// Parsed once; later reads return the cached value, which only SetLicenseDetails
				// replaces.
				if (!_licenseInitialized)
				{
					LoadLicenseDetails();
					_licenseInitialized = true;
				}

				return _licenseDetails;
			}
		}

		private void SetLicenseDetails(IAppLicenseDetails licenseDetails)
		{
			// The same instance means no change and no event; otherwise the event fires only if
			// IsActivated differs before and after, so swapping one valid license for another
			// raises nothing.
			if (ReferenceEquals(licenseDetails, _licenseDetails))
				return;

			// Reading IsActivated triggers the lazy load first, so the old state reflects the
			// stored settings.
			bool oldIsActivated = IsActivated;

			_licenseDetails = licenseDetails;

			if (IsActivated != oldIsActivated)
			{
				OnLicenseStateChanged();
			}
		}

		public bool ActivateFullVersion(string licenseName, string licenseCode, out IAppLicenseDetails licenseDetails)
		{
			if (licenseName == null)
				throw new ArgumentNullException("licenseName");
			if (licenseCode == null)
				throw new ArgumentNullException("licenseCode");

			// A rejected license is still handed back through licenseDetails but is neither kept
			// nor saved.
			licenseDetails = CreateLicense(licenseName, licenseCode);
			if (licenseDetails != null)
			{
				if (licenseDetails.IsExpired)
					return false;
				if (licenseDetails.IsOld)
					return false;
				if (licenseDetails.IsBlacklisted)
					return false;

				SetLicenseDetails(licenseDetails);
				SaveLicenseDetails(licenseName, licenseCode);

				return true;
			}
			else
			{
				return false;
			}
		}

		public void Deactivate()
		{
			if (LicenseDetails != null)
			{
				SetLicenseDetails(null);
				// Deactivation also overwrites the saved pair with empty values.
				SaveLicenseDetails(string.Empty, string.Empty);
			}
		}

		protected void OnLicenseStateChanged()
		{
			var handler = IsActivatedChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private AppLicenseDetails CreateLicense(string name, string code)
		{
		    // Tries KeyParser first and falls back to KeyCodec when it returns null; null from
		    // both means the pair is not a valid license.
		    KeyParser parser = new KeyParser();
            var result = parser.ParseKey(name, code);
            if (result == null)
            {
                parser = new KeyCodec();
                result = parser.ParseKey(name, code);
            }
            return result;
		}

		private void LoadLicenseDetails()
		{
			var details = _settingsRepository.GetLicenseDetails();
			if (!string.IsNullOrEmpty(details.Key) && !string.IsNullOrEmpty(details.Value))
			{
				string licenseName = string.Empty;
				string licenseCode = string.Empty;

				// On a FormatException the error is logged and parsing still runs on whatever was
				// decoded, with empty strings for the rest.
				try
				{
					licenseName = Utils.XorEncrypt(Utils.Base64Decode(details.Key), (byte)13);
					licenseCode = Utils.XorEncrypt(Utils.Base64Decode(details.Value), (byte)13);
				}
				catch (FormatException ex)
				{
					Logger.Error("Invalid license string format", ex);
				}

				_licenseDetails = CreateLicense(licenseName, licenseCode);
			}
			else
			{
				_licenseDetails = null;
			}
		}

		/// <summary>
		/// Normalizes the pair with KeyNormalizer, then applies the XOR and Base64 steps that
		/// LoadLicenseDetails reverses.
		/// </summary>
		private void SaveLicenseDetails(string licenseName, string licenseCode)
		{
			licenseName = KeyNormalizer.xs(licenseName);
			licenseCode = KeyNormalizer.xt(licenseCode);

			licenseName = Utils.Base64Encode(Utils.XorEncrypt(licenseName, (byte)13));
			licenseCode = Utils.Base64Encode(Utils.XorEncrypt(licenseCode, (byte)13));

			_settingsRepository.SaveLicenseDetails(licenseName, licenseCode);
		}

		private bool _licenseInitialized;

		private IAppLicenseDetails _licenseDetails;

		private readonly ISettingsRepository _settingsRepository;
	}
}
