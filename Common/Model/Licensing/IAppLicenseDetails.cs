/*
 * Describes an activated licence: the name and code it was entered with, the fields a licence key
 * carries (edition, version, type, issuer, quantity, creation date and a byte-sized duration), and
 * status flags that follow from them.
 */
using System;

namespace Lantevex.QuataTor.Common.Model.Licensing
{
    /// <summary>What a licence key holds, and what follows from it.</summary>
    public interface IAppLicenseDetails
    {
        string LicenseName { get; }

        string LicenseCode { get; }

        LicensedEdition Edition { get; }

        LicensedVersion Version { get; }

        LicenseType LicenseType { get; }

        int Quantity { get; }

        DateTime CreateDate { get; }

        byte Duration { get; }

        LicenseIssuer Issuer { get; }

        bool IsExpired { get; }

        bool IsOld { get; }

        bool IsBlacklisted { get; }

        bool CanUpgrade { get; }
    }
}
