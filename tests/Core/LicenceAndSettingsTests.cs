/*
 * Checks licence activation and settings against the real SettingsRepository and against
 * FakeSettingsRepository. The licence tests read the stored licence details first and write them
 * back in finally, because they use the shared store. They check that badly formed and well-formed
 * keys are both refused without raising IsActivatedChanged or storing anything, and that stored
 * details never activate whether or not they decode. The settings tests cover trial limits by
 * installation age, a client id generated once and written back, and task pane settings saved on
 * Dispose only after they were read.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Model.Licensing;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Core.Licensing;
using Lantevex.QuataTor.Core.Settings;
using Lantevex.QuataTor.Data.Settings;
using Xunit;

namespace Lantevex.QuataTor.Tests.Core
{
    [Collection("Registry")]
    public class LicenceAndSettingsTests
    {
        [Theory]
        [InlineData("", "")]                                 // name too short
        [InlineData("Ann Example", "PABCD-EFGH")]            // key too short
        [InlineData("Ann Example", "XABCD-EFGHJ-KLMNP-QRSTU")] // 20 characters, not starting with P
        [InlineData("Ann Example", "PABCD-EFGHJ-KLMNP-QRSTU")] // well-formed, reaches the check character
        public void ActivationRefusesKeysWithoutThrowingAndStoresNothing(string name, string code)
        {
            var settings = new SettingsRepository();
            KeyValuePair<string, string> before = settings.GetLicenseDetails();
            var manager = new AppLicenseManager(settings);
            bool changed = false;
            manager.IsActivatedChanged += (s, e) => changed = true;
            try
            {
                IAppLicenseDetails details;
                // Refusal comes back as false with null details rather than as an exception, for
                // every row of data.
                Assert.False(manager.ActivateFullVersion(name, code, out details));

                Assert.Null(details);
                Assert.False(manager.IsActivated);
                Assert.False(changed);
                Assert.Equal(before, settings.GetLicenseDetails());
            }
            finally
            {
                settings.SaveLicenseDetails(before.Key, before.Value);
            }
        }

        [Fact]
        public void StoredLicenceIsRefusedAtStartWhetherReadableOrNot()
        {
            var settings = new SettingsRepository();
            KeyValuePair<string, string> before = settings.GetLicenseDetails();
            try
            {
                // Encoded with XOR and then Base64, the form in which licence text is stored, so
                // these details decode to readable text.
                settings.SaveLicenseDetails(Utils.Base64Encode(Utils.XorEncrypt("Ann Example", 13)), Utils.Base64Encode(Utils.XorEncrypt("PABCD-EFGHJ-KLMNP-QRSTU", 13)));
                Assert.False(new AppLicenseManager(settings).IsActivated);

                // Not Base64: the FormatException is caught and logged.
                settings.SaveLicenseDetails("%%%", "%%%");
                Assert.Null(new AppLicenseManager(settings).LicenseDetails);
            }
            finally
            {
                settings.SaveLicenseDetails(before.Key, before.Value);
            }
        }

        [Theory]
        [InlineData(179, 8, 4)]
        [InlineData(181, 0, 0)]
        public void TrialLimitsEndHalfAYearAfterTheInstallationDate(int daysAgo, int total, int perCategory)
        {
            var settings = new SettingsManager(new FakeSettingsRepository { InstallationDate = DateTime.UtcNow.AddDays(-daysAgo) });

            Assert.Equal(total, settings.TrialShapesTotal);
            Assert.Equal(perCategory, settings.TrialShapesPerCategory);
        }

        [Fact]
        public void ClientIdIsGeneratedOnceAndKept()
        {
            var repository = new FakeSettingsRepository();

            string clientId = new SettingsManager(repository).ClientId;

            // 32 lowercase hex digits. The second manager reads the stored id instead of
            // generating a new one.
            Assert.Matches("^[0-9a-f]{32}$", clientId);
            Assert.Equal(clientId, repository.ClientId);
            Assert.Equal(clientId, new SettingsManager(repository).ClientId);
        }

        [Fact]
        public void TaskPaneSettingsAreSavedOnDisposeOnlyWhenRead()
        {
            var untouched = new FakeSettingsRepository();
            // Disposed without touching TaskPaneSettings, so nothing is saved.
            new SettingsManager(untouched).Dispose();
            Assert.Null(untouched.SavedTaskPaneSettings);

            var read = new FakeSettingsRepository();
            var settings = new SettingsManager(read);
            settings.TaskPaneSettings.Width = 420;
            settings.Dispose();
            Assert.Equal(420, read.SavedTaskPaneSettings.Width);
        }
    }
}
