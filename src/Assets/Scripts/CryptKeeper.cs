/*
 * Turns text into Base64 strings by AES-encrypting it under a key hashed from a passphrase.
 * generateKeyo builds its plaintext from two readings of the current UTC time and hands it to
 * Encrypto, which hashes the key with SHA-512, encrypts under the IV that Aes.Create generates,
 * and returns the IV followed by the ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Assets.Scripts
{
    public static class CryptKeeper
    {
        public static string generateKeyo()
        {
            string sharedKey = "YOUR_SHARED_KEY";
            DateTime theTime = DateTime.UtcNow;
            // DateTime.ToString uses the current culture, so the plaintext's format depends on the
            // machine's settings.
            string timedString = theTime.ToString();
            string moreGarbage = "garbage";
            theTime = DateTime.UtcNow;
            theTime = theTime.AddYears(-46);

            return Encrypto(timedString + moreGarbage + theTime.ToString() , sharedKey);
        }
        /// <summary>
        /// Extension method that throws ArgumentException for a null or empty key or text; its
        /// Base64 output decodes to 16 IV bytes and then the ciphertext.
        /// </summary>
        public static string Encrypto(this string text, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key must have valid value.", "key");
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("The text must have valid value.", "text");
            }

            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var hash = SHA512.Create();
            byte[] aesKey = new byte[24];
            // Only the first 24 of SHA-512's 64 bytes are kept, giving a 192-bit AES key.
            Buffer.BlockCopy(hash.ComputeHash(Encoding.UTF8.GetBytes(key)), 0, aesKey, 0, 24);

            using (var aes = Aes.Create())
            {
                if (aes == null)
                {
                    throw new ArgumentException("Parameter must not be null.", "aes");
                }

                aes.Key = aesKey;

                using (var cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV))
                using (var resultStream = new MemoryStream())
                {
                    // The CryptoStream is disposed before ToArray so that it writes the final
                    // padded block; with the default PKCS7 padding, a 5-byte text gives 16
                    // ciphertext bytes, 32 with the IV, which is 44 Base64 characters.
                    using (var aesStream = new CryptoStream(resultStream, cryptoTransform, CryptoStreamMode.Write))
                    using (var plainStream = new MemoryStream(buffer))
                    {
                        plainStream.CopyTo(aesStream);
                    }

                    var result = resultStream.ToArray();
                    var combined = new byte[aes.IV.Length + result.Length];
                    Array.ConstrainedCopy(aes.IV, 0, combined, 0, aes.IV.Length);
                    Array.ConstrainedCopy(result, 0, combined, aes.IV.Length, result.Length);

                    return Convert.ToBase64String(combined);
                }
            }
        }
    }
}
