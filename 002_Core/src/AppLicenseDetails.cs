/*
 * Holds the fields of one application license and works out its status from them. The constructor
 * sets defaults, and after that the fields change only through the internal setters, two of which
 * check ranges. IsExpired, IsOld and CanUpgrade are recomputed from the current fields on every
 * read. IsBlacklisted is looked up once and then cached.
 */
using System;
using System.Text;
using Lantevex.QuataTor.Common.Model.Licensing;

internal sealed class AppLicenseDetails : IAppLicenseDetails
{

   #region Constructors

   /// <summary>
   /// The defaults are a perpetual license (Duration 127) for one user, created today at UTC
   /// midnight.
   /// </summary>
   internal AppLicenseDetails() { Edition = LicensedEdition.Standard; Version = LicensedVersion.v20; LicenseType = LicenseType.Normal; Quantity = 1; CreateDate = DateTime.UtcNow.Date; Duration = 127; Issuer = LicenseIssuer.Program; }

   #endregion
   #region Properties

   public string LicenseName { get; private set; }
   internal void SetLicenseName(string value) { this.LicenseName = value; }

   public string LicenseCode { get; private set; }
   internal void SetLicenseCode(string value) { this.LicenseCode = value; }

   public LicensedEdition Edition { get; private set; }
   internal void SetEdition(LicensedEdition value) { this.Edition = value; }

   public LicensedVersion Version { get; private set; }
   internal void SetVersion(LicensedVersion value) { this.Version = value; }

   public LicenseType LicenseType { get; private set; }
   internal void SetLicenseType(LicenseType value) { this.LicenseType = value; }

   public int Quantity { get; private set; }
   internal void SetQuantity(int value)
   {
      // Accepts 0 to 4095 inclusive.
      if (value < 0 || value > 4095) throw new ArgumentOutOfRangeException("value");
      this.Quantity = value;
   }

   public DateTime CreateDate { get; private set; }
   internal void SetCreateDate(DateTime value) { this.CreateDate = value; }

   public byte Duration { get; private set; }
   internal void SetDuration(byte value)
   {
      // Accepts 0 to 127, where 127 means perpetual.
      if (value > 127) throw new ArgumentOutOfRangeException("value");
      this.Duration = value;
   }

   public LicenseIssuer Issuer { get; private set; }
   internal void SetIssuer(LicenseIssuer value) { this.Issuer = value; }

   public bool IsExpired
   {
      get
      {
         if (this.Duration >= 127) return false;  // Perpetual.

         var today = DateTime.UtcNow.Date;
         // Both dates are midnights, so this is a whole number of days. For example, a license
         // created 10 days ago with Duration 7 gives 10 > 7, which is expired. On day 7 itself the
         // license is still valid. A CreateDate in the future gives a negative count, which is
         // never expired.
         var daysSinceCreation = (int)today.Subtract(this.CreateDate.Date).TotalDays;

         return (daysSinceCreation > this.Duration);
      }
   }

   public bool IsOld
   {
      get
      {
         // This comparison uses CreateDate including its time, against midnight of the cutoff day.
         if (this.Version == LicensedVersion.v10 && this.CreateDate >= new DateTime(2014, 9, 30))
         {
            return false; // Exception for v1.0 licenses created _after_ the v2.0 release (these are repaired v1.0 licenses).
         }

         // This relies on the LicensedVersion values being ordered by release.
         return (this.Version < LicensedVersion.v20);
      }
   }

   /// <summary>
   /// The cache is not cleared by SetLicenseName or SetLicenseCode, so set both before the first
   /// read.
   /// </summary>
   public bool IsBlacklisted { get { if (!this._isBlacklisted.HasValue) this._isBlacklisted = LicenseBlacklist.IsBlacklisted(this.LicenseName, this.LicenseCode); return this._isBlacklisted.Value; } }
   private bool? _isBlacklisted = null;

   public bool CanUpgrade
   {
      get
      {
         // Only perpetual licenses that are also old can upgrade.
         return this.IsOld && this.Duration == 127;
      }
   }

   #endregion
   #region Methods

   public override string ToString()
   {
      var sb = new StringBuilder();

      sb.AppendLine(string.Format("     Edition: {0}", this.Edition));
      sb.AppendLine(string.Format("     Version: {0}", this.Version));
      sb.AppendLine(string.Format("Licence type: {0}", this.LicenseType));
      sb.AppendLine(string.Format("    Quantity: {0}", this.Quantity));
      sb.AppendLine(string.Format(" Create date: {0}", this.CreateDate));
      sb.AppendLine(string.Format("    Duration: {0}", this.Duration));
      // The labels are padded so the colons line up. The last line has no trailing newline.
      sb.Append    (string.Format("      Issuer: {0}", this.Issuer));

      return sb.ToString();
   }

   #endregion
}
