/*
 * Fakes an online catalogue for the download form on top of the in-memory fakes. Catalogue is a
 * list of libraries. CatalogueLibrary offers public categories and records the overwrite flag of
 * the download it is asked for. CatalogueCategory gives each category an id. Online operations
 * throw NotSupportedException, so a test that reaches one fails at once.
 */
using System;
using System.ComponentModel;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;

namespace Lantevex.QuataTor.Tests.UI
{
    /// <summary>
    /// A loaded download catalogue without a server, on the in-memory libraries of ShapeLibraryFakes.cs.
    /// </summary>
    internal sealed class Catalogue : MemoryLibraryCollection, IOnlineShapeLibraryCollection
    {
        /// <summary>
        /// The base class is a List, which lets a collection initializer fill a catalogue with
        /// libraries, as the form tests do.
        /// </summary>
        public IOnlineShapeLibrary AddShapeLibrary(string name, string id) => throw new NotSupportedException();
        public IRequest<IOnlineShapeLibrary> CreateAccountAndShapeLibrary(string username, string accountName, string password) => throw new NotSupportedException();
        public IRequest<IOnlineShapeLibrary> CreateShapeLibrary() => throw new NotSupportedException();
        public IRequest<IOnlineShapeLibrary> DownloadShapeLibrary(string id) => throw new NotSupportedException();
        public IRequest<bool> RemoveShapeLibraryCompletely(IShapeLibrary shapeLibrary) => throw new NotSupportedException();
    }

    /// <summary>
    /// A catalogue library; DownloadRootCategory records its overwrite flag and returns the category.
    /// </summary>
    internal sealed class CatalogueLibrary : MemoryLibrary, IOnlineShapeLibrary
    {
        /// <summary>
        /// Stays null until DownloadRootCategory runs, so the form tests can tell that no download
        /// was asked for.
        /// </summary>
        public bool? Overwrite { get; private set; }
        public CatalogueCategory Offer(string name, string tags = "", bool isPaid = false)
        {
            // Every offered category is public and has no parent, and its tags default to empty.
            var category = new CatalogueCategory(this) { Name = name, Tags = tags, IsPaid = isPaid, IsPublic = true };
            Categories.Add(category);
            return category;
        }
        public IRequest<ICategory> DownloadRootCategory(ICategory category, IShapeLibrary shapeLibrary, bool overwrite)
        {
            Overwrite = overwrite;
            // The request hands back the offered category itself, not a copy placed in the target
            // library.
            return new Request<ICategory>(() => category, null);
        }
        /// <summary>
        /// The update events are declared for the interface and are never raised here.
        /// </summary>
        public event EventHandler UpdateStart;
        public event CancelEventHandler BeforeUpdate;
        public event EventHandler<ProgressEventArgs> UpdateProgress;
        public event EventHandler<ItemEventArgs<bool>> UpdateEnd;
        public event EventHandler<ItemEventArgs<Exception>> UpdateError;
        public event EventHandler<CancelItemEventArgs<IShape>> BeforeShapeIconDownload;
        /// <summary>
        /// The name doubles as the id, so two libraries with the same name would share an id.
        /// </summary>
        public string Id => Name;
        public bool IsPublic => true;
        public DateTime LastUpdated => DateTime.MinValue;
        public int UpdateInterval { get; set; }
        public void SuspendUpdate() { }
        public void ResumeUpdate() { }
        public void ScheduleUpdate(bool reset = false) { }
        public IRequest Update(bool fetch = false) => throw new NotSupportedException();
        public IRequest ValidatePassword() => throw new NotSupportedException();
        public IRequest AddUser(string name, string emailAddress, ShapeLibraryAccessRights accessRights) => throw new NotSupportedException();
    }

    internal sealed class CatalogueCategory : MemoryCategory, IOnlineCategory
    {
        public CatalogueCategory(IShapeLibrary library) : base(library, null) { }
        public string Id => Name;
        public bool IsDownloadingScreenshot => false;
    }
}
