/*
 * Validates a license key against a company name and, when it passes, turns it into an
 * AppLicenseDetails. ParseKey cleans both inputs and checks the key's length, its leading 'P' and
 * a check character. It then base32-decodes the rest, XORs it with the company bytes and
 * block-decrypts it to exactly 10 bytes. The first 4 bytes must equal the company's CRC, and the
 * last 6 are handed to CreateFromBytes. Any failed step returns null, and Decrypt,
 * CheckSpecialCharacter and CreateFromBytes are virtual so subclasses can replace those steps.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

internal class KeyParser : KeyNormalizer
{
    public AppLicenseDetails ParseKey(string company, string signature)
    {
        company = CleanName(company);
        signature = CleanSignature(signature);

        // The cleaned key is kept before characters are stripped, so the returned details carry
        // the full cleaned key rather than the decoded payload.
        string verifiableSignature = signature;

        if (company.Length < 3)
        {
            return null;
        }

        // Every occurrence of the first character in SpecialSignatureCharList is removed before
        // the length check, so a key must have exactly 20 other characters.
        signature = signature.Replace(Checksum.SpecialSignatureCharList[0].ToString(), string.Empty);
        if (signature.Length != 20)
        {
            return null;
        }

        if (signature[0] != 'P')
        {
            return null;
        }

        // After dropping the 'P', 19 characters remain: 18 payload characters and a check
        // character at index 18.
        signature = signature.Remove(0, 1);

        if (!CheckSpecialCharacter(signature))
        {
            return null;
        }

        // The verified check character is dropped, leaving the 18 payload characters for
        // replacement and base32 decoding.
        signature = signature.Remove(18, 1);
        signature = ConstructSignaturePostReplacement(signature);

        byte[] signatureBytes;
        try
        {
            signatureBytes = Base32Codec.DecodeBase32(signature);
        }
        catch
        {
            return null;
        }

        // The XOR with the company bytes comes before block decryption, so a key only decrypts to
        // the expected CRC for the company it was made for.
        signatureBytes = Decrypt(signatureBytes, company);

        try
        {
            signatureBytes = BlockCipher.Decrypt(signatureBytes, GetKey());

            // Shorter results are left-padded with zero bytes to 10, while longer ones pass
            // through unchanged and are rejected by the length check below.
            if (signatureBytes.Length < 10)
            {
                signatureBytes = AlignBytesToSixteenByteBlock(signatureBytes, 10);
            }
        }
        catch
        {
            return null;
        }

        if (signatureBytes.Length != 10)
        {
            return null;
        }

        // Bytes 0 to 3 must match the company's CRC, or the key is rejected.
        byte[] crc = new byte[4];
        Array.Copy(signatureBytes, 0, crc, 0, 4);
        
        byte[] expectedCRC = GetCRC(company);

        if (!CompareByteArray(crc, expectedCRC))
        {
            return null;
        }

        // Bytes 4 to 9 carry the license data that CreateFromBytes decodes.
        byte[] publicIdBytes = new byte[6];
        Array.Copy(signatureBytes, 4, publicIdBytes, 0, 6);

        AppLicenseDetails info = null;
        // If CreateFromBytes throws, the exception is swallowed and info stays null, so the caller
        // gets the same null as for any other rejection.
        try
        {
            info = CreateFromBytes(publicIdBytes);
            info.SetLicenseName(company);
            info.SetLicenseCode(verifiableSignature);
        }
        catch
        {

        }
        
        return info;
    }

    protected virtual byte[] Decrypt(byte[] signatureBytes, string company)
    {
        return BlockCipher.XorBuffer(signatureBytes, Checksum.GetStringByteRepresentation(company));
    }

    protected virtual bool CheckSpecialCharacter(string signature)
    {
        // The check character's position in SpecialSignatureCharList must equal the mod-32 value
        // of the first 18 characters. A character not in the list gives -1, which a byte can never
        // equal.
        byte index = Checksum.GetMod32Value(signature.Substring(0, 18));
        int sigspecchar = Checksum.SpecialSignatureCharList.IndexOf(signature[18]);

        return index == sigspecchar;
    }

    protected virtual AppLicenseDetails CreateFromBytes(byte[] publicIdBytes)
    {
        LicenseKeyCodec dec = new LicenseKeyCodec();
        return dec.DecodeLicense(publicIdBytes);
    }

    private static SizePair GetKey()
    {
        CipherKey hex1 = new CipherKey(Checksum.KeyHexDigit45);
        CipherKey hex2 = new CipherKey(Checksum.KeyHexDigit46);
        return new SizePair(false, hex1, hex2);
    }

    /// <summary>
    /// Copies aBytes to the end of a zero-filled array of endSize, so 7 bytes land at indexes 3 to
    /// 9 behind three zero bytes. Arrays longer than endSize are returned as they are.
    /// </summary>
    private static byte[] AlignBytesToSixteenByteBlock(byte[] aBytes, int endSize)
    {
        if (aBytes.Length > endSize)
        {
            return aBytes;
        }

        byte[] newBytes = new byte[endSize];
        Array.Copy(aBytes, 0, newBytes, newBytes.Length - aBytes.Length, aBytes.Length);

        return newBytes;
    }

    /// <summary>
    /// Two nulls count as equal through the reference check, while a single null is unequal.
    /// </summary>
    private static bool CompareByteArray(byte[] a, byte[] b)
    {
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }

        if (a != null && b != null)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }
}
