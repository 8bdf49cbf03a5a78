using System;
using System.IO;
using Ionic.Zip;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Xunit;

namespace Lantevex.QuataTor.Tests.Data
{
    public class ShapeLibraryArchiveTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "DataTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        /// <summary>Adds entries to an archive by hand, as CategoryArchive and ShapeArchive name them.</summary>
        internal static void AddEntries(string file, string password, Action<ZipFile> add)
        {
            using (var zip = File.Exists(file) ? ZipFile.Read(file) : new ZipFile(file))
            {
                zip.Password = password;
                add(zip);
                zip.Save();
            }
        }

        /// <summary>A category's Config.plist as CategoryConfigSerializer reads it: its element names are the hidden
        /// strings' placeholders, its icon size "32x32" (the add-in writes the size in a hidden format).</summary>
        internal static string CategoryConfig(string name)
        {
            return string.Format("<{0} {1}=\"1.0\"><{2}>{4}</{2}><{3}>32x32</{3}></{0}>", ResourceStrings.Get(1128348358),
                ResourceStrings.Get(1128347545), ResourceStrings.Get(1128348096), ResourceStrings.Get(1128347739), name);
        }

        [Fact]
        public void AddedLibraryIsListedWithItsConfig()
        {
            var collection = new ShapeLibraryCollectionArchive(directory, "AD52ABDE0D254C89A2B07C89E78A14AF", false, "1A7F16443D43432A9E337644706F6BC9");

            IShapeLibraryArchive added = collection.AddShapeLibrary("Arrows", "lib1");

            IShapeLibraryArchive listed = Assert.Single(collection.GetShapeLibraries());
            // The library's folder takes the library's name.
            Assert.Equal(Path.Combine(directory, "Arrows", "Library.sbsx"), listed.ArchiveFileName);
            Assert.Equal(added.ArchiveFileName, listed.ArchiveFileName);
            var config = listed.LoadShapeLibraryConfig();
            Assert.Equal("Arrows", config.Name);
            Assert.Equal("lib1", config.Id);
            Assert.Empty(listed.GetCategories());
            // Adding a category stops here: its Config.plist element names are hidden strings.
        }

        [Fact]
        public void CategoriesAtTheRootOfASingleFileLibraryAndTheirShapesAreFound()
        {
            var collection = new ShapeLibraryCollectionArchive(directory, "pw", true, "cat");
            string file = collection.AddShapeLibrary("Arrows", "lib1").ArchiveFileName;
            // Category and shape entries as CategoryArchive and ShapeArchive name them; their configs' contents are
            // hidden strings, so they are written here.
            AddEntries(file, "pw", zip =>
            {
                zip.AddEntry("Basic/Config.plist", "-");
                zip.AddEntry("Basic/Shapes/Arrow/config.xml", "-");
                zip.AddEntry("Basic/Shapes/Arrow/icon.jpg", new byte[] { 1, 2, 3 });
            });

            ICategoryArchive category = Assert.Single(Assert.Single(collection.GetShapeLibraries()).GetCategories());
            IShapeArchive shape = Assert.Single(category.GetShapes());
            Assert.Equal("Basic/Shapes/Arrow", shape.Directory);
            using (var icon = (MemoryStream)shape.LoadShapeIcon())
                Assert.Equal(new byte[] { 1, 2, 3 }, icon.ToArray());
        }
    }
}
