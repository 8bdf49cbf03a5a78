using System;

namespace Lantevex.QuataTor.UI.Licensing
{
	/// <summary>
	/// The licence name and code entered in the licence form.
	/// </summary>
	public class LicenseDataEventArgs : EventArgs
	{
		public LicenseDataEventArgs(string licenseName, string licenseCode)
		{
			LicenseName = licenseName;
			LicenseCode = licenseCode;
		}

		public string LicenseName { get; private set; }

		public string LicenseCode { get; private set; }
	}
}
