/*
 * Encrypts a string's UTF-8 bytes with TripleDES in ECB mode, streamed through a CryptoStream in
 * 4096-byte reads, and returns the ciphertext as Base64. The one-argument Encrypt supplies the
 * class-level key, and null or empty input gives an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utility
{
    /// <summary>
    /// Encrypts values with TripleDES for storage in the database.
    /// </summary>
    public class DbEncrypt : Interfaces.IDbEncrypt
    {
        /// <summary>
        /// Its UTF-8 bytes become the TripleDES key, so the string must encode to a legal key
        /// length of 16 or 24 bytes.
        /// </summary>
        private static string ENCRYPTION_KEY = "{DB_ENCRYPT_KEY}";
	private const int BLOCK_SIZE = 4096;

        public string Encrypt(string value)
        {
            return Encrypt( value, ENCRYPTION_KEY );
        }

	    public string Encrypt(string value, string key)
	    {
	        string encryptedValue = string.Empty;
	        if(string.IsNullOrEmpty(value))
		    {
			    return string.Empty;
		    }

	        using(System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(value)))
		    {
			    using(System.IO.MemoryStream ms2 = new System.IO.MemoryStream())
	            {
	                EncryptStream( ms, ms2, key );
	                // The CryptoStream has already closed ms2 by this point; MemoryStream.ToArray
	                // still returns the contents after close.
	                encryptedValue = System.Convert.ToBase64String(ms2.ToArray());
	                ms2.Close();
	            }
		        ms.Close();
		    }
		    return encryptedValue;
	    }

	    private void EncryptStream(System.IO.Stream inputStream, System.IO.Stream outputStream, string key)
	    {
		    byte[] buffer = new byte[BLOCK_SIZE];
		    long bytesVisited = 0;
		    long inputLength = inputStream.Length;
		    int by;
		 
		    System.Security.Cryptography.ICryptoTransform transform = null;
		    System.Security.Cryptography.TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
		    // Setting Key throws CryptographicException when the byte count is not a legal
		    // TripleDES key size.
		    des.Key = System.Text.Encoding.UTF8.GetBytes(key);
		    des.Mode = System.Security.Cryptography.CipherMode.ECB;
		    transform = des.CreateEncryptor();

		    using(System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(outputStream, transform, System.Security.Cryptography.CryptoStreamMode.Write))
		    {
			    // Read may return fewer bytes than asked, so the loop counts what was read. For
			    // example, 10000 input bytes arrive as 4096, 4096 and 1808.
			    while(bytesVisited < inputLength)
			    {
				    by = inputStream.Read( buffer, 0, DbEncrypt.BLOCK_SIZE );
				    cryptoStream.Write( buffer, 0, by ); 
				    bytesVisited += by;
			    }
			    // Writes the last padded block. With the default PKCS7 padding, 3 input bytes give
			    // one 8-byte block, which is 12 Base64 characters.
			    cryptoStream.FlushFinalBlock();
			    cryptoStream.Close();
		    }
	    }

        
    }
}
