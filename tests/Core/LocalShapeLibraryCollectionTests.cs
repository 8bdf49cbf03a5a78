/*
 * Checks that a local shape library collection keeps its libraries on disk. Each test works in its
 * own temporary folder, and Load builds a fresh collection over the same subfolders on every call,
 * so a second call reads back what the first instance wrote. Category archives are written into a
 * library's folder by hand through ShapeLibraryArchiveTests before reloading.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Core.ShapeLibrary;
using Lantevex.QuataTor.Tests.Data;
using Xunit;

namespace Lantevex.QuataTor.Tests.Core
{
    public sealed class LocalShapeLibraryCollectionTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path. xUnit makes a new instance for each test, so each
        /// test gets its own folder, and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Only the 8 and the 4 are checked below, as the reloaded library's trial total and
        /// per-category limit.
        /// </summary>
        private readonly ShapeLibraryCollectionFactory factory = new ShapeLibraryCollectionFactory(null, 8, 4, new AccountCredentials(), "client", true, true);

        public void Dispose()
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        private ILocalShapeLibraryCollection Load()
        {
            ILocalShapeLibraryCollection collection = factory.CreateLocalShapeLibraryCollection(
                Path.Combine(directory, "Libraries"), "client", Path.Combine(directory, "Import"), Path.Combine(directory, "ImportBackup"));
            // Load is called before the collection is handed back, so the first test can check
            // IsLoaded straight away.
            collection.Load();
            return collection;
        }

        [Fact]
        public void AddedLibraryIsLoadedAgainWithTheTrialLimitsAndRemovalDeletesIt()
        {
            ILocalShapeLibraryCollection collection = Load();
            Assert.True(collection.IsLoaded);
            Assert.Empty(collection);

            IShapeLibrary added = collection.AddShapeLibrary("My shapes");
            // The library that AddShapeLibrary returns is the very instance the collection holds.
            Assert.Same(added, collection.Single());

            ILocalShapeLibraryCollection reloaded = Load();
            IShapeLibrary library = reloaded.Single();
            Assert.Equal("My shapes", library.Name);
            // The factory's trial limits reach the library.
            Assert.Equal(8, library.TrialShapesTotal);
            Assert.Equal(4, library.TrialShapesPerCategory);

            Assert.True(reloaded.RemoveShapeLibrary(library));
            // A new collection over the same folder finds nothing, so the removal reached the disk
            // and not just the list in memory.
            Assert.Empty(Load());
        }

        [Fact]
        public void CategoryFilesAreReadAtLoadAndTakeShapesNamedWithSpaces()
        {
            Load().AddShapeLibrary("My shapes");
            // A category file next to the library, as the collection's archive names and locks it.
            string file = Path.Combine(Directory.GetDirectories(Path.Combine(directory, "Libraries")).Single(), "Basic.1A7F16443D43432A9E337644706F6BC9");
            ShapeLibraryArchiveTests.AddEntries(file, "AD52ABDE0D254C89A2B07C89E78A14AF", zip => zip.AddEntry("Config.plist", ShapeLibraryArchiveTests.CategoryConfig("Basic")));

            ICategory category = Assert.Single(Load().Single().Categories);
            Assert.Equal("Basic", category.Name);

            // PowerPoint names its shapes with spaces; a second shape of the same name gets a folder of its own.
            for (int i = 0; i < 2; i++)
                category.AddShape(new Bitmap(4, 4), new Bitmap(8, 8), new MemoryStream(new byte[] { 1 }), "fmt", null, null, "AutoShape 3").Execute();
            Assert.Equal(new[] { "AutoShape 3", "AutoShape 3" }, Load().Single().Categories.Single().Shapes.Select(shape => shape.Name));
        }
    }
}
