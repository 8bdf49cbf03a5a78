/*
 * Each of the four mutations locks SyncRoot around the base call. The base raises
 * CollectionChanged inside that call, so handlers run while the lock is held. Reads and
 * enumeration take no lock here, so a caller locks SyncRoot itself when a read must not overlap a
 * change.
 */
using System.Collections.ObjectModel;

namespace Lantevex.QuataTor.Common.Utilities.Collections.Observable
{
    /// <summary>An observable list whose changes are made under <see cref="SyncRoot"/>.</summary>
    public class SynchronizedObservableList<T> : ObservableCollection<T>, IObservableList<T>
    {
        public object SyncRoot { get; } = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (SyncRoot) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (SyncRoot) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (SyncRoot) base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            lock (SyncRoot) base.ClearItems();
        }
    }
}
