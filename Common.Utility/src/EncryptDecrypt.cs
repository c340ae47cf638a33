using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utility
{
    /// <summary>
    /// Symmetric (AES) string encryption: the result is base64 of the IV followed by the cipher text.
    /// </summary>
    public static class EncryptDecrypt
    {
        public static string Encrypt(string value)
        {
            return Encrypt(value, UtilityConstants.DEFAULT_ENCRYPT_DECRYPT_KEY);
        }

        private static string Encrypt(string value, char[] key)
        {
            using (var aes = CreateAes(key))
            using (var ms = new MemoryStream())
            {
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
                    cs.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(string value)
        {
            return Decrypt(value, UtilityConstants.DEFAULT_ENCRYPT_DECRYPT_KEY);
        }

        private static string Decrypt(string value, char[] key)
        {
            var data = Convert.FromBase64String(value);
            using (var aes = CreateAes(key))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(char[] key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
