using System;
using System.Collections.Generic;
using System.Threading;
using Lantevex.QuataTor.Common.Utilities.Caching;

/// <summary>
/// Thread-safe cache of values by key. Values stay until removed; disposing the cache disposes them on the
/// synchronization context, the thread that may still be drawing them.
/// </summary>
internal sealed class ObjectCache<TKey, TValue> : ICache<TKey, TValue>, IDisposable
{
	private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
	private readonly SynchronizationContext _synchronizationContext;

	public ObjectCache(SynchronizationContext synchronizationContext)
	{
		_synchronizationContext = synchronizationContext;
	}

	public bool TryGetValue(TKey key, out TValue value)
	{
		lock (_items)
			return _items.TryGetValue(key, out value);
	}

	public void Set(TKey key, TValue value)
	{
		lock (_items)
			_items[key] = value;
	}

	public void Remove(TKey key)
	{
		lock (_items)
			_items.Remove(key);
	}

	public void Dispose()
	{
		List<TValue> values;
		lock (_items)
		{
			values = new List<TValue>(_items.Values);
			_items.Clear();
		}
		SendOrPostCallback dispose = state =>
		{
			foreach (TValue value in values)
			{
				var disposable = value as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		};
		if (_synchronizationContext != null)
			_synchronizationContext.Post(dispose, null);
		else
			dispose(null);
	}
}
