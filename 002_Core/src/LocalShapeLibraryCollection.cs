using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;

/// <summary>
/// Provides the collection of the user's own shape libraries, stored on local storage.
/// </summary>
internal sealed class LocalShapeLibraryCollection : ShapeLibraryCollectionBase, ILocalShapeLibraryCollection
{
    /// <param name="clientId">The client identifier, written as the author of the categories added here.</param>
    /// <param name="importDirectory">The directory of files to import. Not read: the importer of its files
    /// (SbsxFileReader) needs a PowerPoint reader that only the add-in has.</param>
    /// <param name="importBackupDirectory">The directory that keeps the imported files; not used either.</param>
    public LocalShapeLibraryCollection(IShapeLibraryCollectionArchive shapeLibraryArchive, int trialShapesTotal, int trialShapesPerCategory,
                                       ICategoryCacheProvider categoryCacheProvider, IShapeCacheProvider shapeCacheProvider, IShapeLibraryClipboard clipboard,
                                       string clientId, string importDirectory, string importBackupDirectory)
        : base(clipboard, trialShapesTotal, trialShapesPerCategory)
    {
        if (shapeLibraryArchive == null)
        {
            throw new ArgumentNullException("shapeLibraryArchive");
        }

        this.shapeLibraryArchive = shapeLibraryArchive;
        this.categoryCacheProvider = categoryCacheProvider;
        this.shapeCacheProvider = shapeCacheProvider;
        this.clientId = clientId;
    }

    /// <summary>
    /// Loads the shape libraries from the archive, once.
    /// </summary>
    public override void Load(ProgressDelegate progress = null)
    {
        lock (this.loadingState.LockToken)
        {
            if (this.loadingState.Value || this.loadedState.Value)
            {
                return;
            }
            this.loadingState.Value = true;
        }

        Logger.Info("Start loading local shape libraries");
        double span = progress.Invoke(0.0, double.NaN);

        this.libraries.Clear();
        IList<IShapeLibraryArchive> shapeLibraryArchives = this.shapeLibraryArchive.GetShapeLibraries();
        span = progress.Invoke(0.05f, span);

        for (int i = 0; i < shapeLibraryArchives.Count; i++)
        {
            // Each library reads its categories within its share of the 5-99% band.
            ShapeLibraryBase shapeLibrary = this.CreateShapeLibrary(shapeLibraryArchives[i]);
            IRequest loadRequest = shapeLibrary.Load();
            double start = 0.05f + (i / (double)shapeLibraryArchives.Count) * 0.94f;
            loadRequest.Progress += (sender, e) => span = progress.Invoke(start + e.Progress / shapeLibraryArchives.Count * 0.94f, span);
            loadRequest.Execute();
            this.libraries.Add(shapeLibrary);
            span = progress.Invoke(0.05f + ((i + 1) / (double)shapeLibraryArchives.Count) * 0.94f, span);
        }

        Logger.Info("Done loading local shape libraries");
        span = progress.Invoke(1.0, span);

        lock (this.loadingState.LockToken)
        {
            this.loadedState.Value = true;
            this.loadingState.Value = false;
        }
        this.RaiseLoaded();
    }

    /// <summary>
    /// Adds a new, empty shape library (blocking).
    /// </summary>
    public IShapeLibrary AddShapeLibrary(string name)
    {
        ShapeLibraryBase shapeLibrary = this.CreateShapeLibrary(this.shapeLibraryArchive.AddShapeLibrary(name));
        this.libraries.Add(shapeLibrary);
        return shapeLibrary;
    }

    /// <summary>
    /// Removes a shape library from the collection and deletes its archive.
    /// </summary>
    public override bool RemoveShapeLibrary(IShapeLibrary shapeLibrary)
    {
        if (!this.libraries.Contains(shapeLibrary))
        {
            return false;
        }

        bool removed = base.RemoveShapeLibrary(shapeLibrary);
        ((ShapeLibraryBase)shapeLibrary).GetArchive().Delete();
        return removed;
    }

    private ShapeLibraryBase CreateShapeLibrary(IShapeLibraryArchive archive)
    {
        var shapeLibrary = new ShapeLibraryBase(this, this.trialShapesTotal, this.trialShapesPerCategory, archive, this.categoryCacheProvider, this.shapeCacheProvider, this.clientId);
        shapeLibrary.LoadFromArchive();
        return shapeLibrary;
    }

    private readonly IShapeLibraryCollectionArchive shapeLibraryArchive;
    private readonly ICategoryCacheProvider categoryCacheProvider;
    private readonly IShapeCacheProvider shapeCacheProvider;
    private readonly string clientId;
}
