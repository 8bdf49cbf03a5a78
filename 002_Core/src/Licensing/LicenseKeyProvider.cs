using System;

// Stand-in for the licence key's block cipher (PLAN.md §5.2). The algorithm is not part of the project: configuring
// it throws NotSupportedException, which KeyParser catches, so no key decrypts.
internal sealed class LicenseKeyProvider : IBufferTransform
{
	public string GetIdentifier()
	{
		return "LicenseKeyProvider";
	}

	public void Configure(bool forEncryption, CipherState state)
	{
		throw new NotSupportedException("The licence key cipher is not available.");
	}

	public int GetBlockSize()
	{
		return 8;
	}

	public int GetOutputBlockSize()
	{
		return 8;
	}

	public byte[] TransformBytes(byte[] input, int offset, int length)
	{
		throw new NotSupportedException("The licence key cipher is not available.");
	}

	public void __nfd3d82880f9f3edebb929596()
	{
	}
}
