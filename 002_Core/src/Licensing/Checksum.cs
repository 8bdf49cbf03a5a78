// Stand-in for the licence key's checksum tables and key material (PLAN.md §5.2). They are not part of the project,
// so this holds none: the check-character list holds only the separator, the cipher keys are empty and the CRC
// helpers give nothing, so no key passes. Nothing here throws where KeyParser does not catch.
internal static class Checksum
{
	/// <summary>
	/// The separator that ParseKey strips; the check characters that would follow it are not known.
	/// </summary>
	internal static readonly string SpecialSignatureCharList = "-";

	internal static readonly string KeyHexDigit45 = string.Empty;

	internal static readonly string KeyHexDigit46 = string.Empty;

	internal static byte GetMod32Value(string text)
	{
		int sum = 0;
		foreach (char c in text)
			sum += c;
		return (byte)(sum % 32);
	}

	internal static byte GetStringByteRepresentation(string text)
	{
		int sum = 0;
		foreach (char c in text)
			sum += c;
		return (byte)sum;
	}

	/// <summary>
	/// 4-bit checksum of a bit string; without the real table it gives 16, which no 4-bit value equals.
	/// </summary>
	internal static byte yk(string bits)
	{
		return 16;
	}

	internal static string yn(string text)
	{
		return string.Empty;
	}

	internal static byte[] yr(string text)
	{
		return new byte[0];
	}
}
