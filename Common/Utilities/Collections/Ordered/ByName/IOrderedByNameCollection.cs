using System;
using System.Collections.Generic;

namespace Lantevex.QuataTor.Common.Utilities.Collections.Ordered.ByName
{
    /// <summary>A collection kept in the natural order of its items' names.</summary>
    public interface IOrderedByNameCollection<T> : IEnumerable<T> where T : INamed
    {
        event EventHandler<ItemEventArgs<T>> Added;

        event EventHandler<ItemEventArgs<T>> Removed;

        /// <summary>Raised when a renamed item moved to another place.</summary>
        event EventHandler OrderChanged;

        void Add(T item);

        bool Remove(T item);

        bool Contains(T item);

        int IndexOf(T item);

        void Clear();
    }
}
