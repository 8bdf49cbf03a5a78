using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.App.Utilities;

internal enum LicenseStatus { None, Trial, Licensed }

internal enum LantevexLicenseStatus { Open, Closed }

/// <summary>
/// The licence state that the three validators share: the key they accepted, its owner and its store. Each
/// validator checks a key its own way in ValidateLicense.
/// </summary>
internal abstract class LicenseBase : ILicenseValidator
{
    private EventHandler licenseChanged;
    private Exception storeError;

    protected string UserName { get; set; }

    public ActivationKey ActivationKey { get; private set; }

    /// <summary>A term below 127 is a bought licence; 127 and above is a trial.</summary>
    public LicenseStatus LicenseState => ActivationKey == null ? LicenseStatus.None : ActivationKey.Length < 127 ? LicenseStatus.Licensed : LicenseStatus.Trial;

    protected abstract bool ValidateLicense(string userName, string licenseKey, bool activate);

    public bool ValidateKey(string userName, string licenseKey) => ValidateLicense(userName, licenseKey, true);

    public bool IsLicensed() => LicenseState == LicenseStatus.Licensed;

    public bool IsExpired() => ActivationKey != null && HasTimeDiscrepancy();

    public void SubscribeLicenseChanged(EventHandler handler) => licenseChanged += handler;

    public void UnsubscribeLicenseChanged(EventHandler handler) => licenseChanged -= handler;

    public bool LaunchSubscriptionManager()
    {
        try
        {
            ArrayExtremes.StartProcess(RuntimePaths.RegisterUrl);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool HasGeneralDataAccessException() => storeError != null;

    /// <summary>This generation checks keys on the machine and calls no licence service.</summary>
    public bool HasLicenseKeyServiceException() => false;

    protected void ApplyActivationKey(ActivationKey key)
    {
        ActivationKey = key;
        licenseChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A key that is not closed (fully issued) stays locked.</summary>
    protected bool IsTimedLocked() => ActivationKey.LicenseStatus != LantevexLicenseStatus.Closed;

    /// <summary>The clock stands before the time the licence was stored.</summary>
    protected bool HasTimeDiscrepancy() => File.Exists(RuntimePaths.DataDirectory) && DateTime.Now < File.GetLastWriteTime(RuntimePaths.DataDirectory);

    protected void Activate(string userName, string licenseKey)
    {
        try
        {
            File.WriteAllLines(RuntimePaths.DataDirectory, new[] { userName, licenseKey });
            storeError = null;
        }
        catch (Exception e)
        {
            storeError = e;
            throw;
        }
    }
}

/// <summary>The licence record a key carries: term, versions, status, expiry and purchase type.</summary>
internal sealed class ActivationKey
{
    public int Length { get; private set; }
    public VersionGroup AddInVersion { get; private set; }
    public LantevexLicenseStatus LicenseStatus { get; private set; }
    public int LicenseExpires { get; private set; }
    public PurchaseType LicenseTermsType { get; private set; }

    /// <summary>Stand-in (PLAN.md §5.2): the record's bit layout is not part of the project, so every record is refused.</summary>
    public static ActivationKey FromBytes(byte[] bytes) => throw new ArgumentException("Not a valid licence record.");
}

// Stand-ins for the key's helpers (PLAN.md §5.2). The character shuffle, the alphabet, the cipher key and the name
// hash are not part of the project: the shuffle and cipher leave the text as it is and the name hash gives no bytes,
// so no checksum matches and no key passes. What throws here is caught by the validators.
internal static class KeyHelpers
{
    internal static string Unscramble(string key) => key;

    internal static byte[] PadToLength(byte[] bytes, int length) => bytes.Concat(new byte[Math.Max(0, length - bytes.Length)]).ToArray();

    internal static byte[] HashUserName(string userName) => new byte[0];
}

internal static class KeyDecoder
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>Plain Base32; a character outside the alphabet throws FormatException.</summary>
    internal static byte[] Decode(string text)
    {
        var bytes = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (char c in text)
        {
            int value = Alphabet.IndexOf(c);
            if (value < 0)
                throw new FormatException("Not a key character: " + c);
            buffer = (buffer << 5 | value) & 0xFFF;
            bits += 5;
            if (bits >= 8)
                bytes.Add((byte)(buffer >> (bits -= 8)));
        }
        return bytes.ToArray();
    }
}

internal static class ByteTransform
{
    internal static byte[] Decrypt(byte[] data) => data;
}

internal static class ChecksumVerifier
{
    internal static bool Matches(byte[] checksum, byte[] expected) => checksum.SequenceEqual(expected);
}

/// <summary>A stable, non-negative hash of a text, the same in every run.</summary>
internal static class StringHasher
{
    internal static int iz(string text) => text.Aggregate(17, (hash, c) => (hash * 31 + c) & int.MaxValue);
}
