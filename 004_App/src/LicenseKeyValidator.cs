/*
 * Validates a user name and license key by normalizing both, stripping a looked-up string from the
 * key and unscrambling, decoding and decrypting what remains into ten bytes. The first four bytes
 * must match a checksum against a hash of the user name, and the last six build an activation key
 * applied to the base class. Time-lock and time-discrepancy checks can still reject after that,
 * and persisting is optional.
 */
using System;

internal sealed class LicenseKeyValidator : LicenseBase
{
    public LicenseKeyValidator()
    {
    }

    protected override bool ValidateLicense(string userName, string licenseKey, bool persist)
    {
        userName = userName.ToUpperInvariant().Trim();

        // The name is uppercased and trimmed first, so it must still have at least three
        // characters once surrounding spaces are gone.
        if (userName.Length < 3) return false;

        licenseKey = licenseKey.Trim().ToUpperInvariant();

        string lastName = userName, firstName = licenseKey;

        licenseKey = string.Empty;

        foreach (char ch in firstName)
        {
            licenseKey = licenseKey + ch;
        }

        licenseKey = licenseKey.Replace(StringTable.Get(-715902878), string.Empty);

        if (licenseKey.Length != 20) return false;

        // The key goes from 20 characters to 19 here, and 7 + 11 = 18 is then the last index, so
        // the next removal drops the final character and leaves 18.
        licenseKey = licenseKey.Remove(0, 1);

        licenseKey = licenseKey.Remove(7 + 11, 1);

        licenseKey = KeyHelpers.Unscramble(licenseKey);

        byte[] bytes;

        try
        {
            bytes = KeyDecoder.Decode(licenseKey);
        }
        catch
        {
            return false;
        }

        try
        {
            bytes = ByteTransform.Decrypt(bytes);

            // Shorter results are padded to ten bytes, while longer ones are rejected by the
            // length check below.
            if (bytes.Length < 10)
            {
                bytes = KeyHelpers.PadToLength(bytes, 10);
            }

        }
        catch
        {
            return false;
        }

        if (bytes.Length != 10) return false;

        byte[] bytes2 = new byte[4];
        Array.Copy(bytes, 0, bytes2, 0, 4);

        byte[] trial = new byte[6];
        Array.Copy(bytes, 4, trial, 0, 6);

        ActivationKey decrypted = null;
        try
        {
            decrypted = ActivationKey.FromBytes(trial);
        }
        catch
        {
            return false;
        }

        byte[] password = KeyHelpers.HashUserName(userName);

        if (!ChecksumVerifier.Matches(bytes2, password))
            return false;

        UserName = lastName;
        ApplyActivationKey(decrypted);

        if (IsTimedLocked())
        {
            return false;
        }

        if (HasTimeDiscrepancy())
        {
            return false;
        }

        if (persist)
        {
            try
            {
                // This passes the whole normalized key, before any characters were removed, and a
                // failure is only logged, so validation still returns true.
                Activate(lastName, firstName);
            }
            catch (Exception e2)
            {
                Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringTable.Get(-715906053), e2);
            }
        }

        return true;
    }
}
