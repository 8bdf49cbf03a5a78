using System;
using System.Collections.Generic;

// Stand-in for the key's Base32 decoder (PLAN.md §5.2): plain RFC 4648 Base32; the key's own alphabet is not part
// of the project. Invalid characters throw FormatException, which KeyParser catches.
internal static class Base32Codec
{
	private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

	internal static byte[] DecodeBase32(string text)
	{
		var bytes = new List<byte>();
		int buffer = 0, bits = 0;
		foreach (char c in text.TrimEnd('='))
		{
			int value = Alphabet.IndexOf(c);
			if (value < 0)
				throw new FormatException("Not a Base32 character: " + c);
			buffer = (buffer << 5) | value;
			bits += 5;
			if (bits >= 8)
			{
				bits -= 8;
				bytes.Add((byte)(buffer >> bits));
				buffer &= (1 << bits) - 1;
			}
		}
		return bytes.ToArray();
	}
}
