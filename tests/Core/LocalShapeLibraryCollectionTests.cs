using System;
using System.IO;
using System.Linq;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local;
using Lantevex.QuataTor.Core.ShapeLibrary;
using Xunit;

namespace Lantevex.QuataTor.Tests.Core
{
    public sealed class LocalShapeLibraryCollectionTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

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
            Assert.Same(added, collection.Single());

            ILocalShapeLibraryCollection reloaded = Load();
            IShapeLibrary library = reloaded.Single();
            Assert.Equal("My shapes", library.Name);
            // The factory's trial limits reach the library.
            Assert.Equal(8, library.TrialShapesTotal);
            Assert.Equal(4, library.TrialShapesPerCategory);

            Assert.True(reloaded.RemoveShapeLibrary(library));
            Assert.Empty(Load());
        }
    }
}
