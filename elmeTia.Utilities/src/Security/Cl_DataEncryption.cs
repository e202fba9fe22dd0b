using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace elmeTia.Utilities.Security
{
	/// <summary>
	/// Class is responsible for data encryption
	/// </summary>
	public class Cl_DataEncryption
	{
		/// <summary>
		/// Decrypt given file using TripleDES crypto algorithm
		/// </summary>
		/// <param name="vrpFile"></param>
		/// <returns>
		/// Decrypted data
		/// </returns>
		public static String DecryptFile(String vrpFile)
		{
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			String retVal = null;

			// A 192-bit size is three-key TripleDES. The key below must be 24 bytes and the IV 8
			// bytes, which is the TripleDES block size. All three methods must use the same key
			// and IV, or decryption fails.
			tdes.KeySize = 192;
			// placeholder key
			byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
			tdes.Key = key;
			// placeholder IV
			byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
			tdes.IV = iv;

			// Open the file
			using (FileStream fSource = new FileStream(vrpFile, FileMode.Open, FileAccess.Read))
			{
				// Decryption happens as the file is read. The provider defaults to CBC mode with
				// PKCS7 padding, so data written with another key, mode or padding fails with
				// CryptographicException near the end of the stream.
				using (CryptoStream cryptoStreamSource =
							  new CryptoStream(fSource, tdes.CreateDecryptor(tdes.Key, tdes.IV), CryptoStreamMode.Read))
				{
					// Code page 1250 is used for the plaintext on both the encrypt and decrypt
					// sides. Changing it on one side only garbles non-ASCII characters.
					using (StreamReader reader = new StreamReader(cryptoStreamSource, Encoding.GetEncoding(1250)))
					{
						retVal = reader.ReadToEnd();
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Decrypt given text using TripleDES crypto algorithm
		/// </summary>
		/// <param name="vrpTextToDecrypt"></param>
		/// <returns>
		/// Decrypted text
		/// </returns>
		public static String DecryptText(String vrpTextToDecrypt)
		{
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			String retVal = null;

			tdes.KeySize = 192;
			// placeholder key
			byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
			tdes.Key = key;
			// placeholder IV
			byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
			tdes.IV = iv;

			// Open the stream
			using (MemoryStream fSource = new MemoryStream(Encoding.GetEncoding(1250).GetBytes(vrpTextToDecrypt)))
			{
				// The input is turned back into bytes with code page 1250. It must therefore be
				// the exact string returned by EncryptText, not Base64 or hex.
				using (CryptoStream cryptoStreamSource = new CryptoStream(fSource, tdes.CreateDecryptor(tdes.Key, tdes.IV), CryptoStreamMode.Read))
				{
					using (StreamReader reader = new StreamReader(cryptoStreamSource, Encoding.GetEncoding(1250)))
					{
						retVal = reader.ReadToEnd();
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Encrypt given text using TripleDES crypto algorithm
		/// </summary>
		/// <param name="vrpTextToEncrypt"></param>
		/// <returns>
		/// Encrypted text
		/// </returns>
		public static String EncryptText(String vrpTextToEncrypt)
		{
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			String retVal = null;

			tdes.KeySize = 192;
			// placeholder key
			byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
			tdes.Key = key;
			// placeholder IV
			byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
			tdes.IV = iv;

			// Open the stream
			using (MemoryStream fSource = new MemoryStream(Encoding.GetEncoding(1250).GetBytes(vrpTextToEncrypt)))
			{
				// Reading through the encryptor yields ciphertext padded up to a multiple of 8
				// bytes. For example, 5 plaintext bytes give 8 and 8 give 16. Those bytes are then
				// decoded as code page 1250 text.
				using (CryptoStream CryptoStreamSource = new CryptoStream(fSource, tdes.CreateEncryptor(tdes.Key, tdes.IV), CryptoStreamMode.Read))
				{
					using (StreamReader reader = new StreamReader(CryptoStreamSource, Encoding.GetEncoding(1250)))
					{
						retVal = reader.ReadToEnd();
					}
				}
			}
			return retVal;
		}
	}
}
