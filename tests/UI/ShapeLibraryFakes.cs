/*
 * Provides in-memory fakes of the shape library model: a collection that is a list of libraries,
 * libraries and categories that hold plain lists, and shapes that point back to their category.
 * Adding or removing a shape happens inside a returned request, which updates the list under the
 * category's SyncRoot and then raises the matching event. Shapes take their read-only state, name
 * display and icon size from their category, and the category takes its read-only state from its
 * library. Changing the library's AccessRights therefore changes all of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Tests.UI
{
    // In-memory shape libraries for the task pane's viewer. A real local library cannot hold categories
    // here: its category files carry the icon size in a hidden-string format, so they do not load again.

    internal class MemoryLibraryCollection : List<IShapeLibrary>, ILocalShapeLibraryCollection
    {
        /// <summary>
        /// None of these four events is raised, so AddShapeLibrary and RemoveShapeLibrary change
        /// the list without notice.
        /// </summary>
        public event EventHandler<ItemEventArgs<IShapeLibrary>> Added, Removed;
        public event EventHandler OrderChanged, Loaded;
        public object SyncRoot { get; } = new object();
        public bool IsLoading => false;
        /// <summary>
        /// The collection always counts as loaded and never as loading, so Load does nothing and
        /// LoadAsync never calls its callback.
        /// </summary>
        public bool IsLoaded => true;
        public IShapeLibraryClipboard Clipboard { get; } = new ShapeClipboard();
        /// <summary>
        /// A new library keeps MemoryLibrary's default trial limits of 8 in total and 4 per
        /// category.
        /// </summary>
        public IShapeLibrary AddShapeLibrary(string name) { MemoryLibrary library = new MemoryLibrary(); library.Name = name; Add(library); return library; }
        /// <summary>
        /// Returns the result of List.Remove, which is false for a library not in the collection.
        /// </summary>
        public bool RemoveShapeLibrary(IShapeLibrary library) => Remove(library);
        public void Load(ProgressDelegate progress = null) { }
        public void LoadAsync(ProgressDelegate p = null, Action callback = null, Action<Exception> exceptionHandler = null) { }
        public void Dispose() { }
    }

    internal class MemoryLibrary : IShapeLibrary
    {
        public event EventHandler NameChanged;
        public event EventHandler<ItemEventArgs<ICategory>> CategoryAdded, CategoryRemoved;
        public event EventHandler CategoryOrderChanged;
        public event EventHandler<PropertiesChangedEventArgs<ShapeLibraryProperty>> PropertiesChanged;
        public string Name { get; set; }
        public object SyncRoot { get; } = new object();
        public IList<ICategory> Categories { get; } = new List<ICategory>();
        public ShapeLibraryAccessRights AccessRights { get; set; } = ShapeLibraryAccessRights.Administer;
        /// <summary>
        /// Relies on the enum's order: any rights ordered below Write count as read-only.
        /// </summary>
        public bool IsReadOnly => AccessRights < ShapeLibraryAccessRights.Write;
        public bool IsLoaded => true;
        public int TrialShapesPerCategory { get; set; } = 4;
        public int TrialShapesTotal { get; set; } = 8;

        /// <summary>Adds a category with shapes given as "name" or "name|tags".</summary>
        public MemoryCategory Add(string name, params string[] shapes)
        {
            // Categories added here have no parent, so each one is a root of this library.
            MemoryCategory category = new MemoryCategory(this, null) { Name = name };
            Categories.Add(category);
            foreach (string shape in shapes)
            {
                // Appending a bar makes parts[1] exist in both forms. "Arrow" gives "Arrow" and an
                // empty tag string, and "Arrow|pointer" gives "Arrow" and "pointer". Anything
                // after a second bar is dropped.
                string[] parts = (shape + "|").Split('|');
                category.AddShape(null, null, new MemoryStream(), "fmt", null, null, parts[0], parts[1]).Execute();
            }
            return category;
        }

        /// <summary>
        /// Loading and structural changes are not faked on the library; only Add builds categories.
        /// </summary>
        public IRequest Load() => throw new NotSupportedException();
        public IRequest<ICategory> AddCategory(string name) => throw new NotSupportedException();
        public IRequest<bool> RemoveCategory(ICategory category) => throw new NotSupportedException();
        public IRequest<ICategory> ImportShapesFile(Stream stream, string password, Action<ICategory> beforeAdding, bool overwrite) => throw new NotSupportedException();
        public IRequest SetProperty(ShapeLibraryProperty property, object value) => throw new NotSupportedException();
        public IRequest SetProperties(Dictionary<ShapeLibraryProperty, object> properties) => throw new NotSupportedException();
        public void Dispose() { }
    }

    internal class MemoryCategory : ICategory
    {
        public MemoryCategory(IShapeLibrary library, ICategory parent) { ShapeLibrary = library; ParentCategory = parent; }

        public event EventHandler NameChanged, IsExpandedChanged, CategoryOrderChanged, ShapeOrderChanged;
        public event EventHandler<ItemEventArgs<ICategory>> CategoryAdded, CategoryRemoved;
        public event EventHandler<ItemEventArgs<IShape>> ShapeAdded, ShapeRemoved;
        public event EventHandler<PropertiesChangedEventArgs<CategoryProperty>> PropertiesChanged;
        public string Name { get; set; }
        public object SyncRoot { get; } = new object();
        public IShapeLibrary ShapeLibrary { get; }
        public ICategory ParentCategory { get; }
        /// <summary>
        /// Follows ParentCategory upward until it reaches a category with no parent, which is the
        /// root. A category made with a null parent is its own root.
        /// </summary>
        public ICategory RootCategory => ParentCategory == null ? this : ParentCategory.RootCategory;
        public IList<ICategory> Categories { get; } = new List<ICategory>();
        public IList<IShape> Shapes { get; } = new List<IShape>();
        public string SortKey => Name;
        public string Tags { get; set; } = string.Empty;
        public string Description => string.Empty;
        public decimal Cost => 0;
        public bool IsPaid { get; set; }
        public bool IsPublic { get; set; }
        /// <summary>
        /// Read from the library each time it is asked for, so it follows later changes to
        /// AccessRights.
        /// </summary>
        public bool IsReadOnly => ShapeLibrary.IsReadOnly;
        public bool IsExpanded { get; set; } = true;
        public bool ShowShapeNames { get; set; } = true;
        public ShapeIconSize ShapeIconSize { get; set; } = ShapeIconSize.MediumSize;
        public int TrialShapesPerCategory { get; set; } = -2;
        public string LastModifiedBy { get; set; }
        public Image Icon => null;
        public Image Screenshot => null;
        /// <summary>
        /// Always false, even for the category's own parent.
        /// </summary>
        public bool IsDescendantOf(ICategory category) => false;

        public IRequest<IShape> AddShape(Image icon, Image preview, Stream data, string dataFormat, string editShapeName, PointF? position, string name = null, string tags = "")
        {
            return new Request<IShape>(() =>
            {
                // A null tag string is stored as empty, so the tags of a shape added here are
                // never null.
                MemoryShape shape = new MemoryShape(this) { Name = name, Tags = tags ?? string.Empty };
                // The list changes under SyncRoot, but ShapeAdded is raised after the lock is
                // released, so handlers do not run inside it.
                lock (SyncRoot) Shapes.Add(shape);
                ShapeAdded?.Invoke(this, new ItemEventArgs<IShape>(shape));
                return shape;
            }, null);
        }

        public IRequest<ICategory> AddCategory(string name) => throw new NotSupportedException();
        public IRequest<bool> RemoveCategory(ICategory category) => throw new NotSupportedException();
        public IRequest<bool> RemoveShape(IShape shape)
        {
            return new Request<bool>(() =>
            {
                // Returns true and raises ShapeRemoved whether or not the shape was in the list.
                lock (SyncRoot) Shapes.Remove(shape);
                ShapeRemoved?.Invoke(this, new ItemEventArgs<IShape>(shape));
                return true;
            }, null);
        }

        public IRequest<ICategory> CopyTo(ICategory newParent, Action<ICategory> beforeWriting) => throw new NotSupportedException();
        public IRequest<ICategory> CopyTo(IShapeLibrary newLibrary, Action<ICategory> beforeWriting = null, bool merge = false) => throw new NotSupportedException();
        public IRequest<bool> MoveTo(ICategory newParent) => throw new NotSupportedException();
        public IRequest<bool> MoveTo(IShapeLibrary newLibrary) => throw new NotSupportedException();
        public IRequest SetProperty(CategoryProperty property, object value) => throw new NotSupportedException();
        public IRequest SetProperties(Dictionary<CategoryProperty, object> properties) => throw new NotSupportedException();
        public void Dispose() { }
    }

    internal sealed class MemoryShape : IShape
    {
        public MemoryShape(ICategory category) { Category = category; }

        public event EventHandler<PropertiesChangedEventArgs<ShapeProperty>> PropertiesChanged;
        public string Name { get; set; }
        public ICategory Category { get; }
        public string Tags { get; set; }
        public string SortKey => Name;
        /// <summary>
        /// Looked up on each read, so it follows reordering and is -1 once the shape has left its
        /// category's list.
        /// </summary>
        public int Index => Category.Shapes.IndexOf(this);
        public bool IsReadOnly => Category.IsReadOnly;
        public bool ShowName => Category.ShowShapeNames;
        public ShapeIconSize IconSize => Category.ShapeIconSize;
        public Image Icon => null;
        public Image PreviewImage => null;
        public Stream Data => null;
        public string DataFormat => "fmt";
        public string EditShapeName => null;
        public PointF? Position => null;
        /// <summary>
        /// True only for the shape's own category, not for that category's ancestors.
        /// </summary>
        public bool IsDescendantOf(ICategory category) => category == Category;
        public IRequest<T> GetProperty<T>(ShapeProperty property) => throw new NotSupportedException();
        public IRequest SetProperty(ShapeProperty property, object value) => throw new NotSupportedException();
        public IRequest SetProperties(Dictionary<ShapeProperty, object> properties) => throw new NotSupportedException();
        /// <summary>
        /// Copies only the name and tags into the target through its AddShape. The icon, preview
        /// and data go as null, and the format goes as the fixed fmt value.
        /// </summary>
        public IRequest<IShape> CopyTo(ICategory category) => category.AddShape(null, null, null, DataFormat, null, null, Name, Tags);
        public IRequest<bool> MoveTo(ICategory category) => throw new NotSupportedException();
        public void Dispose() { }
    }
}
