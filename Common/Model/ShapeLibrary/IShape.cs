/*
 * Describes one shape in a category: its name, tags, images, data stream with its format, and an
 * optional position. It reports property changes with ShapeProperty keys. Reads and writes of
 * single properties, and copying or moving to another category, go through methods that return an
 * IRequest.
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
    public interface IShape : INamed, IDisposable
    {
        event EventHandler<PropertiesChangedEventArgs<ShapeProperty>> PropertiesChanged;

        /// <summary>
        /// Redeclared with new, hiding the INamed member, and writable here, like Tags.
        /// </summary>
        new string Name { get; set; }

        ICategory Category { get; }

        string Tags { get; set; }

        string SortKey { get; }

        int Index { get; }

        bool IsReadOnly { get; }

        bool ShowName { get; }

        ShapeIconSize IconSize { get; }

        Image Icon { get; }

        Image PreviewImage { get; }

        Stream Data { get; }

        string DataFormat { get; }

        string EditShapeName { get; }

        /// <summary>
        /// Null when the shape carries no position.
        /// </summary>
        PointF? Position { get; }

        bool IsDescendantOf(ICategory category);

        /// <summary>
        /// The caller chooses the result type T of the request for the given property.
        /// </summary>
        IRequest<T> GetProperty<T>(ShapeProperty property);

        IRequest SetProperty(ShapeProperty property, object value);

        IRequest SetProperties(Dictionary<ShapeProperty, object> properties);

        IRequest<IShape> CopyTo(ICategory category);

        IRequest<bool> MoveTo(ICategory category);
    }
}
