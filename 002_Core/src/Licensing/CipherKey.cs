using System;

// Stand-in for a cipher key made from hex digits (PLAN.md §5.2). Checksum holds no key material, so the keys are
// empty and SizePair refuses them inside KeyParser's try block.
internal sealed class CipherKey
{
	private readonly byte[] _key;

	public CipherKey(string hexDigits)
	{
		_key = new byte[hexDigits.Length / 2];
		for (int i = 0; i < _key.Length; i++)
			_key[i] = Convert.ToByte(hexDigits.Substring(i * 2, 2), 16);
	}

	/// <summary>
	/// Gets the key length in bytes.
	/// </summary>
	public int aym()
	{
		return _key.Length;
	}
}
