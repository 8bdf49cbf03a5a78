using System.Collections.Generic;
using System.Collections.Specialized;

namespace Lantevex.QuataTor.Common.Utilities.Collections.Observable
{
    /// <summary>A list that reports its changes; callers lock <see cref="SyncRoot"/> around compound use.</summary>
    public interface IObservableList<T> : IList<T>, INotifyCollectionChanged
    {
        object SyncRoot { get; }
    }
}
