/*
 * Checks helpers in Utils and SymmetricEncryption the way their callers use them: unique file
 * names, a reversible XOR plus Base64 encoding, DES password round-trips, SHA-256 hashing of a
 * stream, and down-scaling of PNG icons. Temporary folders get random names and are removed in
 * finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Lantevex.QuataTor.Common.Utilities;
using Xunit;

namespace Lantevex.QuataTor.Tests.Common
{
    public class UtilsTests
    {
        [Fact]
        public void UniqueFileNameSkipsTakenNamesButKeepsTheExcludedPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string taken = Path.Combine(dir, "Lib_1.zip");
                // With Lib_1.zip taken, the next free name built from "Lib/1" is "Lib_1 (2).zip".
                File.WriteAllText(taken, "");

                // ZipNameHelper passes the extension without its dot; the name's invalid characters become '_'.
                Assert.Equal(Path.Combine(dir, "Lib_1 (2).zip"), Utils.GenerateUniqueFileName("Lib/1", "zip", dir, string.Empty));
                // Renaming to the current name keeps it (ShapeLibraryArchive.Rename passes the old folder).
                Assert.Equal(taken, Utils.GenerateUniqueFileName("Lib_1", ".zip", dir, taken));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LicenceTextSurvivesXorAndBase64AsAppLicenseManagerStoresIt()
        {
            string name = "Jürgen Ölsen <j@x>";

            string stored = Utils.Base64Encode(Utils.XorEncrypt(name, 13));

            // The stored form decodes to different text, so the XOR step really changes it, and
            // applying XOR again with the same key restores the name.
            Assert.NotEqual(name, Utils.Base64Decode(stored));
            Assert.Equal(name, Utils.XorEncrypt(Utils.Base64Decode(stored), 13));
        }

        [Fact]
        public void PasswordSurvivesEncryptionAsAccountRepositoryStoresIt()
        {
            byte[] salt = Encoding.ASCII.GetBytes("saltsalt");

            // Encrypt and Decrypt are given the same password, salt and both sizes, which have to
            // match for the text to come back.
            string stored = SymmetricEncryption.Encrypt<DESCryptoServiceProvider>("pa55 wörd", "secret", salt, 8, 8);

            Assert.NotEqual("pa55 wörd", stored);
            Assert.Equal("pa55 wörd", SymmetricEncryption.Decrypt<DESCryptoServiceProvider>(stored, "secret", salt, 8, 8));
        }

        [Fact]
        public void HashCoversTheWholeStreamAndLeavesItAtItsStart()
        {
            // OnlineCategory.SaveIconStream hashes a stream just written; ReadIconStream hands the hashed stream on.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("icon"));
            // The position is moved to the end to show that the hash still covers every byte from
            // the start.
            stream.Seek(0, SeekOrigin.End);

            string hash = Utils.ComputeSha256Hash(stream);

            Assert.Equal(Utils.ComputeSha256Hash("icon"), hash);
            // A SHA-256 digest is 32 bytes, so two hex characters per byte gives 64.
            Assert.Equal(64, hash.Length);
            Assert.Equal(0, stream.Position);
        }

        [Fact]
        public void ScaledIconFitsTheBoxKeepingItsShapeAndTheSourceStaysReadable()
        {
            Stream preview;
            using (var image = new Bitmap(300, 150))
                preview = Utils.GetPngFileStream(image);

            // 300×150 scaled into a 96×96 box: the width limits it, and 96/300 = 0.32 gives 96×48.
            using (Stream icon = Utils.ScaleDownImage(preview, new Size(96, 96)))
            using (Image scaled = Image.FromStream(icon))
                Assert.Equal(new Size(96, 48), scaled.Size);
            Assert.Equal(0, preview.Position);
            // PowerPointImportReader drops the shape when no icon comes back.
            Assert.Null(Utils.ScaleDownImage(new MemoryStream(new byte[] { 1, 2, 3 }), new Size(96, 96)));
        }
    }
}
