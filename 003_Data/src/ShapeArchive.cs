using System;
using System.IO;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// One shape stored as a directory in a category's zip archive, holding data, config, icon and
/// preview entries. Every access locks on the archive's lock object so shapes sharing an archive
/// don't interleave.
/// </summary>
internal sealed class ShapeArchive : IShapeArchive
{
    private string directory = string.Empty;

    private ArchiveFile zipFile;

    private ICategoryArchive categoryArchive;

    private IConfigRepository<IShapeConfig> confiRepository;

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
        this.confiRepository = configRepository;
    }

    public string ArchiveFileName
    {
        get
        {
            string archiveFileName;
            lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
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
            lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
            {
                // Full path is the category's shapes directory, the archive separator, then this
                // shape's directory name.
                result = this.categoryArchive.ShapesDirectory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + this.directory;
            }
            return result;
        }
    }

    public void Delete()
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            this.zipFile.__n0834ab482ddb820733ca4774(this.Directory);
        }
    }

    public Stream LoadShapeData()
    {
        Stream result;
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string entryName = this.Directory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + "data.json";
            result = this.zipFile.__n7ef5afa1f019169cb4b5fef9(entryName);
        }
        return result;
    }

    public void SaveShapeData(Stream data)
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string fileName = Utils.CombinePaths(this.Directory, "data.json", this.zipFile.__n9b6ffcf4a2a990db3f7b398e());
            // A null stream removes the entry instead of writing an empty one.
            if (data != null)
            {
                this.zipFile.__n9b9ba61c80065d5fde490317(fileName, data);
            }
            else
            {
                this.zipFile.__ncbcf0d70918f4dac4b6e406c(fileName);
            }
        }
    }

    public IShapeConfig LoadShapeConfig()
    {
        IShapeConfig result;
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string entryName = this.Directory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + "config.xml";
            Stream stream = this.zipFile.__n7ef5afa1f019169cb4b5fef9(entryName);
            using (stream)
            {
                // Checked inside using: disposing a null stream is allowed, so the missing-entry
                // case still reaches this throw.
                if (stream == null)
                {
                    throw new FileNotFoundException(string.Format("Shape config '{0}' doesn't exist.", entryName));
                }
                result = this.confiRepository.Load(stream);
            }
        }
        return result;
    }

    public void SaveShapeConfig(IShapeConfig shapeConfig)
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            // Renamed before writing so config.xml lands in the directory matching the new name.
            this.RenameDirectory(shapeConfig.Name);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                this.confiRepository.Save(shapeConfig, memoryStream);
                string fileName = this.Directory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + "config.xml";
                this.zipFile.__n9b9ba61c80065d5fde490317(fileName, memoryStream);
            }
        }
    }

    public Stream LoadShapeIcon()
    {
        Stream result;
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string entryName = this.Directory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + "icon.jpg";
            result = this.zipFile.__n7ef5afa1f019169cb4b5fef9(entryName);
        }
        return result;
    }

    public void SaveShapeIcon(Stream image)
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string fileName = Utils.CombinePaths(this.Directory, "icon.jpg", this.zipFile.__n9b6ffcf4a2a990db3f7b398e());
            if (image != null)
            {
                this.zipFile.__n9b9ba61c80065d5fde490317(fileName, image);
            }
            else
            {
                this.zipFile.__ncbcf0d70918f4dac4b6e406c(fileName);
            }
        }
    }

    public Stream LoadShapePreviewImage()
    {
        Stream result;
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string entryName = this.Directory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + "preview.jpg";
            result = this.zipFile.__n7ef5afa1f019169cb4b5fef9(entryName);
        }
        return result;
    }

    public void SaveShapePreviewImage(Stream image)
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            string fileName = Utils.CombinePaths(this.Directory, "preview.jpg", this.zipFile.__n9b6ffcf4a2a990db3f7b398e());
            if (image != null)
            {
                this.zipFile.__n9b9ba61c80065d5fde490317(fileName, image);
            }
            else
            {
                this.zipFile.__ncbcf0d70918f4dac4b6e406c(fileName);
            }
        }
    }

    public IShapeArchive CopyTo(ICategoryArchive destCategory)
    {
        ShapeArchive result;
        // Only CategoryArchive exposes its store, so other category implementations are rejected.
        if (destCategory is CategoryArchive)
        {
            lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
            {
                ArchiveFile destZip = ((CategoryArchive)destCategory).GetStore();
                IShapeConfig shapeConfig = this.LoadShapeConfig();
                // Picks a directory name not yet used in the destination, so copying into the same
                // category doesn't overwrite the source.
                string directory = ZipNameHelper.MakeUniqueName(destZip, shapeConfig.Name, destCategory.ShapesDirectory, null);
                this.zipFile.__n67c7a22cf61937a90802046b(this.Directory, destCategory.ShapesDirectory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + directory, destZip, null);
                result = new ShapeArchive(destZip, destCategory, directory, this.confiRepository);
            }
            return result;
        }
        throw new ArgumentException(ResourceStrings.sn(1128348555));
    }

    private void RenameDirectory(string name)
    {
        lock (this.zipFile.__n8d7b60d577e8e3b1365d34ca())
        {
            // Passing the current directory lets an unchanged name keep its directory instead of
            // getting a new unique one.
            string directory = ZipNameHelper.MakeUniqueName(this.zipFile, name, this.categoryArchive.ShapesDirectory, this.directory);
            if (directory != this.directory)
            {
                this.zipFile.__nc9105127ac83ff4453d50ab4(this.categoryArchive.ShapesDirectory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + this.directory, this.categoryArchive.ShapesDirectory + this.zipFile.__n9b6ffcf4a2a990db3f7b398e() + directory);
                // Updated after the move so Directory points at the renamed entries.
                this.directory = directory;
            }
        }
    }
}
