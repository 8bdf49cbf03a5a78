/// <summary>
/// Contract to switch on a byte source, query its length and read ranges.
/// </summary>
internal interface IBufferHandler
{
    void Configure(bool enabled, EquatableBase settings);
    int GetLength();
    byte[] ReadBuffer(byte[] buffer, int offset, int count);
}
