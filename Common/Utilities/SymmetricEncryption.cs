using System;
using System.Security.Cryptography;
using System.Text;

namespace Lantevex.QuataTor.Common.Utilities
{
    /// <summary>Encrypts text with a key and IV derived from a password and salt (PBKDF2); the result is Base64.</summary>
    public static class SymmetricEncryption
    {
        public static string Encrypt<T>(string text, string password, byte[] salt, int keySize, int ivSize) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = Create<T>(password, salt, keySize, ivSize))
            using (var encryptor = algorithm.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt<T>(string text, string password, byte[] salt, int keySize, int ivSize) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = Create<T>(password, salt, keySize, ivSize))
            using (var decryptor = algorithm.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>Sizes are in bytes.</summary>
        private static T Create<T>(string password, byte[] salt, int keySize, int ivSize) where T : SymmetricAlgorithm, new()
        {
            // Default PBKDF2 (SHA-1, 1000 iterations); changing it or the salt changes the key, so
            // older text no longer decrypts. The salt needs at least 8 bytes.
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt))
            {
                var algorithm = new T();
                algorithm.Key = deriveBytes.GetBytes(keySize);
                // The IV is the bytes right after the key; swapping the two calls breaks existing
                // ciphertext. Sizes must suit T, e.g. 32 and 16 for AES.
                algorithm.IV = deriveBytes.GetBytes(ivSize);
                return algorithm;
            }
        }
    }
}
