/*
 * Stores a shape as a folder in a shape archive, read and written through lazily loaded
 * configuration and three shared caches. Property getters go through GetPropertyValue: Icon,
 * Preview and Data come from the caches or the archive, and every other property comes from the
 * configuration under the category's lock. Setters build a request around SetLocalProperties,
 * which writes each value, saves the configuration once per batch and raises PropertiesChanged
 * outside the lock. The protected virtual read, write, load and save methods are the points where
 * a derived shape changes where content comes from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Caching;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// A shape stored in a local shape archive: the local shape itself, and the base of the online shape. Icons and
/// previews are kept in the shape cache once read or written, and the data once written, so content that is not
/// stored locally stays in memory.
/// </summary>
internal class ShapeItem : IShape
{
	private readonly ICategory _category;
	private IShapeConfig _config;

	public ShapeItem(ICategory category, IShapeArchive shapeArchive, IShapeCacheProvider shapeCacheProvider)
	{
		if (shapeArchive == null)
			throw new ArgumentNullException("shapeArchive");

		_category = category;
		ShapeArchive = shapeArchive;
		ShapeCacheProvider = shapeCacheProvider;
	}

	public event EventHandler<PropertiesChangedEventArgs<ShapeProperty>> PropertiesChanged;

	public object SyncRoot
	{
		// The lock is the category's own, so locking a shape blocks every shape and operation of
		// that category.
		get { return _category.SyncRoot; }
	}

	public ICategory Category
	{
		get { return _category; }
	}

	public string Name
	{
		get { return GetPropertyValue<string>(ShapeProperty.Name); }
		// The setter runs the request at once, so assigning Name blocks until the configuration is
		// saved.
		set { SetProperty(ShapeProperty.Name, value).Execute(); }
	}

	public string Tags
	{
		get { return GetPropertyValue<string>(ShapeProperty.Tags); }
		set { SetProperty(ShapeProperty.Tags, value).Execute(); }
	}

	public string SortKey { get { return GetPropertyValue<string>(ShapeProperty.SortKey); } }

	public string DataFormat { get { return GetPropertyValue<string>(ShapeProperty.DataFormat); } }

	public string EditShapeName { get { return GetPropertyValue<string>(ShapeProperty.EditShapeName); } }

	public PointF? Position { get { return GetPropertyValue<PointF?>(ShapeProperty.Position); } }

	public Image Icon { get { return GetPropertyValue<Image>(ShapeProperty.Icon); } }

	public Image PreviewImage { get { return GetPropertyValue<Image>(ShapeProperty.Preview); } }

	public Stream Data { get { return GetPropertyValue<Stream>(ShapeProperty.Data); } }

	public int Index
	{
		// Gives -1 while the shape is not in its category's Shapes list.
		get { return _category.Shapes.IndexOf(this); }
	}

	public bool IsReadOnly
	{
		get { return _category.IsReadOnly; }
	}

	public bool ShowName
	{
		get { return _category.ShowShapeNames; }
	}

	public ShapeIconSize IconSize
	{
		get { return _category.ShapeIconSize; }
	}

	/// <summary>
	/// A name for log messages: the shape's folder in its archive.
	/// </summary>
	public string LocalId
	{
		get { return ShapeArchive.Directory; }
	}

	protected IShapeArchive ShapeArchive { get; private set; }

	protected IShapeCacheProvider ShapeCacheProvider { get; private set; }

	/// <summary>
	/// Set while a request downloads this shape's icon, so the background download keeps out.
	/// </summary>
	protected bool DownloadForSameShapeInProgress { get; set; }

	private IShapeConfig Config
	{
		get
		{
			// The configuration is read from the archive on first use only; callers reach this
			// under SyncRoot, which keeps two threads from loading it twice.
			if (_config == null)
				LoadConfig(ShapeArchive.LoadShapeConfig());
			return _config;
		}
	}

	public bool IsDescendantOf(ICategory category)
	{
		return _category == category || _category.IsDescendantOf(category);
	}

	public virtual IRequest<T> GetProperty<T>(ShapeProperty property)
	{
		return new RequestWithProgressManager<T>(new Request<T>(() => GetPropertyValue<T>(property), null));
	}

	public virtual IRequest SetProperty(ShapeProperty property, object value)
	{
		return SetProperties(new Dictionary<ShapeProperty, object> { { property, value } });
	}

	public virtual IRequest SetProperties(Dictionary<ShapeProperty, object> properties)
	{
		return new RequestWithProgressManager(new Request(() => GetChangedProperties(properties, true), null));
	}

	public IRequest<IShape> CopyTo(ICategory category)
	{
		// Only categories derived from CategoryBase are accepted; any other ICategory throws
		// InvalidCastException when the request is created.
		var target = (CategoryBase)category;
		return new RequestWithProgressManager<IShape>(new Request<IShape>(() =>
		{
			// The archive copies the shape's folder first; the new item then reads its
			// configuration from that copy before it joins the target category.
			ShapeItem shape = target.CreateShape(ShapeArchive.CopyTo(target.GetCategoryArchive()));
			shape.LoadFromArchive();
			target.AddShapeItem(shape);
			return shape;
		}, null));
	}

	public IRequest<bool> MoveTo(ICategory category)
	{
		return new RequestWithProgressManager<bool>(new Request<bool>(() =>
		{
			// The copy runs first, so if it throws, the shape stays in its category; a failed
			// removal leaves both the copy and the original.
			CopyTo(category).Execute();
			return _category.RemoveShape(this).Execute();
		}, null));
	}

	public virtual void Dispose()
	{
		// Removes this shape's entries from the three shared caches; Remove does not dispose the
		// cached images or stream.
		ResetLocalCachedFiles();
	}

	internal IShapeArchive GetShapeArchive()
	{
		return ShapeArchive;
	}

	internal void LoadFromArchive()
	{
		// The configuration is loaded under the lock, but the icon refresh runs outside it, so a
		// derived refresh that downloads does not hold the category's lock.
		lock (SyncRoot)
			LoadConfig(ShapeArchive.LoadShapeConfig());
		RefreshIconIfNeeded();
	}

	/// <summary>
	/// Sets the properties of a new shape.
	/// </summary>
	internal void InitializeProperties(Dictionary<ShapeProperty, object> properties)
	{
		GetChangedProperties(properties, true);
	}

	/// <summary>
	/// Drops the icon, preview and data kept in memory, so they are read again.
	/// </summary>
	protected void ResetLocalCachedFiles()
	{
		ShapeCacheProvider.GetPreviewImageCache().Remove(this);
		ShapeCacheProvider.GetThumbnailImageCache().Remove(this);
		ShapeCacheProvider.GetShapeDataCache().Remove(this);
	}

	protected virtual T GetPropertyValue<T>(ShapeProperty property)
	{
		switch (property)
		{
			case ShapeProperty.Icon:
				// Icon and Preview each use their own cache, so one never returns the other's
				// image.
				return (T)(object)ReadImage(ShapeCacheProvider.GetPreviewImageCache(), ReadIconStream);
			case ShapeProperty.Preview:
				return (T)(object)ReadImage(ShapeCacheProvider.GetThumbnailImageCache(), ReadPreviewStream);
			case ShapeProperty.Data:
				Stream data;
				// Cached data is always the MemoryStream copy made by WriteData. Each read gets a
				// new read-only stream over its bytes, so callers cannot move or change the cached
				// stream.
				if (ShapeCacheProvider.GetShapeDataCache().TryGetValue(this, out data))
					return (T)(object)new MemoryStream(((MemoryStream)data).ToArray(), false);
				// Data read from the archive is returned uncached, so each call reads the archive
				// again.
				return (T)(object)ReadDataStream();
			default:
				lock (SyncRoot)
					return (T)GetConfigValue(property);
		}
	}

	/// <summary>
	/// Sets the property locally only: the online shape stores what it downloaded through here.
	/// </summary>
	protected virtual bool SetPropertyValue(ShapeProperty property, object value, bool retryOnLocalError = true)
	{
		// The retry flag is not read here; it only reaches derived overrides.
		return SetLocalProperties(new Dictionary<ShapeProperty, object> { { property, value } }).Any();
	}

	protected virtual IEnumerable<ShapeProperty> GetChangedProperties(Dictionary<ShapeProperty, object> properties, bool retryOnLocalError = true)
	{
		return SetLocalProperties(properties);
	}

	/// <summary>
	/// Sets the properties locally and returns the ones that changed. Icon and preview (an Image, a Stream or null
	/// to remove) and data are always written.
	/// </summary>
	private IEnumerable<ShapeProperty> SetLocalProperties(Dictionary<ShapeProperty, object> properties)
	{
		var changed = new List<ShapeProperty>();
		lock (SyncRoot)
		{
			bool configChanged = false;
			foreach (KeyValuePair<ShapeProperty, object> pair in properties)
			{
				// Icon, Preview and Data are written and reported as changed even when the value
				// is the same; only configuration values are compared first.
				if (pair.Key == ShapeProperty.Icon)
					WriteImage(ShapeCacheProvider.GetPreviewImageCache(), pair.Value, WriteIconStream);
				else if (pair.Key == ShapeProperty.Preview)
					WriteImage(ShapeCacheProvider.GetThumbnailImageCache(), pair.Value, WritePreviewStream);
				else if (pair.Key == ShapeProperty.Data)
					WriteData((Stream)pair.Value);
				else if (Equals(GetConfigValue(pair.Key), pair.Value))
					continue;
				else
				{
					// For example, setting Name to its current value and Tags to a new one reports
					// only Tags, saves the configuration once and does not re-sort the category.
					SetConfigValue(pair.Key, pair.Value);
					configChanged = true;
				}
				changed.Add(pair.Key);
			}
			if (configChanged)
			{
				// SaveConfig lets a derived shape copy its own state into the configuration before
				// the archive writes it.
				SaveConfig(Config);
				ShapeArchive.SaveShapeConfig(Config);
			}
		}
		// Listeners are told after the lock is released, so a handler that reads the shape or its
		// category does not run under the lock.
		if (changed.Count > 0)
			OnPropertiesChanged(changed);
		return changed;
	}

	protected virtual void LoadConfig(IShapeConfig config)
	{
		_config = config;
	}

	/// <summary>
	/// The properties live in the configuration object itself, so there is nothing more to write.
	/// </summary>
	protected virtual void SaveConfig(IShapeConfig config)
	{
	}

	protected virtual Stream ReadIconStream()
	{
		return ShapeArchive.LoadShapeIcon();
	}

	protected virtual void WriteIconStream(Stream stream)
	{
		ShapeArchive.SaveShapeIcon(stream);
	}

	protected virtual Stream ReadPreviewStream()
	{
		return ShapeArchive.LoadShapePreviewImage();
	}

	protected virtual void WritePreviewStream(Stream stream)
	{
		ShapeArchive.SaveShapePreviewImage(stream);
	}

	protected virtual Stream ReadDataStream()
	{
		return ShapeArchive.LoadShapeData();
	}

	protected virtual void WriteDataStream(Stream stream)
	{
		ShapeArchive.SaveShapeData(stream);
	}

	protected virtual void OnPropertiesChanged(IEnumerable<ShapeProperty> properties)
	{
		var handler = PropertiesChanged;
		if (handler != null)
			handler(this, new PropertiesChangedEventArgs<ShapeProperty>(properties));
		// A change to Name or SortKey re-sorts the category, which changes the shape's Index.
		if (properties.Contains(ShapeProperty.Name) || properties.Contains(ShapeProperty.SortKey))
			((CategoryBase)_category).SortShapes();
	}

	/// <summary>
	/// Called once the shape is read from its archive; a local shape's icon is always current.
	/// </summary>
	protected virtual void RefreshIconIfNeeded()
	{
	}

	protected virtual IRequest<Image> DownloadShapeIconAsync()
	{
		// A local shape has nothing to download, so the request just reads the icon through the
		// cache.
		return new Request<Image>(() => GetPropertyValue<Image>(ShapeProperty.Icon), null);
	}

	private object GetConfigValue(ShapeProperty property)
	{
		switch (property)
		{
			case ShapeProperty.Name: return Config.Name;
			case ShapeProperty.SortKey: return Config.SortKey;
			case ShapeProperty.Tags: return Config.Tags;
			case ShapeProperty.Position: return Config.Position;
			case ShapeProperty.DataFormat: return Config.DataFormat;
			case ShapeProperty.EditShapeName: return Config.EditShapeName;
			// Icon, Preview and Data are never stored in the configuration, so they throw here.
			default: throw new ArgumentOutOfRangeException("property");
		}
	}

	private void SetConfigValue(ShapeProperty property, object value)
	{
		switch (property)
		{
			case ShapeProperty.Name: Config.Name = (string)value; break;
			case ShapeProperty.SortKey: Config.SortKey = (string)value; break;
			case ShapeProperty.Tags: Config.Tags = (string)value; break;
			case ShapeProperty.Position: Config.Position = (PointF?)value; break;
			case ShapeProperty.DataFormat: Config.DataFormat = (string)value; break;
			case ShapeProperty.EditShapeName: Config.EditShapeName = (string)value; break;
			default: throw new ArgumentOutOfRangeException("property");
		}
	}

	private Image ReadImage(ICache<IShape, Image> cache, Func<Stream> read)
	{
		Image image;
		// A missing icon is cached as null too, so later reads return null without reading the
		// archive again until the entry is removed.
		if (cache.TryGetValue(this, out image))
			return image;
		// The stream is disposed once the image is made, so CreateImageFromStream must not keep
		// depending on it.
		using (Stream stream = read())
			image = stream != null ? Utils.CreateImageFromStream(stream) : null;
		cache.Set(this, image);
		return image;
	}

	/// <summary>
	/// Writes an image given as an Image or as a Stream (null removes it) and keeps it in the cache.
	/// </summary>
	private void WriteImage(ICache<IShape, Image> cache, object value, Action<Stream> write)
	{
		// An Image is first encoded to a PNG stream. A Stream passed in stays the caller's and is
		// not disposed here.
		Stream stream = value is Image ? Utils.GetPngFileStream((Image)value) : (Stream)value;
		Image image = null;
		if (stream != null)
		{
			// Making the image reads the stream, so its position is set back to zero both before
			// and after, and the archive then writes it from the start. This needs a seekable
			// stream.
			stream.Position = 0;
			image = Utils.CreateImageFromStream(stream);
			stream.Position = 0;
		}
		// A null stream is passed on to the archive, and the cache then holds null for this shape.
		write(stream);
		cache.Set(this, image);
		if (value is Image)
			stream.Dispose();
	}

	private void WriteData(Stream data)
	{
		MemoryStream copy = null;
		if (data != null)
		{
			// The copy separates the cache from the caller's stream, which may be closed or reused
			// later. The caller's position is reset to zero.
			copy = new MemoryStream();
			data.Position = 0;
			data.CopyTo(copy);
			data.Position = 0;
			copy.Position = 0;
		}
		// With null data the archive is written with null and the cached copy is dropped, so the
		// next read goes to the archive.
		WriteDataStream(copy);
		if (copy != null)
			ShapeCacheProvider.GetShapeDataCache().Set(this, copy);
		else
			ShapeCacheProvider.GetShapeDataCache().Remove(this);
	}
}
