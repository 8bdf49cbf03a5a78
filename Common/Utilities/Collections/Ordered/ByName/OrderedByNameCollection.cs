using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Lantevex.QuataTor.Common.Utilities.Collections.Ordered.ByName
{
    /// <summary>
    /// Keeps its items sorted by name (natural order, equal names in the order added), under the given lock.
    /// When T declares an EventHandler event NameChanged, a renamed item is moved to its new place and OrderChanged raised.
    /// Events are raised outside the lock.
    /// </summary>
    public class OrderedByNameCollection<T> : IOrderedByNameCollection<T> where T : INamed
    {
        /// <summary>
        /// Looked up once per T by reflection. Null means no NameChanged event, and renames then do
        /// not reorder; the event must be an EventHandler or Add throws.
        /// </summary>
        private static readonly EventInfo nameChangedEvent = typeof(T).GetEvent("NameChanged");

        private readonly IComparer<string> comparer = new NaturalSortComparer();

        private readonly List<T> items = new List<T>();

        private readonly object syncRoot;

        public OrderedByNameCollection(object syncRoot)
        {
            this.syncRoot = syncRoot;
        }

        public event EventHandler<ItemEventArgs<T>> Added;

        public event EventHandler<ItemEventArgs<T>> Removed;

        public event EventHandler OrderChanged;

        public void Add(T item)
        {
            lock (syncRoot)
            {
                // Inserting after equal names keeps ties in the order added.
                items.Insert(FindPlace(item), item);
            }
            // Outside the lock, per the class rule, so subscribers never run while syncRoot is
            // held.
            nameChangedEvent?.AddEventHandler(item, new EventHandler(Item_NameChanged));
            Added?.Invoke(this, new ItemEventArgs<T>(item));
        }

        public bool Remove(T item)
        {
            lock (syncRoot)
            {
                if (!items.Remove(item))
                {
                    return false;
                }
            }
            // A new EventHandler over the same method and target equals the one added, so this
            // removes it.
            nameChangedEvent?.RemoveEventHandler(item, new EventHandler(Item_NameChanged));
            Removed?.Invoke(this, new ItemEventArgs<T>(item));
            return true;
        }

        public void Clear()
        {
            List<T> removed;
            lock (syncRoot)
            {
                // Copied under the lock so the Removed events can be raised after releasing it.
                removed = new List<T>(items);
                items.Clear();
            }
            foreach (T item in removed)
            {
                nameChangedEvent?.RemoveEventHandler(item, new EventHandler(Item_NameChanged));
                Removed?.Invoke(this, new ItemEventArgs<T>(item));
            }
        }

        public bool Contains(T item)
        {
            lock (syncRoot) return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            lock (syncRoot) return items.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot, so changes made during a foreach neither show up nor throw.
            lock (syncRoot) return new List<T>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The index after the last item whose name sorts before or equal to the item's name.</summary>
        private int FindPlace(T item)
        {
            int index = 0;
            // Linear scan, O(n) per insert or rename.
            while (index < items.Count && comparer.Compare(items[index].Name, item.Name) <= 0)
            {
                index++;
            }
            return index;
        }

        private void Item_NameChanged(object sender, EventArgs e)
        {
            T item = (T)sender;
            lock (syncRoot)
            {
                int oldIndex = items.IndexOf(item);
                if (oldIndex < 0)
                {
                    // The item was already removed, so a late rename is ignored.
                    return;
                }
                items.RemoveAt(oldIndex);
                int newIndex = FindPlace(item);
                items.Insert(newIndex, item);
                // A rename that keeps its slot, such as "b" to "c" between "a" and "d", raises no
                // OrderChanged.
                if (newIndex == oldIndex)
                {
                    return;
                }
            }
            OrderChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
