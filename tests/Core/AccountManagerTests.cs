/*
 * Checks AccountManager against the real config file and against FakeAccountRepository. The first
 * test saves credentials through one manager and reads them back through a new one, keeping any
 * existing file's bytes and restoring them afterwards. The second runs two library updates through
 * the Update helper, which waits for the updated or error event. It then checks that the list
 * follows the server's ids and names while keeping the same object for an id that stays.
 */
using System;
using System.IO;
using Lantevex.QuataTor.Common;
using System.Linq;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Core.Account;
using Xunit;

namespace Lantevex.QuataTor.Tests.Core
{
    [Collection("Registry")]
    public class AccountManagerTests
    {
        [Fact]
        public void CredentialsAreSavedEncryptedAndReadBackByTheNextStart()
        {
            string file = Consts.AccountConfigFileName;
            // null records that no file existed, so finally deletes the file rather than restoring
            // it.
            byte[] kept = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                new AccountManager("client").Credentials.Set("ann@example.com", "secret");

                AccountCredentials read = new AccountManager("client").Credentials;
                Assert.Equal("ann@example.com", read.Username);
                Assert.Equal("secret", read.Password);
                Assert.DoesNotContain("secret", File.ReadAllText(file));
            }
            finally
            {
                if (kept == null)
                    File.Delete(file);
                else
                    File.WriteAllBytes(file, kept);
            }
        }

        [Fact]
        public void LibraryListFollowsTheServerListThroughTheDiffer()
        {
            var repository = new FakeAccountRepository();
            repository.Libraries.Add(new ShapeLibraryItem { Id = "1", Name = "Icons" });
            repository.Libraries.Add(new ShapeLibraryItem { Id = "2", Name = "Arrows" });
            var manager = new AccountManager(repository);
            Update(manager);
            ShapeLibraryItem icons = manager.ShapeLibraries[0];

            repository.Libraries.Clear();
            repository.Libraries.Add(new ShapeLibraryItem { Id = "1", Name = "Icons 2" });
            repository.Libraries.Add(new ShapeLibraryItem { Id = "3", Name = "Flags" });
            Update(manager);

            Assert.Equal(new[] { "1:Icons 2", "3:Flags" }, manager.ShapeLibraries.Select(l => l.Id + ":" + l.Name));
            // A library kept by id is renamed in place, not replaced.
            Assert.Same(icons, manager.ShapeLibraries[0]);
        }

        private static void Update(AccountManager manager)
        {
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                // Either event releases the wait; the error event also keeps the exception, so the
                // test can fail on it after unsubscribing.
                EventHandler updated = (s, e) => done.Set();
                EventHandler<Lantevex.QuataTor.Common.Utilities.ItemEventArgs<Exception>> failed = (s, e) => { error = e.Item; done.Set(); };
                manager.ShapeLibrariesUpdated += updated;
                manager.ShapeLibraryUpdateError += failed;
                manager.UpdateShapeLibraries(true);
                // Ten-second limit, so a lost event fails the test instead of hanging it.
                Assert.True(done.Wait(10000));
                // Handlers are removed so a later Update does not run them against this call's
                // disposed wait handle.
                manager.ShapeLibrariesUpdated -= updated;
                manager.ShapeLibraryUpdateError -= failed;
                Assert.Null(error);
            }
        }
    }
}
