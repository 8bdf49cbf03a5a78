/*
 * Describes a shape library: a named list of root categories with the user's access rights and
 * trial limits. It raises events for renames, category additions and removals, reordering and
 * property changes. Loading, adding or removing categories, importing a shapes file and setting
 * properties each return an IRequest. A category tree imported from a stream comes back as the new
 * category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.PropertyEvents;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    public interface IShapeLibrary : INamed, IDisposable
    {
        event EventHandler NameChanged;

        event EventHandler<ItemEventArgs<ICategory>> CategoryAdded;

        event EventHandler<ItemEventArgs<ICategory>> CategoryRemoved;

        event EventHandler CategoryOrderChanged;

        event EventHandler<PropertiesChangedEventArgs<ShapeLibraryProperty>> PropertiesChanged;

        new string Name { get; set; }

        object SyncRoot { get; }

        IList<ICategory> Categories { get; }

        ShapeLibraryAccessRights AccessRights { get; }

        bool IsReadOnly { get; }

        /// <summary>
        /// Shows whether Load has completed; the request from Load carries the outcome.
        /// </summary>
        bool IsLoaded { get; }

        int TrialShapesPerCategory { get; }

        int TrialShapesTotal { get; }

        IRequest Load();

        IRequest<ICategory> AddCategory(string name);

        IRequest<bool> RemoveCategory(ICategory category);

        /// <summary>
        /// A password can be passed for protected files, beforeAdding receives the category before
        /// it is added, and overwrite is passed on to the import.
        /// </summary>
        IRequest<ICategory> ImportShapesFile(Stream stream, string password, Action<ICategory> beforeAdding, bool overwrite);

        IRequest SetProperty(ShapeLibraryProperty property, object value);

        IRequest SetProperties(Dictionary<ShapeLibraryProperty, object> properties);
    }
}
