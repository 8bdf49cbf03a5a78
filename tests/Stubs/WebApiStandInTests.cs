/*
 * Runs the program's account, repository and collection classes against a WebApiServer on the
 * loopback port that WebApiAddress picks and writes into the registry value WebApiUrl. xUnit
 * builds a new instance for each test: the constructor makes a temporary folder with a catalogue
 * subfolder and starts the server, and Dispose stops it, puts the registry value back and deletes
 * the folder. The Registry collection keeps these tests from running in parallel with other tests
 * in that collection, which share the same registry value. Most tests build their data through the
 * repository with the static Bob credentials.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Online;
using Lantevex.QuataTor.Core.Account;
using Lantevex.QuataTor.Core.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Data.Account;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibraryUser;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;
using Microsoft.Win32;
using Xunit;

namespace Lantevex.QuataTor.Tests.Stubs
{
    /// <summary>
    /// The program's own classes against the web API stand-in (stubs/WebApi), started on a free port of 127.0.0.1
    /// that the registry value WebApiUrl names.
    /// </summary>
    [Collection("Registry")]
    public sealed class WebApiStandInTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "WebApiTests" + Guid.NewGuid().ToString("N"));
        private readonly WebApiServer server;
        /// <summary>
        /// As a field initializer this runs before the constructor body, so the port is chosen and
        /// WebApiUrl set before the server is built on that port; the URL ends at the host root.
        /// </summary>
        private readonly WebApiAddress address = new WebApiAddress("/");
        /// <summary>
        /// Static and read-only, so every test uses the same email and password as the library
        /// owner.
        /// </summary>
        private static readonly AccountCredentials Bob = new AccountCredentials("bob@example.com", "secret1");

        public WebApiStandInTests()
        {
            // The server serves this folder as its catalogue, so the folder must exist first; the
            // catalogue test copies an archive into it.
            Directory.CreateDirectory(Path.Combine(directory, "catalogue"));
            server = new WebApiServer(address.Port, Path.Combine(directory, "catalogue"));
            server.Start();
        }

        public void Dispose()
        {
            // The server is stopped first, then the registry value is restored, then the folder is
            // deleted recursively, along with every local collection folder the tests wrote under
            // it.
            server.Dispose();
            address.Dispose();
            Directory.Delete(directory, true);
        }

        private IOnlineShapeLibraryCollection Online(string folder, AccountCredentials credentials)
        {
            // Each folder name gives a collection its own local directory, so "first" and "second"
            // in one test keep separate copies.
            return new ShapeLibraryCollectionFactory(null, 8, 4, credentials, "client", true, true).CreateOnlineShapeLibraryCollection(Path.Combine(directory, folder));
        }

        private static IShapeLibraryRepository Repository() => new ShapeLibraryRepositoryFactory().CreateShapeLibraryRepository("client");

        /// <summary>
        /// Creates a library named Team owned by Bob and returns the id the server gave it, which
        /// every later call uses to address that library.
        /// </summary>
        private static string BobsLibrary(IShapeLibraryRepository repository) =>
            repository.AddShapeLibrary(new AddOrUpdateShapeLibraryEntity { Name = "Team", AccountEmailAddress = Bob.Username, AccountPassword = Bob.Password }, Bob).Execute().Id;

        [Fact]
        public void AccountIsCreatedOnceAndLogsIn()
        {
            var manager = new AccountManager("client");

            Assert.NotEmpty(manager.CreateAccount("ann@example.com", "Ann", "secret1").Execute());

            // A second account with the same email is refused with ApplicationError, even with a
            // different name and password.
            var refused = Assert.Throws<WebApiServerException>(() => manager.CreateAccount("ann@example.com", "Ann 2", "other").Execute());
            Assert.Equal(WebApiServerError.ApplicationError, refused.Error);
            AccountCheckResult login = manager.CheckAccount("ann@example.com", "secret1").Execute();
            // Exists and PasswordMatch are separate results; a wrong password leaves PasswordMatch
            // false.
            Assert.True(login.Exists && login.PasswordMatch);
            Assert.False(manager.CheckAccount("ann@example.com", "wrong").Execute().PasswordMatch);
        }

        [Fact]
        public void LibraryMadeByOneCollectionIsSyncedByASecond()
        {
            // This collection starts with empty credentials and is loaded before it creates the
            // account and the library in one call.
            IOnlineShapeLibraryCollection first = Online("first", new AccountCredentials());
            first.Load();
            IOnlineShapeLibrary library = first.CreateAccountAndShapeLibrary("bob@example.com", "Bob", "secret1").Execute();
            library.SetProperty(ShapeLibraryProperty.Name, "Team shapes").Execute();

            // A second collection, in its own folder and with the new account's credentials,
            // fetches the library by id, so the renamed title must have reached the server.
            IOnlineShapeLibrary synced = Online("second", new AccountCredentials("bob@example.com", "secret1")).DownloadShapeLibrary(library.Id).Execute();

            Assert.Equal("Team shapes", synced.Name);
            // The account that created the library gets Administer rights.
            Assert.Equal(ShapeLibraryAccessRights.Administer, synced.AccessRights);
            // Categories and shapes stop in the client: a local category's config is written with a hidden format
            // (the icon size) and cannot be read back, so they are checked through the repository below.
        }

        [Fact]
        public void CategoriesAndShapesComeBackWholeAndThenOnlyTheirChanges()
        {
            IShapeLibraryRepository repository = Repository();
            string id = BobsLibrary(repository);
            string root = repository.AddRootCategory(id, new AddOrUpdateRootCategoryEntity { Name = "Arrows", Icon = new Bitmap(4, 4) }, Bob).Execute();
            // A null path puts the subcategory directly under the root category.
            string sub = repository.AddSubCategory(id, root, null, new AddOrUpdateSubCategoryEntity { Name = "Bent" }, Bob).Execute();
            // The shape goes into the subcategory and carries three bytes of data; "Line" below
            // has no path, so it sits directly in the root.
            string shape = repository.AddShape(id, root, new[] { sub }, new AddOrUpdateShapeEntity { Name = "Arrow", DataFormat = "pptx", Data = new MemoryStream(new byte[] { 1, 2, 3 }) }, Bob).Execute();
            string kept = repository.AddShape(id, root, null, new AddOrUpdateShapeEntity { Name = "Line" }, Bob).Execute();

            // A null revision with All asks for the whole library rather than for changes.
            ShapeLibraryEntity whole = repository.GetShapeLibrary(id, null, GetShapeLibraryIncludeOptions.All, Bob).Execute();
            RootCategoryEntity arrows = whole.Categories[root];
            Assert.Equal(new[] { "Arrows", "Bent", "Arrow", "Line" }, new[] { arrows.Name, arrows.Categories[sub].Name, arrows.Categories[sub].Shapes[shape].Name, arrows.Shapes[kept].Name });
            // Two counts both the shape in the subcategory and the one at the root.
            Assert.Equal(2, arrows.ShapeCount);
            // Not empty because the root category was given a 4x4 icon.
            Assert.NotEmpty(arrows.IconHash);
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)repository.GetShapeData(id, root, new[] { sub }, shape, Bob).Execute()).ToArray());
            // The root category's archive file, read back through the local archive classes, holds
            // the one subcategory with its one shape.
            ICategoryArchive packed = CategoryArchive.CreateCategoryArchive(repository.GetRootCategoryArchiveFile(id, root, Bob).Execute(), null);
            Assert.Single(Assert.Single(packed.GetSubCategories()).GetShapes());

            repository.DeleteShape(id, root, new[] { sub }, shape, Bob).Execute();
            // Passing the earlier revision asks only for what changed since then.
            ShapeLibraryEntity changes = repository.GetShapeLibrary(id, whole.Revision, GetShapeLibraryIncludeOptions.Shapes, Bob).Execute();

            // The single delete moved the revision by one: if whole.Revision is 5,
            // changes.Revision is 6 and FromRevision is 5.
            Assert.Equal(whole.Revision + 1, changes.Revision);
            Assert.Equal(whole.Revision, changes.FromRevision);
            SubCategoryEntity bent = changes.Categories[root].Categories[sub];
            // A deleted shape comes back as its key with a null value, while the unchanged "Line"
            // is not sent at all, so the root's shape list is empty.
            Assert.Null(bent.Shapes[shape]);
            Assert.Empty(changes.Categories[root].Shapes);
        }

        [Fact]
        public void UserAddedReadOnlyReadsTheLibraryButMayNotChangeIt()
        {
            IShapeLibraryRepository repository = Repository();
            string id = BobsLibrary(repository);
            var carl = new AccountCredentials("carl@example.com", "secret2");
            new AccountManager("client").CreateAccount(carl.Username, "Carl", carl.Password).Execute();
            // Before being added as a user, the account cannot read the library.
            Assert.Throws<WebApiServerException>(() => repository.GetShapeLibrary(id, null, GetShapeLibraryIncludeOptions.None, carl).Execute());

            repository.AddShapeLibraryUser(id, new AddOrUpdateShapeLibraryUserEntity { Name = "Carl", EmailAddress = carl.Username, AccessRights = "ReadOnly" }, Bob).Execute();

            // The rights string the owner set is what the reader sees.
            Assert.Equal("ReadOnly", repository.GetShapeLibrary(id, null, GetShapeLibraryIncludeOptions.None, carl).Execute().AccessRights);
            Assert.Equal(id, Assert.Single(new AccountRepositoryFactory().CreateAccountRepository("client").GetShapeLibraries(carl).Execute()).Id);
            // Read-only rights refuse writes with NotAuthorized.
            var refused = Assert.Throws<WebApiServerException>(() => repository.AddRootCategory(id, new AddOrUpdateRootCategoryEntity { Name = "Mine" }, carl).Execute());
            Assert.Equal(WebApiServerError.NotAuthorized, refused.Error);
            // The owner's email with a wrong password is refused in the same way.
            var wrong = Assert.Throws<WebApiServerException>(() => repository.DeleteShapeLibrary(id, new AccountCredentials(Bob.Username, "wrong")).Execute());
            Assert.Equal(WebApiServerError.NotAuthorized, wrong.Error);
        }

        [Fact]
        public void CancelledIconDownloadTakenFromTheQueueDoesNotRunAfterTheCancel()
        {
            IOnlineShapeLibraryCollection collection = Online("first", new AccountCredentials());
            collection.Load();
            IOnlineShapeLibrary library = collection.CreateAccountAndShapeLibrary("bob@example.com", "Bob", "secret1").Execute();
            // As the library makes its categories; AddCategory stops at the category config's hidden format.
            ICategoryArchive archive = new ShapeLibraryCollectionArchive(Path.Combine(directory, "written"), null, false, "zip").AddShapeLibrary("Written").AddCategory("Arrows", null);
            // The casts reach CreateCategory, which wraps the local category archive as a category
            // of the online library.
            var category = (OnlineCategory)((OnlineShapeLibrary)library).CreateCategory(archive);
            var manager = new FileDownloadManager(Repository());
            // The cast reaches the queue's own download and cancel methods.
            var queue = (RootCategoryImageQueue)manager.CreateCategoryDownloader();
            // The handler sets taken on reaching the gap and then blocks on release; done is the
            // queue's completion callback.
            var taken = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            bool ran = false;
            // The queue asks this handler after it has taken the download from its list and before it registers
            // the request, so the cancel below falls between the two.
            manager.AddCategoryCancelHandler((s, e) => { taken.Set(); release.Wait(); });

            // The success and error callbacks both set ran, so ran stays false only if neither of
            // them runs.
            queue.DownloadCategoryIcon(category, stream => ran = true, done.Set, error => ran = true, Bob);
            // Waits up to five seconds for the queue to reach the handler, where the download has
            // been taken but not yet registered.
            Assert.True(taken.Wait(5000));
            // The cancel lands in that gap; release then lets the queue go on.
            queue.CancelCategoryDownload(category);
            release.Set();

            // Completion is still reported, yet no result or error is delivered.
            Assert.True(done.Wait(5000));
            Assert.False(ran);
        }

        [Fact]
        public void CatalogueIsListedFromItsArchivesForAnyoneAndServedWhole()
        {
            // A category with one shape, written by the local archive classes into a folder of its
            // own.
            ICategoryArchive archive = new ShapeLibraryCollectionArchive(Path.Combine(directory, "written"), null, false, "zip").AddShapeLibrary("Written").AddCategory("Flags", null);
            archive.AddShape("Flag");
            string file = Path.Combine(directory, "catalogue", "flags.zip");
            // In the catalogue folder the file name without its extension becomes the category id,
            // which is why "flags" is used below.
            File.Copy(archive.ArchiveFileName, file);
            IShapeLibraryRepository repository = Repository();

            // Empty credentials: the catalogue is read without an account.
            ShapeLibraryEntity catalogue = repository.GetShapeLibrary("catalogue", null, GetShapeLibraryIncludeOptions.Categories, new AccountCredentials()).Execute();

            Assert.True(catalogue.IsPublic);
            Assert.Equal("ReadOnly", catalogue.AccessRights);
            Assert.Equal(1, catalogue.Categories["flags"].ShapeCount);
            // The archive is served byte for byte as it lies on disk.
            Assert.Equal(File.ReadAllBytes(file), ((MemoryStream)repository.GetRootCategoryArchiveFile("catalogue", "flags", new AccountCredentials()).Execute()).ToArray());
            // The categories' names are in their configs, which the archive classes cannot read back (the icon size's
            // hidden format), so the download collection cannot list them yet.
        }
    }
}
