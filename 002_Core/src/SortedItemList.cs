using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// The categories or shapes of a library or category: kept in the comparer's order, and each insertion and removal
/// is reported to the owner, which raises its events and keeps its revision.
/// </summary>
internal sealed class SortedItemList<T> : Collection<T>
{
	private readonly IComparer<T> _comparer;
	private readonly Action<T> _onAdded;
	private readonly Action<T> _onRemoved;

	public SortedItemList(IComparer<T> comparer, Action<T> onAdded, Action<T> onRemoved)
	{
		_comparer = comparer;
		_onAdded = onAdded;
		_onRemoved = onRemoved;
	}

	protected override void InsertItem(int index, T item)
	{
		index = 0;
		while (index < Count && _comparer.Compare(this[index], item) <= 0)
			index++;
		base.InsertItem(index, item);
		_onAdded(item);
	}

	protected override void RemoveItem(int index)
	{
		T item = this[index];
		base.RemoveItem(index);
		_onRemoved(item);
	}

	/// <summary>
	/// Restores the order after an item's sort key or name changed; returns whether the order changed.
	/// </summary>
	internal bool Sort()
	{
		List<T> sorted = Items.OrderBy(item => item, _comparer).ToList();
		if (sorted.SequenceEqual(Items))
			return false;
		Items.Clear();
		foreach (T item in sorted)
			Items.Add(item);
		return true;
	}
}
