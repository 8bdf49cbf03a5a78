/*
 * Carries a license name and code, passed to the base event args, along with a validity flag and
 * license details that any holder of the args can set.
 */
using Lantevex.QuataTor.Common.Model.Licensing;

namespace Lantevex.QuataTor.UI.Licensing
{
	public class LicenseDataValidatingEventArgs : LicenseDataEventArgs
	{
		#region constructors
		public LicenseDataValidatingEventArgs(string licenseName, string licenseCode)
			: base (licenseName, licenseCode)
		{

		}
		#endregion 

		#region private fields
		/// <summary>
		/// False until IsValid is assigned.
		/// </summary>
		private bool _isValid;
		/// <summary>
		/// Null until LicenseDetails is assigned.
		/// </summary>
		private IAppLicenseDetails _licenseDetails;
		#endregion

		#region public members
		public bool IsValid
		{
			get {return _isValid;}
			set {_isValid = value;}
		}  

		public IAppLicenseDetails LicenseDetails
		{
			get { return _licenseDetails; }
			set { _licenseDetails = value; }
		}
		#endregion
	}
}
