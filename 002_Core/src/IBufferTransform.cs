/// <summary>
/// Transforms byte buffers block by block.
/// </summary>
internal interface IBufferTransform
{
	/// <summary>
	/// Returns a name identifying this transform.
	/// </summary>
	string GetIdentifier();

	void Configure(bool forEncryption, CipherState state);

	int GetBlockSize();

	int GetOutputBlockSize();

	byte[] TransformBytes(byte[] input, int offset, int length);
}
