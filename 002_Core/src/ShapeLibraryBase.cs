/*
 * Represents one shape library kept in a local archive: its name and access rights come from the
 * archive's config, and its categories are read from the archive into a list sorted by name.
 * LoadFromArchive reads the config, and Load then reads the categories once. Changes run as
 * requests wrapped in RequestWithProgressManager. Property changes are applied under SyncRoot,
 * written back to the config and reported afterwards. Every category leaving the list has its
 * archive deleted by the list's removal callback, whichever method removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// A shape library stored in a local archive: the local library itself, and the base of the online library. The
/// whole tree of categories and shapes locks on its SyncRoot.
/// </summary>
internal class ShapeLibraryBase : IShapeLibrary
{
	private readonly IShapeLibraryArchive _archive;
	private readonly string _lastModifiedBy;
	private readonly object _loadLock = new object();
	private readonly SynchronizedValue<bool> _isLoaded = new SynchronizedValue<bool>(false);
	private string _name;
	/// <summary>
	/// This is also the value used when the config holds no access rights.
	/// </summary>
	private ShapeLibraryAccessRights _accessRights = ShapeLibraryAccessRights.Administer;

	protected readonly SortedItemList<ICategory> _categories;

	/// <param name="lastModifiedBy">The author written into the categories this library adds; null for none.</param>
	public ShapeLibraryBase(IShapeLibraryCollection parent, int trialShapesTotal, int trialShapesPerCategory, IShapeLibraryArchive archive,
		ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider, string lastModifiedBy)
	{
		if (archive == null)
			throw new ArgumentNullException("archive");

		SyncRoot = new object();
		TrialShapesTotal = trialShapesTotal;
		TrialShapesPerCategory = trialShapesPerCategory;
		_archive = archive;
		CategoryCacheProvider = categoryCacheProvider;
		ShapeCacheProvider = shapeCacheProvider;
		_lastModifiedBy = lastModifiedBy;
		// The list calls back into OnCategoryAdded and OnCategoryRemoved from inside the SyncRoot
		// lock held by every caller here, so category events are raised while that lock is held.
		_categories = new SortedItemList<ICategory>(CategoryBase.NameComparer, OnCategoryAdded, OnCategoryRemoved);
	}

	public event EventHandler NameChanged;

	public event EventHandler<ItemEventArgs<ICategory>> CategoryAdded;

	public event EventHandler<ItemEventArgs<ICategory>> CategoryRemoved;

	public event EventHandler CategoryOrderChanged;

	public event EventHandler<PropertiesChangedEventArgs<ShapeLibraryProperty>> PropertiesChanged;

	public object SyncRoot { get; private set; }

	public int TrialShapesTotal { get; private set; }

	public int TrialShapesPerCategory { get; private set; }

	protected ICategoryCacheProvider CategoryCacheProvider { get; private set; }

	protected IShapeCacheProvider ShapeCacheProvider { get; private set; }

	public string Name
	{
		get { lock (SyncRoot) return _name; }
		// The setter runs the request at once: a different name is saved to the config and the
		// change events are raised before it returns.
		set { SetProperty(ShapeLibraryProperty.Name, value).Execute(); }
	}

	public ShapeLibraryAccessRights AccessRights
	{
		get { lock (SyncRoot) return _accessRights; }
	}

	public bool IsReadOnly
	{
		// Any rights value ordered below Write counts as read-only.
		get { return AccessRights < ShapeLibraryAccessRights.Write; }
	}

	public bool IsLoaded
	{
		get { return _isLoaded.Value; }
	}

	public IList<ICategory> Categories
	{
		// Returns a copy, so callers can walk it without holding the lock while the list changes.
		get { lock (SyncRoot) return _categories.ToList(); }
	}

	/// <summary>
	/// Reads the categories from the archive, once.
	/// </summary>
	public virtual IRequest Load()
	{
		// The request is declared before it is built so that the work lambda can report progress
		// on it.
		Request request = null;
		var isAborted = new SynchronizedValue<bool>(false);
		request = new Request(() =>
		{
			lock (_loadLock)
			{
				// A second Load returns here without reading. _loadLock is separate from SyncRoot,
				// so reading Name or Categories is not blocked during a load.
				if (IsLoaded)
					return;
				IList<ICategoryArchive> archives = _archive.GetCategories();
				for (int i = 0; i < archives.Count; i++)
				{
					// An abort is noticed only between categories. Those already added stay, and
					// IsLoaded stays false, so a later Load starts over from the first archive.
					if (isAborted.Value)
						throw new RequestAbortedException();
					CategoryBase category = CreateCategory(archives[i]);
					category.LoadFromArchive();
					AddCategoryIfUnique(category);
					// With 4 category archives, progress goes 0.25, 0.5, 0.75, 1.0.
					request.OnProgress((i + 1) / (double)archives.Count);
				}
				_isLoaded.Value = true;
			}
		}, () => isAborted.Value = true);
		return new RequestWithProgressManager(request);
	}

	public virtual IRequest SetProperty(ShapeLibraryProperty property, object value)
	{
		return SetProperties(new Dictionary<ShapeLibraryProperty, object> { { property, value } });
	}

	public virtual IRequest SetProperties(Dictionary<ShapeLibraryProperty, object> properties)
	{
		return new RequestWithProgressManager(new Request(() => ApplyProperties(properties, true), null));
	}

	public virtual IRequest<ICategory> AddCategory(string name)
	{
		return new RequestWithProgressManager<ICategory>(new Request<ICategory>(() =>
		{
			// The category archive is created here, before the list is checked for an equal item.
			CategoryBase category = FindOrCreateCategory(name);
			AddCategoryIfUnique(category);
			return category;
		}, null));
	}

	/// <summary>
	/// Removes the category; its archive is deleted with it.
	/// </summary>
	public virtual IRequest<bool> RemoveCategory(ICategory category)
	{
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			lock (SyncRoot)
				return _categories.Remove(category);
		}, null));
	}

	/// <summary>
	/// Imports a category archive (as the server sends a root category) into this library. With overwrite, the
	/// categories of the same name are removed first.
	/// </summary>
	public IRequest<ICategory> ImportShapesFile(Stream stream, string password, Action<ICategory> beforeAdding, bool overwrite)
	{
		Request<ICategory> request = null;
		request = new Request<ICategory>(() =>
		{
			ICategoryArchive source = CategoryArchive.CreateCategoryArchive(stream, password);
			// Copying fills 95% of the progress; the remaining steps report nothing more.
			ICategoryArchive archive = source.CopyTo(GetArchive(), progress => request.OnProgress(progress * 0.95));
			CategoryBase category = CreateCategory(archive);
			// The callback sees the category before its own config is read from the archive.
			if (beforeAdding != null)
				beforeAdding(category);
			category.LoadFromArchive();
			if (overwrite)
			{
				// Categories is a copy, so removing inside the loop does not change the sequence
				// being walked. Each removal also deletes that category's archive.
				foreach (ICategory existing in Categories.Where(c => c.Name == category.Name))
					RemoveCategory(existing).Execute();
			}
			// Without overwrite, a category of the same name stays beside the imported one.
			AddCategoryIfUnique(category);
			return category;
		}, null);
		return new RequestWithProgressManager<ICategory>(request);
	}

	public virtual void Dispose()
	{
		// Each category is disposed, but the list is not cleared.
		lock (SyncRoot)
		{
			foreach (ICategory category in _categories)
				category.Dispose();
		}
	}

	internal IShapeLibraryArchive GetArchive()
	{
		return _archive;
	}

	/// <summary>
	/// Reads the library's own configuration (name, access rights) from the archive.
	/// </summary>
	internal void LoadFromArchive()
	{
		// The archive is read outside the lock; only assigning the fields holds SyncRoot.
		IShapeLibraryConfig config = _archive.LoadShapeLibraryConfig();
		lock (SyncRoot)
			LoadConfig(config);
	}

	internal virtual void AddCategoryIfUnique(ICategory item)
	{
		lock (SyncRoot)
		{
			if (!_categories.Contains(item))
				_categories.Add(item);
		}
	}

	internal virtual CategoryBase CreateCategory(ICategoryArchive archive)
	{
		return new CategoryBase(this, archive, CategoryCacheProvider, ShapeCacheProvider);
	}

	/// <summary>
	/// Creates the archive and the object of a new category, not yet added to the library.
	/// </summary>
	protected CategoryBase FindOrCreateCategory(string name)
	{
		CategoryBase category = CreateCategory(_archive.AddCategory(name, _lastModifiedBy));
		category.LoadFromArchive();
		return category;
	}

	protected void Save()
	{
		lock (SyncRoot)
		{
			// The stored config is read first and only Name and AccessRights are overwritten, so
			// its other values are kept. This is called inside ApplyProperties' lock, which the
			// same thread can take again.
			IShapeLibraryConfig config = _archive.LoadShapeLibraryConfig();
			SaveConfig(config);
			_archive.SaveShapeLibraryConfig(config);
		}
	}

	/// <summary>
	/// Sets the properties that differ, saves them when asked and returns the ones that changed.
	/// </summary>
	protected IEnumerable<ShapeLibraryProperty> ApplyProperties(Dictionary<ShapeLibraryProperty, object> properties, bool save)
	{
		var changed = new List<ShapeLibraryProperty>();
		lock (SyncRoot)
		{
			foreach (KeyValuePair<ShapeLibraryProperty, object> pair in properties)
			{
				// Only values that differ count: with _name "A", passing Name "A" changes nothing,
				// saves nothing and raises no event. Values must be a string for Name and the
				// access-rights enum for AccessRights, or the cast throws.
				if (pair.Key == ShapeLibraryProperty.Name && (string)pair.Value != _name)
					_name = (string)pair.Value;
				else if (pair.Key == ShapeLibraryProperty.AccessRights && (ShapeLibraryAccessRights)pair.Value != _accessRights)
					_accessRights = (ShapeLibraryAccessRights)pair.Value;
				else
					continue;
				changed.Add(pair.Key);
			}
			if (changed.Count > 0 && save)
				Save();
		}
		// Events are raised after the lock is released, so handlers can call back into the
		// library.
		if (changed.Count > 0)
			OnPropertiesChanged(changed);
		return changed;
	}

	protected void OnAccessRightsChanged(ShapeLibraryAccessRights accessRights)
	{
		ApplyProperties(new Dictionary<ShapeLibraryProperty, object> { { ShapeLibraryProperty.AccessRights, accessRights } }, true);
	}

	protected virtual void OnPropertiesChanged(IEnumerable<ShapeLibraryProperty> propertiesChanged)
	{
		var handler = PropertiesChanged;
		if (handler != null)
			handler(this, new PropertiesChangedEventArgs<ShapeLibraryProperty>(propertiesChanged));
		// NameChanged is raised after PropertiesChanged and only when Name is among the changed
		// properties.
		if (propertiesChanged.Contains(ShapeLibraryProperty.Name) && NameChanged != null)
			NameChanged(this, EventArgs.Empty);
	}

	protected virtual void OnCategoryAdded(ICategory item)
	{
		var handler = CategoryAdded;
		if (handler != null)
			handler(this, new ItemEventArgs<ICategory>(item));
	}

	protected virtual void OnCategoryRemoved(ICategory item)
	{
		// Items that are not CategoryBase leave the list without any archive being deleted.
		var category = item as CategoryBase;
		if (category != null)
			category.GetCategoryArchive().Delete();
		var handler = CategoryRemoved;
		if (handler != null)
			handler(this, new ItemEventArgs<ICategory>(item));
	}

	protected virtual void LoadConfig(IShapeLibraryConfig config)
	{
		_name = config.Name;
		// A config without access rights gives Administer.
		_accessRights = config.AccessRights ?? ShapeLibraryAccessRights.Administer;
	}

	protected virtual void SaveConfig(IShapeLibraryConfig config)
	{
		config.Name = _name;
		config.AccessRights = _accessRights;
	}

	/// <summary>
	/// Called by a category whose name changed.
	/// </summary>
	internal void SortCategories()
	{
		bool changed;
		lock (SyncRoot)
			changed = _categories.Sort();
		// CategoryOrderChanged is raised outside the lock and only when Sort moved at least one
		// category.
		if (changed && CategoryOrderChanged != null)
			CategoryOrderChanged(this, EventArgs.Empty);
	}
}
