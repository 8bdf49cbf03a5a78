/*
 * Describes an enumerable set of shape libraries with events for additions, removals, reordering
 * and completed loading, plus one clipboard shared by its libraries. Load blocks and can report
 * progress; LoadAsync also takes a completion callback and a handler for a failed load.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Utilities;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    public interface IShapeLibraryCollection : IEnumerable<IShapeLibrary>, IDisposable
    {
        event EventHandler<ItemEventArgs<IShapeLibrary>> Added;

        event EventHandler<ItemEventArgs<IShapeLibrary>> Removed;

        event EventHandler OrderChanged;

        event EventHandler Loaded;

        object SyncRoot { get; }

        bool IsLoading { get; }

        bool IsLoaded { get; }

        IShapeLibraryClipboard Clipboard { get; }

        /// <summary>
        /// Returns the library's position in the collection's order.
        /// </summary>
        int IndexOf(IShapeLibrary library);

        bool RemoveShapeLibrary(IShapeLibrary library);

        void Load(ProgressDelegate progress = null);

        void LoadAsync(ProgressDelegate p = null, Action callback = null, Action<Exception> exceptionHandler = null);
    }
}
