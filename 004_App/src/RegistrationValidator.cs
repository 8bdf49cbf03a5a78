/*
 * Validates a user name and license key pair and, on success, records the name and the key's
 * activation data on the base class. The key is normalized, cut down to 18 characters, unscrambled
 * and decoded into bytes, then decrypted into 10 bytes. The first 4 of those bytes must match a
 * hash of the user name, and the last 6 become the ActivationKey. Each failed step, including
 * exceptions from decoding, returns false. After the key is applied, lock and time checks can
 * still reject it, and when t is set the pair is also activated.
 */
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------
internal sealed class RegistrationValidator : LicenseBase
{
    //----------------------------------------------------------------------
    public RegistrationValidator ()
    {
    }

    //----------------------------------------------------------------------
    protected override bool ValidateLicense (
        string                                                     e, 
        string                                                     m,
        bool                                                       t)    
    {
        string                                                     userName;
        string                                                     licenseKey;
        byte[]                                                     keyBytes;
        byte[]                                                     checksum;
        byte[]                                                     payload;
        ActivationKey                                              activationKey;
        byte[]                                                     userHash;

        // The name is uppercased and then trimmed before the length check, so " ab " becomes "AB",
        // which has 2 characters and is rejected.
        e                                                          = e.ToUpperInvariant ().Trim ();
        if (e.Length                                               < 3)
        {
            return                                                 false;
        }

        m                                                          = m.Trim ().ToUpperInvariant ();
        userName                                                   = e;
        licenseKey                                                 = m;

        // licenseKey keeps the normalized key before this removal, and Activate receives it in
        // that form, while m continues as the stripped copy.
        m                                                          = licenseKey.Replace (StringTable.sc (-715902878), 
            string.Empty);
        if (m.Length                                               != 20)
        {
            return                                                 false;
        }

        // After the first character is removed, the length is 19, so index 18 is the last
        // character. A 20-character key therefore reaches Unscramble as its 18 inner characters.
        m                                                          = m.Remove (0, 1);
        m                                                          = m.Remove (18, 1);
        m                                                          = KeyHelpers.Unscramble (m);

        try
        {
            keyBytes                                               = KeyDecoder.Decode (m);
        }
        catch
        {
            return                                                 false;
        }

        try
        {
            keyBytes                                               = ByteTransform.Decrypt (keyBytes);
            // Shorter decoded results are passed through PadToLength with a length of 10; any other length
            // is rejected below.
            if (keyBytes.Length                                    < 10)
            {
                keyBytes                                           = KeyHelpers.PadToLength (keyBytes, 10);
            }
        }
        catch
        {
            return                                                 false;
        }

        // This check rejects decrypted results longer than 10 bytes, and also any padded result
        // that does not come out at exactly 10.
        if (keyBytes.Length                                        != 10)
        {
            return                                                 false;
        }

        // Bytes 0 to 3 form the checksum and bytes 4 to 9 form the payload.
        checksum                                                   = new byte[4];
        System.Array.Copy (keyBytes, 0, checksum, 0, 4);
        payload                                                    = new byte[6];
        System.Array.Copy (keyBytes, 4, payload, 0, 6);

        try
        {
            activationKey                                          = ActivationKey.FromBytes (payload);
        }
        catch
        {
            return                                                 false;
        }

        // e equals userName here, uppercased and trimmed, so names that differ only in case or
        // surrounding spaces hash the same.
        userHash                                                   = KeyHelpers.HashUserName (e);
        if (!ChecksumVerifier.Matches (checksum, userHash))
        {
            return                                                 false;
        }

        // The name and activation key are stored before IsTimedLocked and HasTimeDiscrepancy are
        // called.
        UserName                                                         = userName;
        ApplyActivationKey (                                                        activationKey);
        if (IsTimedLocked ())
        {
            return                                                 false;
        }
        if (HasTimeDiscrepancy ())
        {
            return                                                 false;
        }

        // An exception from Activate is only logged, so the method still returns true.
        if (t)
        {
            try
            {
                Activate (userName, licenseKey);
            }
            catch (Exception ex)
            {
                Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error 
                    (StringTable.sc (-715906053), ex);
            }              
        }
        return                                                     true;
    }
}
