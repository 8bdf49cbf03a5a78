namespace Lantevex.QuataTor.Common.Utilities.Caching
{
    /// <summary>A cache of values by key.</summary>
    public interface ICache<TKey, TValue>
    {
        bool TryGetValue(TKey key, out TValue value);

        void Set(TKey key, TValue value);

        void Remove(TKey key);
    }
}
