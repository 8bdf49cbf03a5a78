namespace Lantevex.QuataTor.Common.Utilities
{
    /// <summary>An item that has a name.</summary>
    public interface INamed
    {
        string Name { get; }
    }
}
