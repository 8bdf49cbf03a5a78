using System;
using System.ComponentModel;

namespace Lantevex.QuataTor.Common.Utilities
{
    /// <summary>Event data that carries one item.</summary>
    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }

    /// <summary>Event data that carries one item and lets a handler cancel what is about to happen to it.</summary>
    public class CancelItemEventArgs<T> : CancelEventArgs
    {
        public CancelItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }

    /// <summary>Event data through which a handler supplies the item asked for.</summary>
    public class ItemRequestedEventArgs<T> : EventArgs
    {
        public T RequestedItem { get; set; }
    }
}
