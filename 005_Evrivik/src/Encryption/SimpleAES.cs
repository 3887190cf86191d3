using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evrivik.Encryption
{
    /// <summary>
    /// Encrypts the passwords that connection settings remember. The key is made at random on first
    /// use and kept in the user's application data, so the stored text is useless elsewhere; where
    /// the key is lost, the passwords cannot be read back and are asked for again.
    /// </summary>
    public sealed class SimpleAES
    {
        private static SimpleAES instance;
        private readonly byte[] key;

        private SimpleAES()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evrivik", "aes.key");
            if (File.Exists(file) && new FileInfo(file).Length == 32)
                key = File.ReadAllBytes(file);
            else
            {
                key = new byte[32];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, key);
            }
        }

        public static SimpleAES Instance
        {
            get { return instance ?? (instance = new SimpleAES()); }
        }

        /// <summary>The text encrypted with a new random IV, in Base64 (IV first).</summary>
        public string EncryptToString(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>Reads EncryptToString's text back; throws where it was not made with this key.</summary>
        public string DecryptString(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return System.Text.Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
