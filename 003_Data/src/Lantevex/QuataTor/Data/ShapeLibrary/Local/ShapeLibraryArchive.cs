/*
 * Manages a shape library on disk in one of two layouts chosen at construction. In single-file
 * mode the library config and every category live as entries inside one archive reached through a
 * VirtualFileSystem, with categories under the category folder entry. In multi-file mode each
 * category is its own archive file with the given extension, and these sit beside the library
 * config in the library's directory. Every operation locks the main VirtualFileSystem's
 * SyncObject, and category file systems made here share that object, so all work on one library is
 * serialized. Renaming the library moves the file or directory, and the file system's
 * ArchiveFileNameChanged event is forwarded to this object's subscribers.
 */
using System;
using Lantevex.QuataTor.Common.Utilities;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local
{
   internal sealed class ShapeLibraryArchive : IShapeLibraryArchive
   {
      /// <summary>
      /// Chooses the layout for every operation; it is fixed for the lifetime of the object.
      /// </summary>
      private bool _isSingleFile;
      /// <summary>
      /// Passed to each VirtualFileSystem this class creates.
      /// </summary>
      private string _lastModifiedBy;
      private IConfigRepository<IShapeLibraryConfig> _shapeLibraryConfigRepository;
      private IConfigRepository<ICategoryConfig> _categoryConfigRepository;
      private IConfigRepository<IShapeConfig> _shapeConfigRepository;
      private VirtualFileSystem _vfs;
      /// <summary>
      /// Used both to name new category files and as the search pattern when listing them in
      /// multi-file mode.
      /// </summary>
      private string _fileNameExtension = string.Empty;

      public ShapeLibraryArchive(string path, string lastModifiedBy, bool singleFile, string fileNameExtension)
      {
         if (path == null)
            throw new ArgumentNullException(nameof(path));
         if (fileNameExtension == null)
            throw new ArgumentNullException(nameof(fileNameExtension));

         _fileNameExtension = fileNameExtension;
         _isSingleFile = singleFile;
         _lastModifiedBy = lastModifiedBy;

         _shapeLibraryConfigRepository = new ShapeLibraryConfigRepository();
         _categoryConfigRepository = new CategoryConfigSerializer();
         _shapeConfigRepository = new Config.ShapeConfigRepository();

         // Subscribing here lets renames performed by the file system reach this object's
         // subscribers through VFS_ArchiveFileNameChanged.
         _vfs = new VirtualFileSystem(path, lastModifiedBy);
         _vfs.ArchiveFileNameChanged += VFS_ArchiveFileNameChanged;

         // The containing directory is created up front because later writes, directory listings
         // and unique-name generation all work relative to it.
         string dirPath = Path.GetDirectoryName(path);
         if (!Directory.Exists(dirPath))
            Directory.CreateDirectory(dirPath);
      }

      /// <summary>
      /// ArchiveFileNameChanged event. This is raised when ArchiveFileName property changed internally,
      /// for example after renaming library.
      /// </summary>
      public event EventHandler ArchiveFileNameChanged;

      /// <summary>
      /// Full path to the library archive file.
      /// </summary>
      public string ArchiveFileName
      {
         get
         {
            lock (_vfs.SyncObject)
            {
               return _vfs.ArchiveFileName;
            }
         }
      }

      /// <summary>
      /// Indicates whether categories and shapes are stored in a single file.
      /// </summary>
      public bool IsSingleFile => _isSingleFile;

      /// <summary>
      /// Adds new category to the archive.
      /// </summary>
      /// <param name="categoryName">Category name.</param>
      /// <param name="lastModifiedBy">Last modified by</param>
      /// <returns>Category archive object.</returns>
      public ICategoryArchive AddCategory(string categoryName, string lastModifiedBy)
      {
         var categoryConfig = new CategoryConfig(categoryName);
         categoryConfig.LastModifiedBy = lastModifiedBy;
         ICategoryArchive category;

         lock (_vfs.SyncObject)
         {
            if (_isSingleFile)
            {
               // Picks an entry name under the category folder that does not collide with an
               // existing one, so two categories with the same name get separate entries.
               string rootEntry = FileUtility.FindNextUniqueRootEntry(_vfs, categoryName, Constants.CategoryFolderName, null);

               // The category config lives at CategoryFolder/rootEntry/config-file inside the
               // shared archive.
               category = new CategoryArchive(_vfs, this, null, Utils.CombinePaths(Constants.CategoryFolderName, rootEntry, _vfs.ArchivedConfigFileName), _categoryConfigRepository, _shapeConfigRepository);
            }
            else
            {
               // Produces a file name in the library directory that no existing file uses; the
               // category gets its own VirtualFileSystem sharing the library's lock.
               string uniqueName = Utils.GenerateUniqueFileName(categoryConfig.Name, _fileNameExtension, Path.GetDirectoryName(_vfs.ArchiveFileName), string.Empty);

               category = new CategoryArchive(new VirtualFileSystem(_vfs.SyncObject, uniqueName, _lastModifiedBy), this, null, string.Empty, _categoryConfigRepository, _shapeConfigRepository);
            }

            // Save the category config.
            category.SaveCategoryConfig(categoryConfig);
         }

         return category;
      }

      /// <summary>
      /// Gets collection of archived categories in the library.
      /// </summary>
      /// <returns>List of category archive objects.</returns>
      public IList<ICategoryArchive> GetCategories()
      {
         var categories = new List<ICategoryArchive>();

         lock (_vfs.SyncObject)
         {
            if (_isSingleFile)
            {
               // Categories are found by scanning entries under the category folder in the shared
               // archive.
               categories.AddRange(CategoryArchive.CreateSubCategoryList(_vfs, Constants.CategoryFolderName, this, null, _categoryConfigRepository, _shapeConfigRepository));
            }
            else
            {
               string[] archiveFilePaths;
               string dirName = Path.GetDirectoryName(_vfs.ArchiveFileName);
               if (Directory.Exists(dirName))
               {
                  archiveFilePaths =
                     Directory.GetFiles(dirName, @"*" + _fileNameExtension)
                              .Where(path => Path.GetFileName(path) != Constants.LibraryConfigFileName)
                              .ToArray();
               }
               else
               {
                  // A missing library directory yields an empty list, not an exception.
                  archiveFilePaths = new string[0];
               }

               for (int i = 0; i < archiveFilePaths.Length; ++i)
               {
                  var categoryArchive = new CategoryArchive(new VirtualFileSystem(_vfs.SyncObject, archiveFilePaths[i], _lastModifiedBy), this, null, string.Empty, _categoryConfigRepository, _shapeConfigRepository);
                  categories.Add(categoryArchive);
               }
            }
         }

         return categories;
      }

      /// <summary>
      /// Deletes the library archive file or the library directory.
      /// </summary>
      public void Delete()
      {
         lock (_vfs.SyncObject)
         {
            if (_isSingleFile)
            {
               if (File.Exists(_vfs.ArchiveFileName))
                  File.Delete(_vfs.ArchiveFileName);
            }
            else
            {
               // Removes the whole library directory recursively, including every category file
               // and the library config.
               Directory.Delete(Path.GetDirectoryName(_vfs.ArchiveFileName), true);
            }
         }
      }

      /// <summary>
      /// Loads library configuration from the archive file.
      /// </summary>
      /// <returns>Library configuration object.</returns>
      public IShapeLibraryConfig LoadShapeLibraryConfig()
      {
         lock (_vfs.SyncObject)
         {
            using (var stream = _vfs.GetEntryStream(Constants.LibraryConfigFileName))
            {
               // A missing entry comes back as a null stream, which is turned into
               // FileNotFoundException.
               if (stream == null)
                  throw new FileNotFoundException(string.Format("Library doesn't contain entry {0}.", Constants.LibraryConfigFileName));

               return _shapeLibraryConfigRepository.Load(stream);
            }
         }
      }

      /// <summary>
      /// Saves library configuration in the archive file.
      /// </summary>
      /// <param name="config">Library configuration to save.</param>
      public void SaveShapeLibraryConfig(IShapeLibraryConfig config)
      {
         // The name drives the library's file or directory name, so an empty one is rejected
         // before anything on disk changes.
         if (string.IsNullOrEmpty(config.Name))
            throw new ArgumentException("Library name cannot be empty.");

         lock (_vfs.SyncObject)
         {
            // Renaming happens before the config is written so that the entry is saved at the
            // archive's new location.
            if (_isSingleFile)
            {
               UpdateSingleFileLibraryFilePath(config.Name);
            }
            else
            {
               UpdateMultiFileLibraryFilePath(config.Name);
            }

            // The config is serialized fully into memory first and then handed to the file system
            // as one entry write.
            using (var stream = new MemoryStream())
            {
               _shapeLibraryConfigRepository.Save(config, stream);
               _vfs.SaveEntry(Constants.LibraryConfigFileName, stream);
            }
         }
      }

      protected void RaiseArchiveFileNameChanged()
      {
         if (ArchiveFileNameChanged != null)
            ArchiveFileNameChanged(this, EventArgs.Empty);
      }

      private void UpdateSingleFileLibraryFilePath(string newLibraryName)
      {
         var vfs = _vfs;
         if (vfs == null)
            throw new InvalidOperationException(Errors.operationCategoryDetached);
         // A library whose archive file has not been written yet has nothing to rename; the next
         // save creates it at the current path.
         if (!File.Exists(vfs.ArchiveFileName))
            return;

         FileUtility.SafeRenameFile(vfs, newLibraryName);
      }

      private void UpdateMultiFileLibraryFilePath(string newLibraryName)
      {
         var vfs = _vfs;
         if (vfs == null)
            throw new InvalidOperationException(Errors.operationCategoryDetached);

         // C# locks are re-entrant, so taking this lock again while SaveShapeLibraryConfig already
         // holds it does not block.
         lock (vfs.SyncObject)
         {
            // Update parent directory.
            string oldDirName = Path.GetDirectoryName(vfs.ArchiveFileName);
            string parentDirName = Path.GetDirectoryName(oldDirName);
            // In multi-file mode the library is named by its directory, so the directory is
            // renamed, not the config file.
            string newDirName = Utils.GenerateUniqueFileName(newLibraryName, null, parentDirName, oldDirName);

            // If the unique name equals the current directory, for example when the library name
            // did not change, nothing is moved.
            if (newDirName != oldDirName)
            {
               Directory.Move(oldDirName, newDirName);
               string newArchiveFileName = Path.Combine(newDirName, Path.GetFileName(vfs.ArchiveFileName));
               // After the move the file system must point at the config file's new path, or later
               // reads and writes would target the old directory.
               vfs.SetArchiveFileName(newArchiveFileName);
            }
         }
      }

      private void VFS_ArchiveFileNameChanged(object sender, EventArgs e)
      {
         RaiseArchiveFileNameChanged();
      }
   }
}
