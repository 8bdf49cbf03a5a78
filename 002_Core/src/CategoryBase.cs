/*
 * Models one node of a category tree backed by an ICategoryArchive. Sub-categories and shapes are
 * held in sorted lists, properties are read from and written to a configuration loaded on first
 * use, and icon and screenshot images go through shared caches. Most mutators return a request
 * that does nothing until it is executed. Reads and writes of shared state lock the library's
 * SyncRoot, so one lock guards the whole tree, while events are raised after that lock is
 * released. LoadFromArchive builds each sub-category and shape from its own archive, recursively,
 * before adding it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Caching;
using Lantevex.QuataTor.Common.Utilities.Collections;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// A category stored in a local category archive: the local category itself, and the base of the online category.
/// Its properties live in its configuration; it locks on its library's SyncRoot.
/// </summary>
internal class CategoryBase : ICategory
{
	internal static readonly IComparer<ICategory> NameComparer = new CategoryNameComparer();

	private static readonly IComparer<IShape> ShapeComparer = new ShapeSortComparer();

	/// <summary>
	/// Never null, because the constructor rejects a null archive; _config stays null until Config
	/// or LoadConfig fills it.
	/// </summary>
	private readonly ICategoryArchive _archive;
	private ICategoryConfig _config;

	protected readonly IShapeLibrary _shapeLibrary;
	protected readonly ICategory _parentCategory;
	/// <summary>
	/// In this class every access to these two lists holds SyncRoot, and Categories and Shapes hand
	/// out only copies.
	/// </summary>
	protected readonly SortedItemList<ICategory> _categories;
	protected readonly SortedItemList<IShape> _shapes;

	public CategoryBase(IShapeLibrary shapeLibrary, ICategoryArchive archive, ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider)
		: this(shapeLibrary, null, archive, categoryCacheProvider, shapeCacheProvider)
	{
	}

	/// <summary>
	/// parentCategory must not be null, because its ShapeLibrary is read here; root categories use
	/// the other constructor.
	/// </summary>
	public CategoryBase(ICategory parentCategory, ICategoryArchive archive, ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider)
		: this(parentCategory.ShapeLibrary, parentCategory, archive, categoryCacheProvider, shapeCacheProvider)
	{
	}

	private CategoryBase(IShapeLibrary shapeLibrary, ICategory parentCategory, ICategoryArchive archive, ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider)
	{
		if (archive == null)
			throw new ArgumentNullException("archive");

		_shapeLibrary = shapeLibrary;
		_parentCategory = parentCategory;
		_archive = archive;
		CategoryCacheProvider = categoryCacheProvider;
		ShapeCacheProvider = shapeCacheProvider;
		// The removal callbacks passed here delete the removed item's archive, so removing from
		// these lists deletes stored content.
		_categories = new SortedItemList<ICategory>(NameComparer, OnCategoryAdded, OnCategoryRemoved);
		_shapes = new SortedItemList<IShape>(ShapeComparer, OnShapeAdded, OnShapeRemoved);
	}

	public event EventHandler NameChanged;

	public event EventHandler IsExpandedChanged;

	public event EventHandler<ItemEventArgs<ICategory>> CategoryAdded;

	public event EventHandler<ItemEventArgs<ICategory>> CategoryRemoved;

	public event EventHandler<ItemEventArgs<IShape>> ShapeAdded;

	public event EventHandler<ItemEventArgs<IShape>> ShapeRemoved;

	public event EventHandler CategoryOrderChanged;

	public event EventHandler ShapeOrderChanged;

	public event EventHandler<PropertiesChangedEventArgs<CategoryProperty>> PropertiesChanged;

	/// <summary>
	/// One object for every category of a library, so locking it in a sub-category also excludes
	/// the parent and the library. Monitor locks are reentrant, so nested calls such as
	/// LoadFromArchive on children taking the same lock do not deadlock.
	/// </summary>
	public object SyncRoot
	{
		get { return _shapeLibrary.SyncRoot; }
	}

	public IShapeLibrary ShapeLibrary
	{
		get { return _shapeLibrary; }
	}

	public ICategory ParentCategory
	{
		get { return _parentCategory; }
	}

	public ICategory RootCategory
	{
		// Follows parents recursively and returns the category whose parent is null.
		get { return _parentCategory == null ? this : _parentCategory.RootCategory; }
	}

	public IList<ICategory> Categories
	{
		// The copy is taken under the lock, so callers can enumerate it while other threads add or
		// remove items.
		get { lock (SyncRoot) return _categories.ToList(); }
	}

	public IList<IShape> Shapes
	{
		get { lock (SyncRoot) return _shapes.ToList(); }
	}

	protected ICategoryCacheProvider CategoryCacheProvider { get; private set; }

	protected IShapeCacheProvider ShapeCacheProvider { get; private set; }

	public string Name
	{
		get { lock (SyncRoot) return Config.Name; }
		// The setter builds a request and executes it at once, so the archive write and the change
		// events happen synchronously.
		set { SetProperty(CategoryProperty.Name, value).Execute(); }
	}

	public bool ShowShapeNames
	{
		get { lock (SyncRoot) return Config.ShowShapeNames; }
		set { SetProperty(CategoryProperty.ShowShapeNames, value).Execute(); }
	}

	public ShapeIconSize ShapeIconSize
	{
		// The configuration stores the size as an int, which is cast to the enum here.
		get { lock (SyncRoot) return (ShapeIconSize)Config.ShapeIconSize; }
		set { SetProperty(CategoryProperty.ShapeIconSize, value).Execute(); }
	}

	/// <summary>
	/// Kept in the local configuration only.
	/// </summary>
	public bool IsExpanded
	{
		get { lock (SyncRoot) return Config.IsExpanded; }
		// Returns early when the value is unchanged, so nothing is written and no event fires. The
		// event is raised only after the lock is released.
		set
		{
			lock (SyncRoot)
			{
				if (Config.IsExpanded == value)
					return;
				Config.IsExpanded = value;
				RefreshCategoryArchiveMetas();
			}
			var handler = IsExpandedChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	public string SortKey { get { lock (SyncRoot) return Config.SortKey; } }

	public string Tags { get { lock (SyncRoot) return Config.Tags; } }

	public string Description { get { lock (SyncRoot) return Config.Description; } }

	public decimal Cost { get { lock (SyncRoot) return Config.Cost; } }

	public bool IsPaid { get { lock (SyncRoot) return Config.IsPaid; } }

	public bool IsPublic { get { lock (SyncRoot) return Config.IsPublic; } }

	public int TrialShapesPerCategory { get { lock (SyncRoot) return Config.TrialShapesPerCategory; } }

	public string LastModifiedBy { get { lock (SyncRoot) return Config.LastModifiedBy; } }

	public bool IsReadOnly
	{
		get { return _shapeLibrary.IsReadOnly; }
	}

	public virtual Image Icon
	{
		// Served from the thumbnail cache after the first read; only a miss opens the archive
		// stream.
		get { return ReadImage(CategoryCacheProvider.GetCategoryThumbnailCache(), OpenIconStream); }
		set { UpdateProperty(CategoryProperty.Icon, value); }
	}

	public virtual Image Screenshot
	{
		get { return ReadImage(CategoryCacheProvider.GetCategoryPreviewCache(), OpenScreenshotStream); }
		set { UpdateProperty(CategoryProperty.Screenshot, value); }
	}

	/// <summary>
	/// The configuration, read from the archive on first use.
	/// </summary>
	private ICategoryConfig Config
	{
		// Not locked here, but every caller in this class already holds SyncRoot, so the archive
		// is read only once.
		get
		{
			if (_config == null)
				LoadConfig(_archive.LoadCategoryConfig());
			return _config;
		}
	}

	public bool IsDescendantOf(ICategory category)
	{
		// Starts at the parent, so a category is never its own descendant. The comparison is by
		// reference.
		for (ICategory parent = _parentCategory; parent != null; parent = parent.ParentCategory)
		{
			if (parent == category)
				return true;
		}
		return false;
	}

	public virtual IRequest SetProperty(CategoryProperty property, object value)
	{
		return SetProperties(new Dictionary<CategoryProperty, object> { { property, value } });
	}

	public virtual IRequest SetProperties(Dictionary<CategoryProperty, object> properties)
	{
		// UpdateProperties runs with checkIfForced true, so values equal to the stored ones are
		// skipped and produce no event.
		return new RequestWithProgressManager(new Request(() => UpdateProperties(properties, true), null));
	}

	public virtual IRequest<ICategory> AddCategory(string name)
	{
		// The sub-category's archive is created and loaded before it is added under the lock, and
		// then this category's configuration is rewritten.
		return new RequestWithProgressManager<ICategory>(new Request<ICategory>(() =>
		{
			CategoryBase category = CreateCategory(name);
			lock (SyncRoot)
				_categories.Add(category);
			OnCategoriesChanged();
			return category;
		}, null));
	}

	public virtual IRequest<IShape> AddShape(Image icon, Image screenshot, Stream data, string dataFormat, string editShapeName, PointF? position, string name = null, string tags = "")
	{
		// A null or empty name is replaced by the default name plus the first free number, chosen
		// through GenerateShapeName.
		return new RequestWithProgressManager<IShape>(new Request<IShape>(() =>
			AddShapeCore(!string.IsNullOrEmpty(name) ? name : GenerateShapeName(Strings.ShapeDefaultName), icon, screenshot, data, dataFormat, editShapeName, position, tags), null));
	}

	/// <summary>
	/// Removes the sub-category; its archive is deleted with it.
	/// </summary>
	public virtual IRequest<bool> RemoveCategory(ICategory category)
	{
		// Returns the list's result, so removing a category that is not a child gives false and
		// deletes nothing.
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			lock (SyncRoot)
				return _categories.Remove(category);
		}, null));
	}

	public virtual IRequest<bool> RemoveShape(IShape shape)
	{
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			lock (SyncRoot)
				return _shapes.Remove(shape);
		}, null));
	}

	/// <summary>
	/// Copies the category with its content under another category; beforeWriting sees the copy before it is read
	/// and added.
	/// </summary>
	public virtual IRequest<ICategory> CopyTo(ICategory newParent, Action<ICategory> beforeWriting)
	{
		// newParent must be a CategoryBase; any other ICategory makes this cast throw
		// InvalidCastException.
		var parent = (CategoryBase)newParent;
		Request<ICategory> request = null;
		// request is declared before it is assigned so the lambda can report the archive copy's
		// progress through it. The lambda runs only when the request executes, after the
		// assignment.
		request = new Request<ICategory>(() =>
		{
			// Created through the new parent, so the copy becomes its child and takes its cache
			// providers.
			CategoryBase category = parent.CreateCategory(_archive.CopyTo(parent._archive, progress => request.OnProgress(progress)));
			if (beforeWriting != null)
				beforeWriting(category);
			// Loading after beforeWriting means whatever the callback saved to the copy's archive
			// is read back. For example, SetSource writes LastModifiedBy, and this load reads it
			// again.
			category.LoadFromArchive();
			lock (parent.SyncRoot)
				parent._categories.Add(category);
			return category;
		}, null);
		return new RequestWithProgressManager<ICategory>(request);
	}

	/// <summary>
	/// Copies the category with its content into a library as a root category.
	/// </summary>
	public virtual IRequest<ICategory> CopyTo(IShapeLibrary newLibrary, Action<ICategory> beforeWriting = null, bool copyIdOnline = false)
	{
		// newLibrary must be a ShapeLibraryBase. The copy is added through AddCategoryIfUnique
		// instead of a plain list add.
		var library = (ShapeLibraryBase)newLibrary;
		Request<ICategory> request = null;
		request = new Request<ICategory>(() =>
		{
			CategoryBase category = library.CreateCategory(_archive.CopyTo(library.GetArchive(), progress => request.OnProgress(progress)));
			if (beforeWriting != null)
				beforeWriting(category);
			category.LoadFromArchive();
			library.AddCategoryIfUnique(category);
			return category;
		}, null);
		return new RequestWithProgressManager<ICategory>(request);
	}

	public IRequest<bool> MoveTo(ICategory newParent)
	{
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			// The original is removed only after the copy has executed. Removing it deletes its
			// archive through the removal callback.
			CopyTo(newParent, null).Execute();
			return RemoveFromParent();
		}, null));
	}

	public IRequest<bool> MoveTo(IShapeLibrary newLibrary)
	{
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			CopyTo(newLibrary).Execute();
			return RemoveFromParent();
		}, null));
	}

	public virtual void Dispose()
	{
		// Children are disposed recursively under the lock. This category's own cache entries are
		// removed after the lock is released.
		lock (SyncRoot)
		{
			foreach (ICategory category in _categories)
				category.Dispose();
			foreach (IShape shape in _shapes)
				shape.Dispose();
		}
		CategoryCacheProvider.GetCategoryThumbnailCache().Remove(this);
		CategoryCacheProvider.GetCategoryPreviewCache().Remove(this);
	}

	internal void AddShapeItem(ShapeItem shape)
	{
		lock (SyncRoot)
			_shapes.Add(shape);
	}

	internal ICategoryArchive GetCategoryArchive()
	{
		return _archive;
	}

	/// <summary>
	/// Reads the configuration, the sub-categories and the shapes from the archive.
	/// </summary>
	internal void LoadFromArchive()
	{
		// Replaces _config with a fresh read, and the whole tree load holds the library lock.
		lock (SyncRoot)
		{
			LoadConfig(_archive.LoadCategoryConfig());
			foreach (ICategoryArchive archive in _archive.GetSubCategories())
			{
				// Each child is loaded completely before it is added, so handlers of the add never
				// see a half-loaded category.
				CategoryBase category = CreateCategory(archive);
				category.LoadFromArchive();
				_categories.Add(category);
			}
			foreach (IShapeArchive archive in _archive.GetShapes())
			{
				ShapeItem shape = CreateShape(archive);
				shape.LoadFromArchive();
				_shapes.Add(shape);
			}
		}
	}

	/// <summary>
	/// Records where the category came from, as its last author.
	/// </summary>
	internal void SetSource(string source)
	{
		// Goes through the configuration directly, not through ApplyProperties, so no
		// PropertiesChanged event is raised.
		lock (SyncRoot)
		{
			Config.LastModifiedBy = source;
			RefreshCategoryArchiveMetas();
		}
	}

	/// <summary>
	/// Counts the shapes of this category and of all categories below it.
	/// </summary>
	internal int CountShapes()
	{
		// Recursive sum. For example, three own shapes plus two sub-categories counting 2 and 4
		// gives 9. Every child must be a CategoryBase.
		lock (SyncRoot)
			return _shapes.Count + _categories.Sum(category => ((CategoryBase)category).CountShapes());
	}

	/// <summary>
	/// Virtual factories, so a subclass can substitute its own shape and category types while the
	/// loading code stays the same.
	/// </summary>
	internal virtual ShapeItem CreateShape(IShapeArchive archive)
	{
		return new ShapeItem(this, archive, ShapeCacheProvider);
	}

	protected virtual CategoryBase CreateCategory(ICategoryArchive archive)
	{
		return new CategoryBase((ICategory)this, archive, CategoryCacheProvider, ShapeCacheProvider);
	}

	/// <summary>
	/// Creates the archive and the object of a new sub-category, not yet added.
	/// </summary>
	protected CategoryBase CreateCategory(string name)
	{
		// AddSubCategory creates the archive first, and LoadFromArchive then reads the new
		// configuration it holds.
		CategoryBase category = CreateCategory(_archive.AddSubCategory(name));
		category.LoadFromArchive();
		return category;
	}

	/// <summary>
	/// Writes a new shape to the archive and adds it.
	/// </summary>
	protected ShapeItem AddShapeCore(string name, Image icon, Image screenshot, Stream data, string dataFormat, string editShapeName, PointF? position, string tags)
	{
		// The archive entry is created under the name, the properties are set, and only then is
		// the shape added, so add handlers see it complete.
		ShapeItem shape = CreateShape(_archive.AddShape(name));
		shape.InitializeProperties(new Dictionary<ShapeProperty, object>
		{
			{ ShapeProperty.Icon, icon },
			{ ShapeProperty.Preview, screenshot },
			{ ShapeProperty.Data, data },
			{ ShapeProperty.DataFormat, dataFormat },
			{ ShapeProperty.EditShapeName, editShapeName },
			{ ShapeProperty.Position, position },
			{ ShapeProperty.Tags, tags },
		});
		AddShapeItem(shape);
		return shape;
	}

	/// <summary>
	/// The base name, or the base name with the first free number: "Shape", "Shape 2", ...
	/// </summary>
	protected string GenerateShapeName(string baseName)
	{
		lock (SyncRoot)
		{
			string name = baseName;
			// The lambda reads the current name on each test. With "Shape" and "Shape 2" taken,
			// name becomes "Shape 2" and then "Shape 3", which is free, so "Shape 3" is returned.
			for (int i = 2; _shapes.Any(shape => shape.Name == name); i++)
				name = baseName + " " + i;
			return name;
		}
	}

	protected void OnCategoriesChanged()
	{
		RefreshCategoryArchiveMetas();
	}

	/// <summary>
	/// Writes the configuration to the archive.
	/// </summary>
	protected void RefreshCategoryArchiveMetas()
	{
		lock (SyncRoot)
		{
			// The SaveConfig hook runs before the archive write, so a subclass can copy its own
			// state into the configuration first. In this class the hook does nothing.
			SaveConfig(Config);
			_archive.SaveCategoryConfig(Config);
		}
	}

	protected virtual IEnumerable<CategoryProperty> UpdateProperties(Dictionary<CategoryProperty, object> properties, bool checkIfForced = true)
	{
		return ApplyProperties(properties, checkIfForced);
	}

	protected virtual bool UpdateProperty(CategoryProperty property, object value, bool checkIfForced = true)
	{
		// True when anything changed. Icon and Screenshot always count as changed.
		return ApplyProperties(new Dictionary<CategoryProperty, object> { { property, value } }, checkIfForced).Any();
	}

	protected virtual void OnPropertiesUpdated(IEnumerable<CategoryProperty> changedProperties)
	{
		var handler = PropertiesChanged;
		if (handler != null)
			handler(this, new PropertiesChangedEventArgs<CategoryProperty>(changedProperties));
		// NameChanged follows PropertiesChanged and fires only when Name is among the changed
		// properties.
		if (changedProperties.Contains(CategoryProperty.Name) && NameChanged != null)
			NameChanged(this, EventArgs.Empty);
		// A new name or sort key can move this category, so the list holding it (the parent's or
		// the library's) is re-sorted.
		if (changedProperties.Contains(CategoryProperty.Name) || changedProperties.Contains(CategoryProperty.SortKey))
		{
			if (_parentCategory != null)
				((CategoryBase)_parentCategory).SortCategories();
			else
				((ShapeLibraryBase)_shapeLibrary).SortCategories();
		}
	}

	protected virtual void OnCategoryAdded(ICategory category)
	{
		var handler = CategoryAdded;
		if (handler != null)
			handler(this, new ItemEventArgs<ICategory>(category));
	}

	protected virtual void OnCategoryRemoved(ICategory category)
	{
		((CategoryBase)category)._archive.Delete();
		var handler = CategoryRemoved;
		if (handler != null)
			handler(this, new ItemEventArgs<ICategory>(category));
	}

	protected virtual void OnShapeAdded(IShape shape)
	{
		var handler = ShapeAdded;
		if (handler != null)
			handler(this, new ItemEventArgs<IShape>(shape));
	}

	protected virtual void OnShapeRemoved(IShape shape)
	{
		((ShapeItem)shape).GetShapeArchive().Delete();
		var handler = ShapeRemoved;
		if (handler != null)
			handler(this, new ItemEventArgs<IShape>(shape));
	}

	protected virtual void LoadConfig(ICategoryConfig config)
	{
		// A subclass can override this to read extra state from the configuration as it is loaded.
		_config = config;
	}

	/// <summary>
	/// The properties live in the configuration object itself, so there is nothing more to write.
	/// </summary>
	protected virtual void SaveConfig(ICategoryConfig config)
	{
	}

	protected virtual Stream OpenIconStream()
	{
		return _archive.LoadCategoryIcon();
	}

	protected virtual void SaveIconStream(Stream value)
	{
		_archive.SaveCategoryIcon(value);
	}

	protected virtual Stream OpenScreenshotStream()
	{
		return _archive.LoadCategoryScreenshot();
	}

	protected virtual void SaveScreenshotStream(Stream value)
	{
		_archive.SaveCategoryScreenshot(value);
	}

	internal void SortCategories()
	{
		bool changed;
		lock (SyncRoot)
			changed = _categories.Sort();
		// Sort reports whether the order moved; the event fires only then, outside the lock.
		if (changed && CategoryOrderChanged != null)
			CategoryOrderChanged(this, EventArgs.Empty);
	}

	internal void SortShapes()
	{
		bool changed;
		lock (SyncRoot)
			changed = _shapes.Sort();
		if (changed && ShapeOrderChanged != null)
			ShapeOrderChanged(this, EventArgs.Empty);
	}

	/// <summary>
	/// Sets the given properties locally and saves them. With checkIfForced, only values that differ count as
	/// changed; icon and screenshot (an Image, a Stream or null to remove) are always written.
	/// </summary>
	private IEnumerable<CategoryProperty> ApplyProperties(Dictionary<CategoryProperty, object> properties, bool checkIfForced)
	{
		var changed = new List<CategoryProperty>();
		lock (SyncRoot)
		{
			foreach (KeyValuePair<CategoryProperty, object> pair in properties)
			{
				// Icon and Screenshot skip the equality test, so they are written and reported
				// even when unchanged.
				if (pair.Key == CategoryProperty.Icon)
					WriteImage(CategoryCacheProvider.GetCategoryThumbnailCache(), pair.Value, SaveIconStream);
				else if (pair.Key == CategoryProperty.Screenshot)
					WriteImage(CategoryCacheProvider.GetCategoryPreviewCache(), pair.Value, SaveScreenshotStream);
				else if (checkIfForced && Equals(GetConfigValue(pair.Key), pair.Value))
					continue;
				else
					SetConfigValue(pair.Key, pair.Value);
				changed.Add(pair.Key);
			}
			// The configuration is saved once for the whole batch, not once per property.
			if (changed.Count > 0)
				RefreshCategoryArchiveMetas();
		}
		// Handlers run after the lock is released, although they may re-sort the parent, which
		// locks again.
		if (changed.Count > 0)
			OnPropertiesUpdated(changed);
		return changed;
	}

	private object GetConfigValue(CategoryProperty property)
	{
		switch (property)
		{
			case CategoryProperty.Name: return Config.Name;
			case CategoryProperty.SortKey: return Config.SortKey;
			// Returns the enum, not the stored int, so it compares equal to a ShapeIconSize value
			// passed in.
			case CategoryProperty.ShapeIconSize: return (ShapeIconSize)Config.ShapeIconSize;
			case CategoryProperty.ShowShapeNames: return Config.ShowShapeNames;
			case CategoryProperty.Slug: return Config.Slug;
			case CategoryProperty.Author: return Config.Author;
			case CategoryProperty.AuthorWebsite: return Config.AuthorWebsite;
			case CategoryProperty.License: return Config.License;
			case CategoryProperty.LicenseLink: return Config.LicenseLink;
			case CategoryProperty.Description: return Config.Description;
			case CategoryProperty.Tags: return Config.Tags;
			case CategoryProperty.IsPaid: return Config.IsPaid;
			case CategoryProperty.Cost: return Config.Cost;
			case CategoryProperty.IsPublic: return Config.IsPublic;
			case CategoryProperty.IsFeatured: return Config.IsFeatured;
			case CategoryProperty.TrialShapesPerCategory: return Config.TrialShapesPerCategory;
			case CategoryProperty.ShapeCount: return Config.ShapeCount;
			// Icon and Screenshot never get here, because ApplyProperties handles them before
			// asking for a value.
			default: throw new ArgumentOutOfRangeException("property");
		}
	}

	private void SetConfigValue(CategoryProperty property, object value)
	{
		switch (property)
		{
			// A value of the wrong type throws InvalidCastException. ShapeIconSize expects the
			// enum and stores its int value.
			case CategoryProperty.Name: Config.Name = (string)value; break;
			case CategoryProperty.SortKey: Config.SortKey = (string)value; break;
			case CategoryProperty.ShapeIconSize: Config.ShapeIconSize = (int)(ShapeIconSize)value; break;
			case CategoryProperty.ShowShapeNames: Config.ShowShapeNames = (bool)value; break;
			case CategoryProperty.Slug: Config.Slug = (string)value; break;
			case CategoryProperty.Author: Config.Author = (string)value; break;
			case CategoryProperty.AuthorWebsite: Config.AuthorWebsite = (string)value; break;
			case CategoryProperty.License: Config.License = (string)value; break;
			case CategoryProperty.LicenseLink: Config.LicenseLink = (string)value; break;
			case CategoryProperty.Description: Config.Description = (string)value; break;
			case CategoryProperty.Tags: Config.Tags = (string)value; break;
			case CategoryProperty.IsPaid: Config.IsPaid = (bool)value; break;
			case CategoryProperty.Cost: Config.Cost = (decimal)value; break;
			case CategoryProperty.IsPublic: Config.IsPublic = (bool)value; break;
			case CategoryProperty.IsFeatured: Config.IsFeatured = (bool)value; break;
			case CategoryProperty.TrialShapesPerCategory: Config.TrialShapesPerCategory = (int)value; break;
			case CategoryProperty.ShapeCount: Config.ShapeCount = (int)value; break;
			default: throw new ArgumentOutOfRangeException("property");
		}
	}

	private Image ReadImage(ICache<ICategory, Image> cache, Func<Stream> open)
	{
		Image image;
		// The cache is checked without SyncRoot, because ObjectCache locks its own dictionary.
		if (cache.TryGetValue(this, out image))
			return image;
		lock (SyncRoot)
		{
			// The stream is disposed after decoding. A missing stream gives null, and that null is
			// cached too, so with ObjectCache the archive is not asked again until the image is
			// written.
			using (Stream stream = open())
				image = stream != null ? Utils.CreateImageFromStream(stream) : null;
		}
		cache.Set(this, image);
		return image;
	}

	/// <summary>
	/// Writes an image given as an Image or as a Stream (null removes it) and keeps it in the cache.
	/// </summary>
	private void WriteImage(ICache<ICategory, Image> cache, object value, Action<Stream> write)
	{
		// An Image is first encoded as a PNG stream; a Stream is used as given, and null removes
		// the stored image.
		Stream stream = value is Image ? Utils.GetPngFileStream((Image)value) : (Stream)value;
		Image image = null;
		if (stream != null)
		{
			// Decoding moves the stream, so it is rewound both before decoding and before the
			// archive write.
			stream.Position = 0;
			image = Utils.CreateImageFromStream(stream);
			stream.Position = 0;
		}
		write(stream);
		cache.Set(this, image);
		// Only a stream made here from an Image is disposed; a stream passed in by the caller is
		// left open.
		if (value is Image)
			stream.Dispose();
	}

	private bool RemoveFromParent()
	{
		// Executes the removal at once through whichever holder owns this category: the parent
		// category or the library.
		return _parentCategory != null ? _parentCategory.RemoveCategory(this).Execute() : _shapeLibrary.RemoveCategory(this).Execute();
	}

	/// <summary>
	/// Categories are kept in the natural order of their names.
	/// </summary>
	private sealed class CategoryNameComparer : IComparer<ICategory>
	{
		private readonly NaturalSortComparer _comparer = new NaturalSortComparer();

		public int Compare(ICategory x, ICategory y)
		{
			return _comparer.Compare(x.Name, y.Name);
		}
	}
}
