using System;

using Lantevex.QuataTor.Common.Utilities.Logging;

/// <summary>
/// Checks a user name and license key by normalizing both, then decoding and decrypting the key
/// into ten bytes. The first four bytes are matched against a user-name hash and the last six load
/// a time-limited activation record.
/// </summary>
internal sealed class LicenseValidator : LicenseBase
{
    #region Constructors

    public LicenseValidator()
        : base()
    {
    }

    #endregion

    #region Protected Methods

    protected override bool ValidateLicense(string userName, string licenseKey, bool activate)
    {
        userName = userName.ToUpperInvariant().Trim();

        if (userName.Length < 3)
        {
            return false;
        }

        licenseKey = licenseKey.Trim().ToUpperInvariant();

        string validatedUserName = userName;
        string originalKey = licenseKey;

        string key = licenseKey.Replace(StringTable.Get(-715902878), string.Empty);

        // With the separators removed the key must be exactly 20 characters; dropping the first
        // and then the last character leaves 18 for unscrambling.
        if (key.Length != 20)
        {
            return false;
        }

        key = key.Remove(0, 1);
        key = key.Remove(18, 1);
        key = KeyHelpers.Unscramble(key);

        byte[] data;
        try
        {
            data = KeyDecoder.Decode(key);
        }
        catch
        {
            return false;
        }

        try
        {
            data = ByteTransform.Decrypt(data);

            // Short decrypted output is padded to ten bytes, but longer output still fails the
            // length check below.
            if (data.Length < 10)
            {
                data = KeyHelpers.PadToLength(data, 10);
            }
        }
        catch
        {
            return false;
        }

        if (data.Length != 10)
        {
            return false;
        }

        byte[] checksumBytes = new byte[4];
        Array.Copy(data, 0, checksumBytes, 0, 4);

        byte[] keyBytes = new byte[6];
        Array.Copy(data, 4, keyBytes, 0, 6);

        ActivationKey record = null;

        try
        {
            record = ActivationKey.FromBytes(keyBytes);
        }
        catch
        {
            return false;
        }

        // The first four bytes of the decoded key must match the hashed user name
        byte[] userHash = KeyHelpers.HashUserName(userName);
        if (!ChecksumVerifier.Matches(checksumBytes, userHash))
        {
            return false;
        }

        // The user name and record are stored before the lock and clock checks, so they remain set
        // even when those checks return false.
        this.UserName = validatedUserName;

        this.ApplyActivationKey(record);
        if (this.IsTimedLocked())
            return false;

        if (this.HasTimeDiscrepancy())
            return false;

        if (activate)
        {
            try
            {
                // Activation gets the normalized key with separators intact; its failures are only
                // logged and validation still succeeds.
                Activate(validatedUserName, originalKey);
            }
            catch (Exception exc)
            {
                Logger.Error(StringTable.Get(-715906053), exc);
            }
        }

        return true;
    }

    #endregion
}
