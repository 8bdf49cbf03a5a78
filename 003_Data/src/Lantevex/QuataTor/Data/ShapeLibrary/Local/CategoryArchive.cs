/*
 * Gives access to one category stored as a folder (or as the root) inside an archive store: it
 * reads and writes the category's Config.plist, IconSet.png and Screenshot.png entries and lists
 * its "Categories" and "Shapes" sub-folders. Paths are never cached; Directory walks up the parent
 * category chain on each read, so a nested category's location follows a rename of any of its
 * parents. Every sub-category and shape built from an instance gets the same store and the same
 * config repositories. The public members lock the store's sync root, and categories built on that
 * store share that lock. Saving a config may first rename the category's folder or archive to a
 * unique name, so Directory can differ after SaveCategoryConfig.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
    public class CategoryArchive : ICategoryArchive
    {
        /// <summary>
        /// Library that owns this category; it is handed unchanged to every sub-category and copy.
        /// Its archive file's folder is used when that file is renamed. It may be null, as in
        /// CreateCategoryArchive.
        /// </summary>
        private IShapeLibraryArchive _parentShapeLibraryArchive;
        /// <summary>
        /// Enclosing category, or null for a top-level one; Directory prepends its
        /// SubCategoriesDirectory.
        /// </summary>
        private ICategoryArchive _parentCategoryArchive;
        /// <summary>
        /// Path relative to the parent's SubCategoriesDirectory; with no parent category it is the
        /// whole path inside the store, and empty means the category is the store's root.
        /// RenameUniqueCategoryNameIfExists rewrites it.
        /// </summary>
        private string _categoryDirectory = string.Empty;
        private IConfigRepository<ICategoryConfig> _categoryConfigRepository;
        private IConfigRepository<IShapeConfig> _shapeConfigRepository;
        /// <summary>
        /// Archive shared by this category and everything created from it; its sync root is the
        /// lock used throughout this class.
        /// </summary>
        private ArchiveFile _store;

        internal CategoryArchive(ArchiveFile zipArchive, IShapeLibraryArchive parentShapeLibraryArchive, ICategoryArchive parentCategoryArchive, string categoryDirectory, IConfigRepository<ICategoryConfig> categoryConfigRepository, IConfigRepository<IShapeConfig> shapeConfigRepository)
        {
            // Validate parameters.
            if (zipArchive == null) throw new ArgumentNullException("zipArchive");
            // The parent archives are not checked, since top-level and stream-created categories
            // have none.
            if (categoryDirectory == null) throw new ArgumentNullException("categoryDirectory");
            if (categoryConfigRepository == null) throw new ArgumentNullException("categoryConfigRepository");
            if (shapeConfigRepository == null) throw new ArgumentNullException("shapeConfigRepository");

            SetStore(zipArchive);
            _parentShapeLibraryArchive = parentShapeLibraryArchive;
            _parentCategoryArchive = parentCategoryArchive;
            _categoryDirectory = categoryDirectory;
            _categoryConfigRepository = categoryConfigRepository;
            _shapeConfigRepository = shapeConfigRepository;

            // Top-level categories of a shape library that is not a single file follow
            // the library's archive file name changes.
            if (parentShapeLibraryArchive != null && parentCategoryArchive == null && !parentShapeLibraryArchive.IsSingleFile)
            {
                parentShapeLibraryArchive.ArchiveFileNameChanged += ParentShapeLibraryArchive_ArchiveFileNameChanged;
            }
        }

        /// <summary>
        /// CopyTo uses this accessor to reach the destination category's store.
        /// </summary>
        internal ArchiveFile GetStore()
        {
            return _store;
        }

        private void SetStore(ArchiveFile store)
        {
            _store = store;
        }

        #region ICategoryArchive Members

        /// <summary>
        /// Returns the store's file path only when the store is a ZipArchiveFile; any other store
        /// gives an empty string.
        /// </summary>
        public string ArchiveFileName
        {
            get
            {
                ZipArchiveFile zipArchiveFile = GetStore() as ZipArchiveFile;
                if (zipArchiveFile != null)
                {
                    return zipArchiveFile.FilePath;
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Example with separator "/": a parent whose Directory is "Lib" has SubCategoriesDirectory
        /// "Lib/Categories", so a child with _categoryDirectory "Tools" yields
        /// "Lib/Categories/Tools". Without a parent the result is _categoryDirectory alone.
        /// </summary>
        public string Directory
        {
            get
            {
                lock (GetStore().GetSyncRoot())
                {
                    return (((_parentCategoryArchive != null) ? _parentCategoryArchive.SubCategoriesDirectory + GetStore().GetDirectorySeparator() : string.Empty) + this._categoryDirectory);
                }
            }
        }

        /// <summary>
        /// For an empty Directory (the root) this is plain "Categories"; otherwise it is Directory,
        /// a separator and "Categories".
        /// </summary>
        public string SubCategoriesDirectory
        {
            get
            {
                string directory = this.Directory;
                return ((!string.IsNullOrEmpty(directory)) ? directory + GetStore().GetDirectorySeparator() : string.Empty) + "Categories";
            }
        }

        /// <summary>
        /// Same rule with "Shapes", e.g. "Lib/Categories/Tools/Shapes".
        /// </summary>
        public string ShapesDirectory
        {
            get
            {
                string directory = this.Directory;
                return ((!string.IsNullOrEmpty(directory)) ? directory + GetStore().GetDirectorySeparator() : string.Empty) + "Shapes";
            }
        }

        /// <summary>
        /// Wraps a stream as a root category with no parents and an empty directory, so
        /// Config.plist and the Shapes and Categories folders sit at the top of the archive. Open
        /// is not called here.
        /// </summary>
        public static ICategoryArchive CreateCategoryArchive(System.IO.Stream archiveStream, string archivePassword)
        {
            // Create ICategoryArchive instance based on the input stream.
            ArchiveFile zipArchive = new ArchiveReader(archiveStream, archivePassword);
            IConfigRepository<ICategoryConfig> categoryConfigRepository = new CategoryConfigSerializer();
            IConfigRepository<IShapeConfig> shapeConfigRepository = new ShapeConfigSerializer();
            ICategoryArchive categoryArchive = new CategoryArchive(zipArchive, null, null, string.Empty, categoryConfigRepository, shapeConfigRepository);

            return categoryArchive;
        }

        /// <summary>
        /// Both Open and Close act on the shared store rather than on this category alone.
        /// </summary>
        public void Open()
        {
            this.GetStore().EnsureArchiveOpen();
        }

        public void Close(ProgressDelegate onProgress = null)
        {
            this.GetStore().ReleaseZip(onProgress);
        }

        /// <summary>
        /// An empty Directory means this category is the store's root, so the whole archive file is
        /// deleted; otherwise only the entries under Directory are removed.
        /// </summary>
        public void Delete()
        {
            lock (GetStore().GetSyncRoot())
            {
                string directory = this.Directory;
                if (string.IsNullOrEmpty(directory))
                {
                    IArchiveFile archiveFile = GetStore() as IArchiveFile;
                    if (archiveFile != null)
                    {
                        archiveFile.Delete();
                    }
                    else
                    {
                        throw new InvalidOperationException("We shouldn't get here, because shape library archives are single files.");
                    }
                }
                else
                {
                    this.GetStore().RemoveEntries(directory);
                }
            }
        }

        public void Export(string fileName)
        {
            lock (GetStore().GetSyncRoot())
            {
                this.GetStore().ExportToFile(this.Directory, fileName);
            }
        }


        /// <summary>
        /// ReadEntry returns null for a missing Config.plist, and that null becomes a
        /// FileNotFoundException, so every category folder must hold one.
        /// </summary>
        public ICategoryConfig LoadCategoryConfig()
        {
            lock (GetStore().GetSyncRoot())
            {
                // Open the Config.plist file.
                string categoryConfigFile = Utils.CombinePaths(this.Directory, "Config.plist", GetStore().GetDirectorySeparator());
                using (System.IO.Stream categoryConfigStream = this.GetStore().ReadEntry(categoryConfigFile))
                {
                    if (categoryConfigStream == null) throw new System.IO.FileNotFoundException(string.Format("The shape library archive must contain a category configuration file named {0}.", categoryConfigFile));
                    else return this._categoryConfigRepository.Load(categoryConfigStream);
                }
            }
        }

        /// <summary>
        /// Renaming runs before Directory is read below, so the config is written under the
        /// possibly new path. The rename helpers take the same lock again, which works because C#
        /// lock is reentrant on one thread.
        /// </summary>
        public void SaveCategoryConfig(ICategoryConfig categoryConfig)
        {
            if (string.IsNullOrEmpty(categoryConfig.Name))
            {
                throw new ArgumentException("Shape library category name cannot be empty.");
            }

            lock (GetStore().GetSyncRoot())
            {
                // An empty _categoryDirectory is the root case, where the rename is applied to the
                // archive file rather than to a folder inside it.
                if (this._categoryDirectory == string.Empty)
                {
                    // We're saving to a new category.
                    this.RenameUniqueCategoryDirectoryNameIfExists(categoryConfig.Name);
                }
                else
                {
                    // We're modifying an existing category.
                    this.RenameUniqueCategoryNameIfExists(categoryConfig.Name);
                }

                // The config is serialized into memory first and then added to the store as the
                // Config.plist entry of the current Directory.
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    this._categoryConfigRepository.Save(categoryConfig, memoryStream);
                    string categoryConfigFile = Utils.CombinePaths(this.Directory, "Config.plist", GetStore().GetDirectorySeparator());
                    GetStore().AddEntryFromStream(categoryConfigFile, memoryStream);
                }
            }
        }


        /// <summary>
        /// The stream from ReadEntry is returned as is, after the lock is released, and the caller
        /// disposes it. A missing IconSet.png gives whatever ReadEntry returns for a missing entry,
        /// which LoadCategoryConfig treats as null.
        /// </summary>
        public System.IO.Stream LoadCategoryIcon()
        {
            lock (GetStore().GetSyncRoot())
            {
                string categoryIconFile = Utils.CombinePaths(this.Directory, "IconSet.png", GetStore().GetDirectorySeparator());
                System.IO.Stream categoryIconFileStream = this.GetStore().ReadEntry(categoryIconFile);
                return categoryIconFileStream;
            }
        }

        /// <summary>
        /// A null stream removes IconSet.png, which is how ClearOnlineConfig drops the icon;
        /// otherwise the stream's content is stored as the entry.
        /// </summary>
        public void SaveCategoryIcon(System.IO.Stream categoryIconFileStream)
        {
            lock (this.GetStore().GetSyncRoot())
            {
                string categoryIconFile = Utils.CombinePaths(this.Directory, "IconSet.png", GetStore().GetDirectorySeparator());
                if (categoryIconFileStream != null)
                {
                    this.GetStore().AddEntryFromStream(categoryIconFile, categoryIconFileStream);
                }
                else
                {
                    this.GetStore().RemoveEntry(categoryIconFile);
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadCategoryIcon, for Screenshot.png.
        /// </summary>
        public System.IO.Stream LoadCategoryScreenshot()
        {
            lock (this.GetStore().GetSyncRoot())
            {
                string categoryScreenshotFile = Utils.CombinePaths(this.Directory, "Screenshot.png", GetStore().GetDirectorySeparator());
                System.IO.Stream categoryScreenshotFileStream = this.GetStore().ReadEntry(categoryScreenshotFile);
                return categoryScreenshotFileStream;
            }
        }

        /// <summary>
        /// Null removes Screenshot.png, as SaveCategoryIcon does for the icon.
        /// </summary>
        public void SaveCategoryScreenshot(System.IO.Stream categoryScreenshotFileStream)
        {
            lock (this.GetStore().GetSyncRoot())
            {
                string categoryScreenshotFile = Utils.CombinePaths(this.Directory, "Screenshot.png", GetStore().GetDirectorySeparator());
                if (categoryScreenshotFileStream != null)
                {
                    this.GetStore().AddEntryFromStream(categoryScreenshotFile, categoryScreenshotFileStream);
                }
                else
                {
                    this.GetStore().RemoveEntry(categoryScreenshotFile);
                }
            }
        }

        /// <summary>
        /// Only direct children are returned, each with this category as parent, so their Directory
        /// is built under SubCategoriesDirectory.
        /// </summary>
        public IList<ICategoryArchive> GetSubCategories()
        {
            return CreateSubCategoryList(this.GetStore(), this.SubCategoriesDirectory, this._parentShapeLibraryArchive, this, this._categoryConfigRepository, this._shapeConfigRepository);
        }

        /// <summary>
        /// Choosing the unique folder name and saving the config happen under one lock, so
        /// concurrent adds on this store are serialized. The saved Config.plist is what
        /// CreateSubCategoryList searches for, so the new category is listed only after this save.
        /// </summary>
        public ICategoryArchive AddSubCategory(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The new category's name cannot be an empty string.", "name");
            }

            // Build a new CategoryConfig with the specified name and default values.
            CategoryConfig newCategoryConfig = new CategoryConfig(name);

            lock (this.GetStore().GetSyncRoot())
            {
                // Create a new CategoryArchive.
                string categoryDirectory = ZipNameHelper.MakeUniqueName(this.GetStore(), name, this.SubCategoriesDirectory, null);
                CategoryArchive newCategoryArchive = new CategoryArchive(this.GetStore(), this._parentShapeLibraryArchive, this, categoryDirectory, this._categoryConfigRepository, this._shapeConfigRepository);

                newCategoryArchive.SaveCategoryConfig(newCategoryConfig);

                return newCategoryArchive;
            }
        }

        public IList<IShapeArchive> GetShapes()
        {
            List<IShapeArchive> shapes = new List<IShapeArchive>();

            lock (this.GetStore().GetSyncRoot())
            {
                string shapesDirectory = this.ShapesDirectory;
                IShapeArchive shape;
                string fileName;
                // Example: ShapesDirectory "Cat/Shapes" (10 chars) and entry
                // "Cat/Shapes/Box/config.xml" (25 chars) give Substring(11, 25 - 1 - 10 - 10 - 1 =
                // 3) = "Box"; the 10 is the length of "config.xml". Replacing backslashes in the
                // pattern keeps its length, so slicing by shapesDirectory.Length still lines up.
                foreach (string file in this.GetStore().FindEntries(shapesDirectory.Replace("\\", "/") + this.GetStore().GetDirectorySeparator() + "*" + this.GetStore().GetDirectorySeparator() + "config.xml"))
                {
                    // The directory part between ShapesDirectory and "/config.xml" (the file
                    // ShapeArchive writes) becomes the shape's directory name.
                    fileName = file.Substring(shapesDirectory.Length + 1, file.Length - 1 - 10 - shapesDirectory.Length - 1);
                    shape = new ShapeArchive(this.GetStore(), this, fileName, this._shapeConfigRepository);
                    shapes.Add(shape);
                }
            }

            return shapes;
        }

        /// <summary>
        /// As in AddSubCategory, the folder name is made unique inside ShapesDirectory and the
        /// shape's config is saved right away under the same lock.
        /// </summary>
        public IShapeArchive AddShape(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The new shape's name cannot be an empty string.", "name");
            }

            // Build a new ShapeConfig with the specified name and default values.
            ShapeConfig newShapeConfig = new ShapeConfig() { Name = name };

            lock (this.GetStore().GetSyncRoot())
            {
                // Create a new ShapeArchive.
                string shapeDirectory = ZipNameHelper.MakeUniqueName(this.GetStore(), name, this.ShapesDirectory, null);
                ShapeArchive newShapeArchive = new ShapeArchive(this.GetStore(), this, shapeDirectory, this._shapeConfigRepository);

                newShapeArchive.SaveShapeConfig(newShapeConfig);

                return newShapeArchive;
            }
        }

        /// <summary>
        /// Copies into a local library: the library creates a new top-level category from this
        /// config's Name and LastModifiedBy, then every entry under Directory is imported into it.
        /// Progress reports 0, 0.01 and 0.02, then 0.02 + p × 0.98 during import (p = 0.5 gives
        /// 0.51), then 1.
        /// </summary>
        public ICategoryArchive CopyTo(IShapeLibraryArchive shapeLibraryArchive, ProgressDelegate onProgress = null)
        {
            // A no-op delegate stands in when none is given, so the reporting calls need no null
            // checks. Each Invoke returns the value passed back as lastPercent on the next call,
            // starting from NaN.
            ProgressDelegate onProgressCopy = onProgress ?? (progress => { });
            double lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0d, double.NaN);

            LocalShapeLibraryArchive shapeLibraryArchiveC = shapeLibraryArchive as LocalShapeLibraryArchive;
            if (shapeLibraryArchiveC != null)
            {
                lock (this.GetStore().GetSyncRoot())
                {
                    ICategoryConfig categoryConfig = this.LoadCategoryConfig();
                    lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0.01F, lastPercent);
                    // The cast assumes the library returns a CategoryArchive; any other type
                    // throws InvalidCastException.
                    CategoryArchive newCategory = (CategoryArchive)shapeLibraryArchive.AddCategory(categoryConfig.Name, categoryConfig.LastModifiedBy);
                    lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0.02F, lastPercent);
                    this.GetStore().ImportEntries(this.Directory, newCategory.Directory, newCategory.GetStore(), percent =>
                    {
                        lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0.02F + percent * 0.98F, lastPercent);
                    });
                    lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 1d, lastPercent);
                    return newCategory;
                }
            }
            else
            {
                throw new ArgumentException("The specified SmartDraw.ShapeLibrary.ICategory was not a valid instance of SmartDraw.ShapeLibrary.Category.");
            }
        }

        /// <summary>
        /// Copies this category as a sub-category of another CategoryArchive, possibly on another
        /// store. The folder name is made unique in the destination's SubCategoriesDirectory,
        /// entries are imported there, and a CategoryArchive is built over the result. Import
        /// progress maps to 0.01 + p × 0.98, so it peaks at 0.99 before the final 1.
        /// </summary>
        public ICategoryArchive CopyTo(ICategoryArchive categoryArchive, ProgressDelegate onProgress = null)
        {
            ProgressDelegate onProgressCopy = onProgress ?? (progress => { });
            double lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0d, double.NaN);

            CategoryArchive categoryArchiveC = categoryArchive as CategoryArchive;
            if (categoryArchiveC != null)
            {
                lock (this.GetStore().GetSyncRoot())
                {
                    ArchiveFile destinationZipArchive = categoryArchiveC.GetStore();
                    ICategoryConfig categoryConfig = this.LoadCategoryConfig();
                    lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0.01F, lastPercent);
                    string categoryDirectory = ZipNameHelper.MakeUniqueName(destinationZipArchive, categoryConfig.Name, categoryArchive.SubCategoriesDirectory, null);
                    this.GetStore().ImportEntries(this.Directory, categoryArchive.SubCategoriesDirectory + this.GetStore().GetDirectorySeparator() + categoryDirectory, destinationZipArchive, percent =>
                    {
                        lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 0.01F + percent * 0.98F, lastPercent);
                    });

                    // categoryDirectory holds only the folder name, which is what a child's
                    // _categoryDirectory must hold once the destination is its parent; the new
                    // instance also takes the destination's library.
                    CategoryArchive newCategory = new CategoryArchive(destinationZipArchive, categoryArchiveC._parentShapeLibraryArchive, categoryArchive, categoryDirectory, this._categoryConfigRepository, this._shapeConfigRepository);
                    lastPercent = ProgressDelegateExtensions.Invoke(onProgressCopy, 1d, lastPercent);
                    return newCategory;
                }
            }
            else
            {
                throw new ArgumentException("The specified SmartDraw.ShapeLibrary.ICategory was not a valid instance of SmartDraw.ShapeLibrary.Category.");
            }
        }

        /// <summary>
        /// Removes the icon and screenshot entries and resets the config's online fields;
        /// IsExpanded and ShapeCount return to the CategoryConfig constructor defaults. SortKey is
        /// kept unless clearSortKey is true.
        /// </summary>
        public void ClearOnlineConfig(bool clearSortKey = false)
        {
            lock (this.GetStore().GetSyncRoot())
            {
                this.SaveCategoryIcon(null);
                this.SaveCategoryScreenshot(null);
                ICategoryConfig categoryConfig = this.LoadCategoryConfig();
                categoryConfig.Slug = string.Empty;
                categoryConfig.Author = string.Empty;
                categoryConfig.AuthorWebsite = string.Empty;
                categoryConfig.License = string.Empty;
                categoryConfig.LicenseLink = string.Empty;
                categoryConfig.Description = string.Empty;
                categoryConfig.Tags = string.Empty;
                categoryConfig.IsPaid = false;
                categoryConfig.Cost = 0;
                categoryConfig.IconHash = null;
                categoryConfig.ScreenshotHash = null;
                categoryConfig.IsPublic = false;
                categoryConfig.IsFeatured = false;
                categoryConfig.IsExpanded = true;
                categoryConfig.ShapeCount = -1;

                if (clearSortKey)
                {
                    categoryConfig.SortKey = string.Empty;
                }

                // Saving goes through SaveCategoryConfig, so a name clash can still rename the
                // folder here.
                this.SaveCategoryConfig(categoryConfig);
            }
        }

        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// Finds the direct sub-categories of directory from their Config.plist entries, giving
        /// each the parents passed in.
        /// </summary>
        internal static IList<ICategoryArchive> CreateSubCategoryList(ArchiveFile zipArchive, string directory, IShapeLibraryArchive parentShapeLibraryArchive, ICategoryArchive parentCategoryArchive, IConfigRepository<ICategoryConfig> categoryConfigRepository, IConfigRepository<IShapeConfig> shapeConfigRepository)
        {
            List<ICategoryArchive> categories = new List<ICategoryArchive>();

            lock (zipArchive.GetSyncRoot())
            {
                string category;
                string categoryDirectory;
                ICategoryArchive categoryArchive;
                string directorySearch = directory.Replace("\\", "/") + zipArchive.GetDirectorySeparator() + "*" + zipArchive.GetDirectorySeparator() + "Config.plist";
                // Example with "/": directory "Categories" and entry
                // "Categories/Tools/Config.plist" (29 chars) give category = Substring(11, 29 - 10
                // - 2 - 12 = 5) = "Tools"; 12 is the length of "Config.plist". A category that
                // still contains a separator lies deeper and is skipped.
                foreach (string file in zipArchive.FindEntries(directorySearch))
                {
                    // Extract the first-level category name.
                    category = file.Substring(directory.Length + 1, file.Length - directory.Length - 1 - 1 - 12);

                    if (category.IndexOf(zipArchive.GetDirectorySeparator()) == -1)
                    {
                        // Exclude nested sub-categories.
                        if (parentCategoryArchive != null)
                        {
                            // With a parent category only the folder name is kept, here "Tools",
                            // since Directory prepends the parent's SubCategoriesDirectory.
                            categoryDirectory = file.Substring(directory.Length + 1, file.Length - 1 - 12 - directory.Length - 1);
                        }
                        else
                        {
                            // Without one, the whole path minus "/Config.plist" is kept, here
                            // "Categories/Tools", because Directory then returns
                            // _categoryDirectory alone.
                            categoryDirectory = file.Substring(0, file.Length - 1 - 12);
                        }

                        categoryArchive = new CategoryArchive(zipArchive, parentShapeLibraryArchive, parentCategoryArchive, categoryDirectory, categoryConfigRepository, shapeConfigRepository);
                        categories.Add(categoryArchive);
                    }
                }
            }

            return categories;
        }

        /// <summary>
        /// For the root category the rename is applied to the archive as a whole, which requires
        /// the store to be an IArchiveFile.
        /// </summary>
        private void RenameUniqueCategoryDirectoryNameIfExists(string categoryName)
        {
            var archive = this.GetStore() as IArchiveFile;
            if (archive == null)
            {
                throw new InvalidOperationException("Expected the shape library archive to be ExceptionManagedZipArchive at this point.");
            }
            ZipNameHelper.RenameToUniqueName(archive, categoryName);
        }

        /// <summary>
        /// Example without a parent: "Categories/Tools" gives directory "Categories" and old name
        /// "Tools". If MakeUniqueName returns "Gear", entries move from "Categories/Tools" to
        /// "Categories/Gear", and _categoryDirectory becomes "Categories/Gear".
        /// </summary>
        private void RenameUniqueCategoryNameIfExists(string categoryName)
        {
            lock (this.GetStore().GetSyncRoot())
            {
                if (this._categoryDirectory == string.Empty)
                {
                    throw new InvalidOperationException("Cannot create a unique directory for category without existing directory.");
                }

                string directory = System.IO.Path.GetDirectoryName(this._categoryDirectory);
                // With a parent, _categoryDirectory is relative, so the folder holding the
                // siblings is rooted at the parent's SubCategoriesDirectory.
                if (this._parentCategoryArchive != null)
                {
                    directory = Utils.CombinePaths(this._parentCategoryArchive.SubCategoriesDirectory, directory, this.GetStore().GetDirectorySeparator());
                }
                string oldDirectoryName = System.IO.Path.GetFileName(this._categoryDirectory);
                string renamedDirectoryName = ZipNameHelper.MakeUniqueName(this.GetStore(), categoryName, directory, oldDirectoryName);
                // When the name comes back unchanged, no entries are moved.
                if (renamedDirectoryName != oldDirectoryName)
                {
                    this.GetStore().RenameEntries(Utils.CombinePaths(directory, oldDirectoryName, this.GetStore().GetDirectorySeparator()), Utils.CombinePaths(directory, renamedDirectoryName, this.GetStore().GetDirectorySeparator()));
                    // Only the last segment is replaced, so _categoryDirectory stays relative to
                    // the parent just as before.
                    this._categoryDirectory = Utils.CombinePaths(System.IO.Path.GetDirectoryName(this._categoryDirectory), renamedDirectoryName, this.GetStore().GetDirectorySeparator());
                }
            }
        }

        /// <summary>
        /// Moves this store's file path into the folder of the library's new archive file and keeps
        /// its own file name. For example, library "D:\New\Lib.zip" and store "C:\Old\Tools.zip"
        /// give "D:\New\Tools.zip". Stores that are not ZipArchiveFile are left alone.
        /// </summary>
        private void ParentShapeLibraryArchive_ArchiveFileNameChanged(object sender, EventArgs e)
        {
            var zipArchive = this.GetStore() as ZipArchiveFile;
            if (zipArchive != null)
            {
                string fileName = zipArchive.FilePath;
                zipArchive.SetFilePath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this._parentShapeLibraryArchive.ArchiveFileName), System.IO.Path.GetFileName(fileName)));
            }
        }
        #endregion
    }
}
