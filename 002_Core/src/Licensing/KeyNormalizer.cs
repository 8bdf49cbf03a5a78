using System.Linq;

// Stand-in for the base of KeyParser (PLAN.md §5.2): it cleans the name and the key text, but the character
// replacement and the name CRC are not part of the project, so GetCRC gives no bytes and no key matches.
internal class KeyNormalizer
{
	protected static string CleanName(string name)
	{
		return (name ?? string.Empty).Trim();
	}

	protected static string CleanSignature(string signature)
	{
		return new string((signature ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
	}

	protected static string ConstructSignaturePostReplacement(string signature)
	{
		return signature;
	}

	protected virtual byte[] GetCRC(string name)
	{
		return new byte[0];
	}

	protected virtual string InsertPadding(string text)
	{
		return text;
	}

	internal static string xs(string name)
	{
		return CleanName(name);
	}

	internal static string xt(string signature)
	{
		return CleanSignature(signature);
	}

	internal static string xu(string text)
	{
		return text;
	}
}
