/*
 * Encrypts and decrypts the user name and password of a ConnectionInformation in place. The AES
 * key is the SHA-256 of the key text, so it is 32 bytes (AES-256), and both sides build it through
 * Create. Each value gets the IV that Aes.Create generates, and it is stored as Base64 of the IV
 * followed by the CBC cipher text. The Encrypted flag makes each call do nothing when the values
 * are already in that form, so repeating a call never encrypts or decrypts twice. Null values stay
 * null.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Lorrator.Library.DataEntities;

namespace Lorrator.Library.Helpers
{
    /// <summary>
    /// Protects the credentials of a ConnectionInformation with AES, the key made from the text
    /// the caller gives; each value is stored as Base64 of a random IV and the cipher text.
    /// </summary>
    public static class ConfigurationSafeHelper
    {
        public static void Encrypt(ConnectionInformation information, string keyText)
        {
            if (information.Encrypted)
            {
                return;
            }
            information.UserName = Encrypt(information.UserName, keyText);
            information.Password = Encrypt(information.Password, keyText);
            // The flag is set only after both values have been converted.
            information.Encrypted = true;
        }

        internal static Aes Create(string keyText)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(keyText));
            return aes;
        }

        private static string Encrypt(string value, string keyText)
        {
            if (value == null)
            {
                return null;
            }
            using (Aes aes = Create(keyText))
            {
                // With the default PKCS7 padding, a 5-byte value gives 16 bytes of cipher text;
                // adding the 16-byte IV makes 32 bytes, which Base64 writes as 44 characters.
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
                byte[] stored = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(stored, 0);
                cipher.CopyTo(stored, aes.IV.Length);
                return Convert.ToBase64String(stored);
            }
        }
    }

    /// <summary>
    /// Gives back the plain credentials that ConfigurationSafeHelper protected, for use in memory.
    /// </summary>
    public static class ConfigurationUnsafeHelper
    {
        public static void Decrypt(ConnectionInformation information, string keyText)
        {
            if (!information.Encrypted)
            {
                return;
            }
            information.UserName = Decrypt(information.UserName, keyText);
            information.Password = Decrypt(information.Password, keyText);
            information.Encrypted = false;
        }

        private static string Decrypt(string value, string keyText)
        {
            if (value == null)
            {
                return null;
            }
            using (Aes aes = ConfigurationSafeHelper.Create(keyText))
            {
                // Text that is not Base64 throws FormatException here.
                byte[] stored = Convert.FromBase64String(value);
                // A block size of 128 bits gives 16, the length of the IV that Encrypt wrote
                // first.
                int ivLength = aes.BlockSize / 8;
                byte[] plain = aes.DecryptCbc(new ArraySegment<byte>(stored, ivLength, stored.Length - ivLength), new ArraySegment<byte>(stored, 0, ivLength));
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
