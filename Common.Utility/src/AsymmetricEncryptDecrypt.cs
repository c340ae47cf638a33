using Common.Error;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utility
{
    /// <summary>
    /// Encrypts content with a generated symmetric key, which is itself protected by an RSA key pair.
    /// </summary>
    public sealed class AsymmetricEncryptDecrypt
    {
        /// <summary>
        /// Encrypts the string with a new symmetric key; the key is RSA encrypted with the public key into a header.
        /// </summary>
        /// <typeparam name="TAlgorithm">The symmetric algorithm.</typeparam>
        /// <param name="unencryptedString">The string to encrypt.</param>
        /// <param name="publicKey">The base64 RSA public key blob.</param>
        /// <param name="cipherMode">The cipher mode; defaults to CBC.</param>
        /// <returns>The base64 encrypted header and content.</returns>
        public static string Encrypt<TAlgorithm>(string unencryptedString, string publicKey, CipherMode cipherMode = CipherMode.CBC)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("The string, to be encrypted, must not be null or empty.", unencryptedString);
                v.NullOrEmpty("The public key cannot be null or empty.", publicKey);
            });

            // Output layout is the RSA-protected header followed directly by the symmetric
            // ciphertext, all in one base64 string.
            using (var algorithm = new TAlgorithm())
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                algorithm.Mode = cipherMode;
                // Block size is set before GenerateIV and key size before GenerateKey, so the
                // generated IV and key have those lengths. For RijndaelManaged both come out at
                // 256 bits.
                algorithm.BlockSize = algorithm.LegalBlockSizes[0].MaxSize;
                algorithm.KeySize = algorithm.LegalKeySizes[0].MaxSize;
                algorithm.GenerateKey();
                algorithm.GenerateIV();

                var key = algorithm.Key;
                var iv = algorithm.IV;

                // Decrypt restores mode, block size and key size from this header. Padding is not
                // recorded, so both sides use the algorithm default.
                var header = new Header(cipherMode, algorithm.BlockSize, algorithm.KeySize, key, iv);
                header.Write(writer, publicKey);
                // The header bytes must reach the stream before the CryptoStream starts appending
                // ciphertext to it.
                writer.Flush();

                using (var encryptor = algorithm.CreateEncryptor(key, iv))
                using (var cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                using (var streamWriter = new StreamWriter(cryptoStream, Encoding.Unicode))
                {
                    // Text is encoded as UTF-16 (Encoding.Unicode), and Decrypt reads it back with
                    // the same encoding.
                    streamWriter.Write(unencryptedString);
                    streamWriter.Flush();
                }

                // By now, disposing the CryptoStream has written the final padded block and closed
                // ms. ToArray still works on a closed MemoryStream.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Encrypts the string using Rijndael as the symmetric algorithm.
        /// </summary>
        public static string Encrypt(string unencryptedString, string publicKey, CipherMode cipherMode = CipherMode.CBC)
        {
            return Encrypt<RijndaelManaged>(unencryptedString, publicKey, cipherMode);
        }

        /// <summary>
        /// Decrypts a string produced by Encrypt, using the RSA private key to recover the symmetric key.
        /// </summary>
        /// <typeparam name="TAlgorithm">The symmetric algorithm.</typeparam>
        /// <param name="encryptedString">The base64 encrypted string.</param>
        /// <param name="privateKey">The base64 RSA private key blob.</param>
        /// <returns>The decrypted string.</returns>
        public static string Decrypt<TAlgorithm>(string encryptedString, string privateKey)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("The string to decrypt cannot be null or empty.", encryptedString);
                v.NullOrEmpty("The private key cannot be empty.", privateKey);
            });

            // Malformed base64 throws FormatException here, before any key is used.
            var encryptedBytes = Convert.FromBase64String(encryptedString);

            using (var algorithm = new TAlgorithm())
            using (var ms = new MemoryStream(encryptedBytes))
            using (var reader = new BinaryReader(ms))
            {
                // Reading the header leaves ms at the first ciphertext byte, which is where the
                // CryptoStream starts reading.
                var header = Header.Read(reader, privateKey);
                algorithm.BlockSize = header.BlockSize;
                algorithm.KeySize = header.KeySize;
                algorithm.Mode = header.Mode;

                using (var decryptor = algorithm.CreateDecryptor(header.SymmetricKey, header.SymmetricIV))
                using (var cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream, Encoding.Unicode))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Decrypts the string using Rijndael as the symmetric algorithm.
        /// </summary>
        public static string Decrypt(string encryptedString, string privateKey)
        {
            return Decrypt<RijndaelManaged>(encryptedString, privateKey);
        }

        /// <summary>
        /// Generates a new RSA key pair as base64 CSP blobs.
        /// </summary>
        /// <param name="publicKey">The public key.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="keySize">The key size; defaults to 2048.</param>
        public static void GenerateKeyPair(out string publicKey, out string privateKey, int keySize = 2048)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                // The private blob also carries the public parameters. Both are CSP blobs, the
                // format Header imports.
                privateKey = Convert.ToBase64String(rsa.ExportCspBlob(true));
                publicKey = Convert.ToBase64String(rsa.ExportCspBlob(false));
            }
        }

        /// <summary>
        /// Wire layout, with every integer a little-endian Int32: mode, block size in bits, key
        /// size in bits, encrypted key length, encrypted key, IV length, IV. Only the key is
        /// encrypted; the IV is stored in the clear.
        /// </summary>
        private class Header
        {
            public CipherMode Mode { get; private set; }
            public int BlockSize { get; private set; }
            public int KeySize { get; private set; }
            public byte[] SymmetricKey { get; private set; }
            public byte[] SymmetricIV { get; private set; }

            public Header(CipherMode mode, int blockSize, int keySize, byte[] symmetricKey, byte[] symmetricIV)
            {
                Mode = mode;
                BlockSize = blockSize;
                KeySize = keySize;
                SymmetricKey = symmetricKey;
                SymmetricIV = symmetricIV;
            }

            public static Header Read(BinaryReader reader, string privateRSAKey)
            {
                var mode = (CipherMode)reader.ReadInt32();
                var blockSize = reader.ReadInt32();
                var keySize = reader.ReadInt32();
                var encryptedKeyLength = reader.ReadInt32();
                var encryptedKey = reader.ReadBytes(encryptedKeyLength);
                var ivLength = reader.ReadInt32();
                var iv = reader.ReadBytes(ivLength);

                byte[] symmetricKey = null;
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(Convert.FromBase64String(privateRSAKey));
                    // Passing true selects OAEP padding to match Write. A key from a different
                    // pair makes this throw CryptographicException.
                    symmetricKey = rsa.Decrypt(encryptedKey, true);
                }

                return new Header(mode, blockSize, keySize, symmetricKey, iv);
            }

            public void Write(BinaryWriter writer, string publicRSAKey)
            {
                byte[] encryptedKey = null;
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(Convert.FromBase64String(publicRSAKey));
                    // OAEP limits how much RSA can encrypt. With a 2048-bit key and SHA-1 OAEP the
                    // limit is 214 bytes, well above a 32-byte symmetric key.
                    encryptedKey = rsa.Encrypt(SymmetricKey, true);
                }

                // Field order here must match the reads in Read exactly.
                writer.Write((int)Mode);
                writer.Write(BlockSize);
                writer.Write(KeySize);
                writer.Write(encryptedKey.Length);
                writer.Write(encryptedKey);
                writer.Write(SymmetricIV.Length);
                writer.Write(SymmetricIV);
            }
        }
    }
}
