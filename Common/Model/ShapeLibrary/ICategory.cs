/*
 * Describes one node of a shape library's category tree: it belongs to a library, may have a
 * parent, holds child categories and shapes, and raises events for renames, additions, removals,
 * reordering and property changes. Changes to the tree or to properties are asked for through
 * methods that return an IRequest, typed with the new item or a bool where one results. Most
 * descriptive values are read-only here and change through SetProperty or SetProperties with a
 * CategoryProperty key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    public interface ICategory : INamed, IDisposable
    {
        event EventHandler NameChanged;

        event EventHandler IsExpandedChanged;

        event EventHandler<ItemEventArgs<ICategory>> CategoryAdded;

        event EventHandler<ItemEventArgs<ICategory>> CategoryRemoved;

        event EventHandler<ItemEventArgs<IShape>> ShapeAdded;

        event EventHandler<ItemEventArgs<IShape>> ShapeRemoved;

        event EventHandler CategoryOrderChanged;

        event EventHandler ShapeOrderChanged;

        event EventHandler<PropertiesChangedEventArgs<CategoryProperty>> PropertiesChanged;

        /// <summary>
        /// Redeclared with new, hiding the INamed member, and writable through this interface.
        /// </summary>
        new string Name { get; set; }

        object SyncRoot { get; }

        IShapeLibrary ShapeLibrary { get; }

        ICategory ParentCategory { get; }

        ICategory RootCategory { get; }

        IList<ICategory> Categories { get; }

        IList<IShape> Shapes { get; }

        string SortKey { get; }

        string Tags { get; }

        string Description { get; }

        decimal Cost { get; }

        bool IsPaid { get; }

        bool IsPublic { get; }

        bool IsReadOnly { get; }

        bool IsExpanded { get; set; }

        bool ShowShapeNames { get; set; }

        ShapeIconSize ShapeIconSize { get; set; }

        int TrialShapesPerCategory { get; }

        string LastModifiedBy { get; }

        Image Icon { get; }

        Image Screenshot { get; }

        bool IsDescendantOf(ICategory category);

        IRequest<ICategory> AddCategory(string name);

        /// <summary>
        /// Only icon, preview, data, format, edit-shape name and position are required; name
        /// defaults to null and tags to an empty string.
        /// </summary>
        IRequest<IShape> AddShape(Image icon, Image preview, Stream data, string dataFormat, string editShapeName, PointF? position, string name = null, string tags = "");

        IRequest<bool> RemoveCategory(ICategory category);

        IRequest<bool> RemoveShape(IShape shape);

        /// <summary>
        /// beforeWriting is required here, while the library overload below makes it optional and
        /// adds a merge flag that defaults to false.
        /// </summary>
        IRequest<ICategory> CopyTo(ICategory newParent, Action<ICategory> beforeWriting);

        IRequest<ICategory> CopyTo(IShapeLibrary newLibrary, Action<ICategory> beforeWriting = null, bool merge = false);

        IRequest<bool> MoveTo(ICategory newParent);

        IRequest<bool> MoveTo(IShapeLibrary newLibrary);

        IRequest SetProperty(CategoryProperty property, object value);

        /// <summary>
        /// Takes several properties at once, keyed by CategoryProperty, in one request.
        /// </summary>
        IRequest SetProperties(Dictionary<CategoryProperty, object> properties);
    }
}
