using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlbeLix.Tools.Encryption
{
    /// <summary>
    /// AES encryption of short texts (the key is the SHA-256 of the pass, the IV the first 16 bytes
    /// of iv), and bcrypt hashes with a fixed salt so the same text always gives the same hash.
    /// </summary>
    public static class SimpleCrypter
    {
        public static string EncryptIt(string text, string pass, string iv)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var aes = CreateAes(pass, iv))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptIt(string encrypted, string pass, string iv)
        {
            if (string.IsNullOrEmpty(encrypted)) return encrypted;
            using (var aes = CreateAes(pass, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// salt is the 22-character bcrypt salt; the work factor is the log2 of the rounds.
        /// </summary>
        public static string SimpleBcryptHash(string text, int workFactor, string salt)
        {
            return BCrypt.Net.BCrypt.HashPassword(text, "$2a$" + workFactor.ToString("D2") + "$" + salt);
        }

        private static Aes CreateAes(string pass, string iv)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(pass));
            var ivBytes = new byte[16];
            Array.Copy(Encoding.UTF8.GetBytes(iv), ivBytes, Math.Min(16, Encoding.UTF8.GetByteCount(iv)));
            aes.IV = ivBytes;
            return aes;
        }
    }
}
