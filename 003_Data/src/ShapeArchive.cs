/*
 * Reads and writes one shape stored as a folder of entries (data.json, config.xml, icon.jpg,
 * preview.jpg) inside a category's archive file, under the category's ShapesDirectory. The
 * directory field holds only the folder name; the Directory property joins it to ShapesDirectory
 * with the archive's separator, and every entry path is built from that. Each method and property
 * holds the archive's sync root while it works, and since Monitor locks are reentrant, Delete and
 * CopyTo can read Directory or call LoadShapeConfig while already holding it. Saving a config can
 * rename the folder, which changes Directory for all later calls.
 */
using System;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

internal sealed class ShapeArchive : IShapeArchive
{
    private string directory = string.Empty;

    private ArchiveFile zipFile;

    private ICategoryArchive categoryArchive;

    private IConfigRepository<IShapeConfig> configRepository;

    /// <summary>
    /// All four arguments are required; directory is the folder name relative to the category's
    /// ShapesDirectory, not a full path.
    /// </summary>
    internal ShapeArchive(ArchiveFile zipFile, ICategoryArchive categoryArchive, string directory, IConfigRepository<IShapeConfig> configRepository)
    {
        if (zipFile == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128348777));
        }
        if (categoryArchive == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128344333));
        }
        if (directory == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128344320));
        }
        if (configRepository == null)
        {
            throw new ArgumentNullException(ResourceStrings.sn(1128348704));
        }
        this.zipFile = zipFile;
        this.categoryArchive = categoryArchive;
        this.directory = directory;
        this.configRepository = configRepository;
    }

    public string ArchiveFileName
    {
        get
        {
            string archiveFileName;
            lock (this.zipFile.GetSyncRoot())
            {
                archiveFileName = this.categoryArchive.ArchiveFileName;
            }
            return archiveFileName;
        }
    }

    public string Directory
    {
        get
        {
            string result;
            lock (this.zipFile.GetSyncRoot())
            {
                result = this.categoryArchive.ShapesDirectory + this.zipFile.GetDirectorySeparator() + this.directory;
            }
            return result;
        }
    }

    public void Delete()
    {
        lock (this.zipFile.GetSyncRoot())
        {
            // Removes the entries under the shape's full folder path; the object keeps its
            // directory name afterwards.
            this.zipFile.RemoveEntries(this.Directory);
        }
    }

    public Stream LoadShapeData()
    {
        Stream result;
        lock (this.zipFile.GetSyncRoot())
        {
            // ReadEntry's result is returned as is, null included; unlike LoadShapeConfig, no
            // missing-entry check is made here.
            string entryName = this.Directory + this.zipFile.GetDirectorySeparator() + "data.json";
            result = this.zipFile.ReadEntry(entryName);
        }
        return result;
    }

    public void SaveShapeData(Stream data)
    {
        lock (this.zipFile.GetSyncRoot())
        {
            string fileName = Utils.CombinePaths(this.Directory, "data.json", this.zipFile.GetDirectorySeparator());
            // A null stream removes the stored entry rather than writing an empty one; the icon
            // and preview setters follow the same rule.
            if (data != null)
            {
                this.zipFile.AddEntryFromStream(fileName, data);
            }
            else
            {
                this.zipFile.RemoveEntry(fileName);
            }
        }
    }

    public IShapeConfig LoadShapeConfig()
    {
        IShapeConfig result;
        lock (this.zipFile.GetSyncRoot())
        {
            string entryName = this.Directory + this.zipFile.GetDirectorySeparator() + "config.xml";
            Stream stream = this.zipFile.ReadEntry(entryName);
            // The using block accepts a null stream, so the missing-entry check can sit inside it
            // and a found stream is still disposed after Load.
            using (stream)
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(string.Format("Shape config '{0}' doesn't exist.", entryName));
                }
                result = this.configRepository.Load(stream);
            }
        }
        return result;
    }

    public void SaveShapeConfig(IShapeConfig shapeConfig)
    {
        lock (this.zipFile.GetSyncRoot())
        {
            // The rename runs first so the Directory used for config.xml below is already the new
            // folder.
            this.RenameDirectory(shapeConfig.Name);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                this.configRepository.Save(shapeConfig, memoryStream);
                string fileName = this.Directory + this.zipFile.GetDirectorySeparator() + "config.xml";
                this.zipFile.AddEntryFromStream(fileName, memoryStream);
            }
        }
    }

    public Stream LoadShapeIcon()
    {
        Stream result;
        lock (this.zipFile.GetSyncRoot())
        {
            string entryName = this.Directory + this.zipFile.GetDirectorySeparator() + "icon.jpg";
            result = this.zipFile.ReadEntry(entryName);
        }
        return result;
    }

    public void SaveShapeIcon(Stream image)
    {
        lock (this.zipFile.GetSyncRoot())
        {
            string fileName = Utils.CombinePaths(this.Directory, "icon.jpg", this.zipFile.GetDirectorySeparator());
            if (image != null)
            {
                this.zipFile.AddEntryFromStream(fileName, image);
            }
            else
            {
                this.zipFile.RemoveEntry(fileName);
            }
        }
    }

    public Stream LoadShapePreviewImage()
    {
        Stream result;
        lock (this.zipFile.GetSyncRoot())
        {
            string entryName = this.Directory + this.zipFile.GetDirectorySeparator() + "preview.jpg";
            result = this.zipFile.ReadEntry(entryName);
        }
        return result;
    }

    public void SaveShapePreviewImage(Stream image)
    {
        lock (this.zipFile.GetSyncRoot())
        {
            string fileName = Utils.CombinePaths(this.Directory, "preview.jpg", this.zipFile.GetDirectorySeparator());
            if (image != null)
            {
                this.zipFile.AddEntryFromStream(fileName, image);
            }
            else
            {
                this.zipFile.RemoveEntry(fileName);
            }
        }
    }

    public IShapeArchive CopyTo(ICategoryArchive destCategory)
    {
        ShapeArchive result;
        // Only a CategoryArchive exposes its backing ArchiveFile through GetStore, so any other
        // ICategoryArchive is rejected with ArgumentException.
        if (destCategory is CategoryArchive)
        {
            lock (this.zipFile.GetSyncRoot())
            {
                ArchiveFile destZip = ((CategoryArchive)destCategory).GetStore();
                IShapeConfig shapeConfig = this.LoadShapeConfig();
                // The copy's folder name comes from the shape's config name made unique within the
                // destination's ShapesDirectory, so a missing config.xml stops the copy with
                // FileNotFoundException before anything is imported.
                string directory = ZipNameHelper.MakeUniqueName(destZip, shapeConfig.Name, destCategory.ShapesDirectory, null);
                this.zipFile.ImportEntries(this.Directory, destCategory.ShapesDirectory + this.zipFile.GetDirectorySeparator() + directory, destZip, null);
                // The returned archive points at the destination store and category and shares
                // this config repository; this object still refers to the source.
                result = new ShapeArchive(destZip, destCategory, directory, this.configRepository);
            }
            return result;
        }
        throw new ArgumentException(ResourceStrings.sn(1128348555));
    }

    private void RenameDirectory(string name)
    {
        lock (this.zipFile.GetSyncRoot())
        {
            // The current folder name is passed along with the new one; when the resulting name
            // equals the current folder, nothing is moved.
            string directory = ZipNameHelper.MakeUniqueName(this.zipFile, name, this.categoryArchive.ShapesDirectory, this.directory);
            if (directory != this.directory)
            {
                // Both paths are full folder paths; e.g. with '/' as separator and a unique name
                // of 'Pump', entries move from ShapesDirectory/Valve to ShapesDirectory/Pump.
                this.zipFile.RenameEntries(this.categoryArchive.ShapesDirectory + this.zipFile.GetDirectorySeparator() + this.directory, this.categoryArchive.ShapesDirectory + this.zipFile.GetDirectorySeparator() + directory);
                // Updating the field afterwards keeps Directory in step with the moved entries.
                this.directory = directory;
            }
        }
    }
}
