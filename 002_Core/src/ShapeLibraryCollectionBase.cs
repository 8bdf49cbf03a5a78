/*
 * Keeps a set of shape libraries ordered by name. It re-raises the inner collection's add, remove
 * and reorder notifications as this object's own events, and leaves the actual Load to subclasses.
 * A single SyncRoot object is shared as the inner collection's lock and is also used by Dispose.
 * LoadAsync runs Load in the background unless the loading or loaded flag is already set. This
 * class only reads those flags and never raises Loaded. Removing a library clears its clipboard
 * data, notifies subscribers, then disposes it.
 */
using System;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Collections.Ordered.ByName;

/// <summary>
/// Represents a collections of shape libraries.
/// </summary>
internal abstract class ShapeLibraryCollectionBase: IShapeLibraryCollection
{
   #region Constructors

   /// <summary>
   /// Creates a new instance.
   /// </summary>
   public ShapeLibraryCollectionBase(IShapeLibraryClipboard clipboard, int trialShapesTotal, int trialShapesPerCategory)
   {
      // SyncRoot must exist before the collection is created, because the collection is handed it
      // as its lock.
      this.SetSyncRoot(new object());

      this.libraries = new OrderedByNameCollection<IShapeLibrary>(this.SyncRoot);

      this.SetClipboard(clipboard);

      // The clipboard is set before these handlers are attached, so OnRemoved can always reach
      // Clipboard.
      this.libraries.Added += (s, e) => this.RaiseAdded(e.Item);
      this.libraries.Removed += this.libraries_Removed;
      this.libraries.OrderChanged += (s, e) => this.RaiseOrderChanged();

      this.trialShapesTotal = trialShapesTotal;
      this.trialShapesPerCategory = trialShapesPerCategory;
   }

   #endregion

   #region Methods
   /// <summary>
   /// Finds a given shape library.
   /// </summary>
   /// <param name="library">The shape library to find.</param>
   /// <returns>The index of the given shape library, or -1 if this collection does not contain it.</returns>
   public int IndexOf(IShapeLibrary library) { return this.libraries.IndexOf(library); }

   /// <summary>
   /// Loads the group asynchronously.
   /// </summary>
   public void LoadAsync(ProgressDelegate p = null, Action callback = null, Action<Exception> exceptionHandler = null)
   {
      lock (this.loadingState.LockToken)
      {
         // If a load is running or finished, the call returns quietly and callback is not invoked.
         if (this.loadingState.Value || this.loadedState.Value) return;
      }

      // Wrapping Load lets exceptionHandler consume its exception. Without a handler, the
      // exception is rethrown and comes back out at EndInvoke.
      var a = new Action(() =>
      {
         try
         {
            this.Load(p);
         }
         catch (Exception e)
         {
            if (exceptionHandler != null)
            {
               exceptionHandler(e);
            }
            else
            {
               throw;
            }
         }
      });

      // Delegate.BeginInvoke runs the wrapper on a thread-pool thread. The callback runs before
      // EndInvoke, whether Load succeeded or failed. Any exception EndInvoke rethrows is only
      // written to Trace.
      a.BeginInvoke(new AsyncCallback(c => 
         {
            if (callback != null) callback();
            try { a.EndInvoke(c); }
            catch (Exception e) { System.Diagnostics.Trace.TraceError(e.ToString()); }
         }), null);
   }

   /// <summary>
   /// When the collection reports the removal, the handler attached in the constructor routes it to
   /// OnRemoved.
   /// </summary>
   public virtual bool RemoveShapeLibrary(IShapeLibrary library) { return this.libraries.Remove(library); }

   #endregion
   #region Implementation of IEnumerable<ShapeLibrary>

   public System.Collections.Generic.IEnumerator<IShapeLibrary> GetEnumerator() { return ((System.Collections.Generic.IEnumerable<IShapeLibrary>)this.libraries).GetEnumerator(); }
   System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

   #endregion Implementation of IEnumerable<ShapeLibrary>
   #region Events

   public event System.EventHandler<ItemEventArgs<IShapeLibrary>> Added;
   protected void RaiseAdded(IShapeLibrary library) { var e = this.Added; if (e != null) e(this, new ItemEventArgs<IShapeLibrary>(library)); }

   public event System.EventHandler<ItemEventArgs<IShapeLibrary>> Removed;
   /// <summary>
   /// Overrides should call this base method. The order matters: the clipboard is cleared first,
   /// subscribers then see the library while it is still undisposed, and only after that is it
   /// disposed.
   /// </summary>
   protected virtual void OnRemoved(IShapeLibrary library)
   {
      this.Clipboard.ClearIfDataBelongsTo(library);
      var e = this.Removed; if (e != null) e(this, new ItemEventArgs<IShapeLibrary>(library));
      library.Dispose();
   }

   public event System.EventHandler OrderChanged;
   protected void RaiseOrderChanged() { var e = this.OrderChanged; if (e != null) e(this, EventArgs.Empty); }

   public event System.EventHandler Loaded;
   protected void RaiseLoaded() { var e = this.Loaded; if (e != null) e(this, EventArgs.Empty); }

   #endregion

   #region Implementation of IDisposable

   /// <summary>
   /// Releases the resources associated with this object.
   /// </summary>
   public virtual void Dispose() { lock (this.SyncRoot) { foreach (var lib in this.libraries) { lib.Dispose(); } } }

   #endregion

   #region Event Handlers

   private void libraries_Removed(object sender, ItemEventArgs<IShapeLibrary> e) { this.OnRemoved(e.Item); }

   #endregion
   #region Fields

   protected IOrderedByNameCollection<IShapeLibrary> libraries;

   /// <summary>
   /// These trial limits are stored for subclasses and are not read in this class.
   /// </summary>
   protected int trialShapesTotal;
   protected int trialShapesPerCategory;

   #endregion

   #region Implementation of IShapeLibraryCollection

   public object SyncRoot { get; private set; }
   private void SetSyncRoot(object value) { this.SyncRoot = value; }

   public IShapeLibraryClipboard Clipboard { get; private set; }
   private void SetClipboard(IShapeLibraryClipboard value) { this.Clipboard = value; }

   public bool IsLoading { get { return this.loadingState.Value; } }
   /// <summary>
   /// LoadAsync locks on this value's LockToken when it checks the flag.
   /// </summary>
   protected SynchronizedValue<bool> loadingState = new SynchronizedValue<bool>(false);

   public bool IsLoaded { get { return this.loadedState.Value; } }
   protected SynchronizedValue<bool> loadedState = new SynchronizedValue<bool>(false);

   public abstract void Load(ProgressDelegate progress = null);

   #endregion
}
