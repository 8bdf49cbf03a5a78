/*
 * Exposes a shape library stored in one of two ways: as one zip archive that holds every category
 * as a folder, or as a directory that holds one category archive per file next to the library
 * archive. Every public operation locks the library archive's sync root. Category archives created
 * in multi-file mode are given that same root, so library and category I/O run under one lock.
 * Saving the library config first renames the archive, or its directory, to fit the config name,
 * and then writes config.json. Path changes on the library archive are passed on as
 * ArchiveFileNameChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

internal sealed class LocalShapeLibraryArchive : IShapeLibraryArchive
{
    /// <summary>
    /// Fixed at construction, this flag selects for every later call between folders inside one
    /// archive and one file per category in the archive's directory.
    /// </summary>
    private readonly bool isSingleFile;
    /// <summary>
    /// In multi-file mode GetCategories lists files matching "*" plus this extension, and
    /// AddCategory names new category files with it.
    /// </summary>
    private readonly string categoryFileExtension = string.Empty;
    private readonly string password;
    private readonly IConfigRepository<IShapeLibraryConfig> shapeLibraryConfigRepo;
    private readonly IConfigRepository<ICategoryConfig> categoryConfigRepo;
    private readonly IConfigRepository<IShapeConfig> shapeConfigRepo;

    /// <summary>
    /// This is the library-level archive, and its sync root is the lock that this class and every
    /// category archive it creates share.
    /// </summary>
    private readonly ZipArchiveFile _archive;

    public event EventHandler ArchiveFileNameChanged;

    public string ArchiveFileName { get { lock (_archive.GetSyncRoot()) return _archive.FilePath; } }
    public bool IsSingleFile { get { return isSingleFile; } }

    /// <summary>
    /// The password may be null; only the file name and the extension are checked.
    /// </summary>
    public LocalShapeLibraryArchive(string archiveFileName, string password, bool isSingleFile, string categoryFileExtension)
    {
        if (archiveFileName == null) throw new ArgumentNullException("archiveFileName");
        if (categoryFileExtension == null) throw new ArgumentNullException("categoryFileExtension");

        this.categoryFileExtension = categoryFileExtension;
        this.isSingleFile = isSingleFile;
        this.password = password;

        shapeLibraryConfigRepo = new ShapeLibraryConfigRepository();
        categoryConfigRepo = new CategoryConfigSerializer();
        shapeConfigRepo = new ShapeConfigSerializer();

        _archive = new ZipArchiveFile(archiveFileName, password);
        // Subscribing here means that later SetFilePath or MoveTo calls on the archive surface as
        // ArchiveFileNameChanged.
        _archive.ArchiveFileChanged += OnArchiveFileChanged;

        // ensure dir exists
        var dir = Path.GetDirectoryName(archiveFileName);
        // For a bare file name such as "lib.zip", GetDirectoryName returns an empty string, and
        // CreateDirectory then throws.
        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// The new category's config, with authorName as last modifier, is saved before the wrapper is
    /// returned, all while holding the library lock.
    /// </summary>
    public ICategoryArchive AddCategory(string name, string authorName)
    {
        var conf = new CategoryConfig(name);
        conf.LastModifiedBy = authorName;

        ICategoryArchive arch;
        lock (_archive.GetSyncRoot())
        {
            if (isSingleFile)
            {
                // The name chosen is one not already used in the archive, so two categories with
                // the same display name do not share entries.
                var archivePath = ZipNameHelper.MakeUniqueName(_archive, name, string.Empty, null);
                arch = new CategoryArchive(_archive, this, null, Utils.CombinePaths(string.Empty, archivePath, _archive.GetDirectorySeparator()), categoryConfigRepo, shapeConfigRepo);
            }
            else
            {
                // Uniqueness is checked against the files in the library archive's directory,
                // using the config name plus the category extension.
                var destFile = Utils.GenerateUniqueFileName(conf.Name, categoryFileExtension, Path.GetDirectoryName(_archive.FilePath), string.Empty);

                // Passing the library sync root as the lock token makes the category archive lock
                // on the same object as this class.
                var newArchive = new ZipArchiveFile(_archive.GetSyncRoot(), destFile, password);
                arch = new CategoryArchive(newArchive, this, null, string.Empty, categoryConfigRepo, shapeConfigRepo);
            }
            arch.SaveCategoryConfig(conf);
        }
        return arch;
    }

    /// <summary>
    /// New category wrappers are built on every call, and nothing is cached between calls.
    /// </summary>
    public IList<ICategoryArchive> GetCategories()
    {
        var list = new List<ICategoryArchive>();

        lock (_archive.GetSyncRoot())
        {
            string[] libraryArchiveFileNames;

            if (isSingleFile)
            {
                // Categories are read as the folders under the archive's root, which is the empty
                // path.
                list.AddRange(CategoryArchive.CreateSubCategoryList(_archive, @"", this, null, categoryConfigRepo, shapeConfigRepo));
            }
            else
            {
                var archiveDirectory = Path.GetDirectoryName(_archive.FilePath);

                // A missing directory yields an empty list rather than an exception.
                if (Directory.Exists(archiveDirectory))
                    libraryArchiveFileNames = Directory.GetFiles(archiveDirectory, "*" + categoryFileExtension).Where(x =>
                    {
                        var name = Path.GetFileName(x);
                        // This keeps the library config from being listed as a category when the
                        // extension would match it; with an extension of ".json", for example,
                        // config.json would otherwise appear.
                        return name != "config.json";
                    }).ToArray();
                else
                    libraryArchiveFileNames = new string[0];

                for (var i = 0; i < libraryArchiveFileNames.Length; ++i)
                {
                    var newArchive = new ZipArchiveFile(_archive.GetSyncRoot(), libraryArchiveFileNames[i], password);
                    var cat = new CategoryArchive(newArchive, this, null, string.Empty, categoryConfigRepo, shapeConfigRepo);
                    list.Add(cat);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// In single-file mode only the archive file is removed. In multi-file mode the directory
    /// holding the library archive is deleted recursively, together with every category file in it.
    /// </summary>
    public void Delete()
    {
        lock (_archive.GetSyncRoot())
        {
            if (isSingleFile)
            {
                if (File.Exists(_archive.FilePath))
                    File.Delete(_archive.FilePath);
            }
            else
            {
                Directory.Delete(Path.GetDirectoryName(_archive.FilePath), true);
            }
        }
    }

    /// <summary>
    /// ReadEntry returning null is reported as FileNotFoundException rather than being passed to
    /// the repository.
    /// </summary>
    public IShapeLibraryConfig LoadShapeLibraryConfig()
    {
        lock (_archive.GetSyncRoot())
        {
            using (var source = _archive.ReadEntry("config.json"))
            {
                if (source == null)
                    throw new FileNotFoundException(string.Format("File {0} not found in archive", "config.json"));
                return shapeLibraryConfigRepo.Load(source);
            }
        }
    }

    public void SaveShapeLibraryConfig(IShapeLibraryConfig shapeLibraryConfig)
    {
        // The name is checked before anything else because it drives the rename.
        if (string.IsNullOrEmpty(shapeLibraryConfig.Name))
            throw new ArgumentException("Config Name is null or empty");

        lock (_archive.GetSyncRoot())
        {
            // The rename runs first, so config.json is written into the archive at its new
            // location.
            if (isSingleFile)
                RenameSingleFileLibrary(shapeLibraryConfig.Name);
            else
                RenameMultipleFileLibrary(shapeLibraryConfig.Name);

            using (var ms = new MemoryStream())
            {
                shapeLibraryConfigRepo.Save(shapeLibraryConfig, ms);
                _archive.AddEntryFromStream("config.json", ms);
            }
        }
    }

    protected void RaiseArchiveFileNameChanged()
    {
        var h = ArchiveFileNameChanged;
        if (h != null)
            h(this, EventArgs.Empty);
    }

    /// <summary>
    /// The archive file is renamed to a unique name derived from the library name, but only when
    /// that file already exists on disk.
    /// </summary>
    private void RenameSingleFileLibrary(string name)
    {
        IArchiveFile a = _archive;

        if (a == null)
            throw new InvalidOperationException("Failed to access archive file");

        if (File.Exists(a.FilePath))
            ZipNameHelper.RenameToUniqueName(a, name);
    }

    /// <summary>
    /// In multi-file mode the library name is the directory name. The directory is moved to a
    /// unique sibling name, and the archive path is re-pointed to the same file name inside the
    /// moved directory.
    /// </summary>
    private void RenameMultipleFileLibrary(string name)
    {
        var a = _archive;
        if (a == null)
            throw new InvalidOperationException("Failed to access archive file");

        lock (_archive.GetSyncRoot())
        {
            var directory = Path.GetDirectoryName(_archive.FilePath);
            var parent = Path.GetDirectoryName(directory);

            // Generate a unique file name in the same place as the old directory, exluding the old directory from checks for existing file
            var destDir = Utils.GenerateUniqueFileName(name, null, parent, directory);

            // The old directory is left out of the uniqueness check, so saving under the name it
            // already has can yield the same path, and then nothing is moved.
            if (destDir != directory)
            {
                Directory.Move(directory, destDir);

                var destFile = Path.Combine(destDir, Path.GetFileName(a.FilePath));
                // SetFilePath raises ArchiveFileChanged, which reaches ArchiveFileNameChanged
                // subscribers through OnArchiveFileChanged.
                a.SetFilePath(destFile);
            }
        }
    }

    private void OnArchiveFileChanged(object sender, EventArgs e)
    {
        RaiseArchiveFileNameChanged();
    }
}
