/*
 * Packs an AppLicenseDetails into a 48-bit key and unpacks it again. EncodeLicense writes seven
 * fixed-width fields (44 bits) as a string of '0' and '1' characters, prefixes a 4-bit value from
 * Checksum.yk computed over those bits, and packs the result into 6 bytes. DecodeLicense reverses
 * this and rejects any input that is not 6 bytes long or whose leading 4 bits disagree with
 * Checksum.yk over the rest. Both methods must keep the same field order and widths, because
 * decoding takes each field from the front of the string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lantevex.QuataTor.Common.Model.Licensing;

internal class LicenseKeyCodec
{
    public virtual byte[] EncodeLicense(AppLicenseDetails license)
    {
        StringBuilder bits = new StringBuilder();
        bits.Append(BinaryConverter.EnumToBinary(license.Edition, 2));
        bits.Append(BinaryConverter.EnumToBinary(license.Version, 4));
        bits.Append(BinaryConverter.EnumToBinary(license.LicenseType, 2));
        bits.Append(BinaryConverter.IntToBinary(license.Quantity, 12));
        // The creation date is stored as a 14-bit day offset from a fixed base date, and
        // DecodeLicense must use that same base date.
        bits.Append(BinaryConverter.DaysToBinary(license.CreateDate, 14, 14, new DateTime(2013, 1, 1)));
        bits.Append(BinaryConverter.ByteToBinary(license.Duration, 7));
        bits.Append(BinaryConverter.EnumToBinary(license.Issuer, 3));
        string bs = bits.ToString();
        string checksum = BinaryConverter.ByteToBinary(Checksum.yk(bs), 4);
        // The checksum is computed before it is prepended, so it covers only the 44 field bits,
        // and 4 + 44 = 48 bits packs into exactly 6 bytes.
        bs = checksum + bs;
        return BinaryStringToBytes(bs);
    }

    public virtual AppLicenseDetails DecodeLicense(byte[] bytes)
    {
        if (bytes.Length != 6)
            throw new ArgumentException("Not a valid Ag license.");
        AppLicenseDetails license = new AppLicenseDetails();
        string bs = BytesToBinaryString(bytes);

        // After this call, bs holds only the 44 field bits, which is the same string the encoder
        // checksummed.
        byte checksum = BinaryConverter.BinaryToByte(ExtractSegment(ref bs, 0, 4));
        if (Checksum.yk(bs) != checksum)
            throw new ArgumentException("Not a valid Ag license.");

        license.SetEdition((LicensedEdition)BinaryConverter.BinaryToEnum(typeof(LicensedEdition), ExtractSegment(ref bs, 0, 2)));
        license.SetVersion((LicensedVersion)BinaryConverter.BinaryToEnum(typeof(LicensedVersion), ExtractSegment(ref bs, 0, 4)));
        license.SetLicenseType((LicenseType)BinaryConverter.BinaryToEnum(typeof(LicenseType), ExtractSegment(ref bs, 0, 2)));
        license.SetQuantity(BinaryConverter.BinaryToInt(ExtractSegment(ref bs, 0, 12)));
        license.SetCreateDate(BinaryConverter.BinaryToDate(ExtractSegment(ref bs, 0, 14), new DateTime(2013, 1, 1)));
        license.SetDuration(BinaryConverter.BinaryToByte(ExtractSegment(ref bs, 0, 7)));
        license.SetIssuer((LicenseIssuer)BinaryConverter.BinaryToEnum(typeof(LicenseIssuer), ExtractSegment(ref bs, 0, 3)));

        return license;
    }

    /// <summary>
    /// Cut from a string and return it.
    /// </summary>
    /// <param name="str"></param>
    /// <param name="left">Remove starting with this index.</param>
    /// <param name="len">Length of substring to remove.</param>
    /// <returns></returns>
    protected static string ExtractSegment(ref string str, int left, int len)
    {
        string s = str.Substring(left, len);
        str = str.Remove(left, len);
        return s;
    }

    /// <summary>
    /// Convert a bit string to bytes by packing eight bits at a time,
    /// starting from the end of the string.
    /// </summary>
    /// <param name="bits"></param>
    /// <returns></returns>
    protected static byte[] BinaryStringToBytes(string bits)
    {
        List<byte> bytes = new List<byte>();
        while (bits.Length > 0)
        {
            // Takes the last eight bits, or all that remain. For example, "1100000011" yields
            // 00000011 = 3 and then "11" = 3, giving [3, 3], so a short remainder becomes the
            // first byte.
            int left = bits.Length > 8 ? bits.Length - 8 : 0;
            byte b = Convert.ToByte(bits.Substring(left), 2);
            bytes.Insert(0, b);
            bits = bits.Remove(left);
        }
        return bytes.ToArray();
    }

    protected static string BytesToBinaryString(byte[] bytes)
    {
        string bits = string.Empty;
        foreach (byte b in bytes)
            bits += BinaryConverter.ByteToBinary(b, 8);
        return bits;
    }
}
