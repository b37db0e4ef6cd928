/*
 * Provides MD5 hashing helpers and password-based symmetric encryption of byte arrays, base64
 * strings and whole files. RijndaelEncrypt uses TripleDES, and oldRijndaelEncrypt has the same
 * method shapes but uses Rijndael. Both derive the key and IV from the password through
 * PasswordDeriveBytes with a fixed salt, reading the key first and the IV second. In each class,
 * the password overloads feed into the key/IV overload. Because the two classes differ in
 * algorithm and key size, data encrypted by one can only be decrypted by the same class.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Weldatix.IO;

namespace Weldatix.Net.Internet.Encrypt
{
	public class Md5
	{
		/// <summary>
		/// Text is encoded as ASCII, so any non-ASCII character becomes '?' before hashing. This
		/// method and GetHashCode2 therefore agree only for ASCII text, and they return raw bytes
		/// and hex respectively.
		/// </summary>
		public static byte[] GetHashCode(string text)	{
			MD5 ctx = System.Security.Cryptography.MD5.Create();
			byte[] data = Encoding.ASCII.GetBytes(text);
			return ctx.ComputeHash(data);
		}

		/// <summary>
		/// Hashes the UTF-8 bytes and returns 32 lowercase hex characters, two per byte: 0x0A
		/// becomes "0a".
		/// </summary>
		public static string GetHashCode2(string text) {
			byte[] data = Encoding.UTF8.GetBytes(text);
			byte[] hashData;
			using (MemoryStream stm = new MemoryStream(data)) 
			{
				MD5 md5 = System.Security.Cryptography.MD5.Create();
				hashData = md5.ComputeHash(stm);
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hashData) 
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	public class RijndaelEncrypt
	{
		/// <summary>
		/// 24 bytes gives a 192-bit TripleDES key.
		/// </summary>
		private static int keyLength = 24;
		/// <summary>
		/// 8 bytes matches the TripleDES block size, which the IV must equal.
		/// </summary>
		private static int IVLength = 8;

		#region Byte encrypt - dec

		/// <summary>
		/// Only the first len bytes are encrypted. Closing the CryptoStream writes the final padded
		/// block into ms, so ToArray must come after Close. With the default PKCS7 padding, output
		/// is rounded up to a multiple of 8, and a full block is added when already aligned: 10
		/// bytes give 16, and 16 bytes give 24.
		/// </summary>
		public static byte[] Encrypt(byte[] clearData, int len, byte[] Key, byte[] IV) {
			MemoryStream ms = new MemoryStream();
			TripleDES alg = System.Security.Cryptography.TripleDES.Create();
			alg.Key = Key;
			alg.IV = IV;

			CryptoStream cs = new CryptoStream(ms, 
				alg.CreateEncryptor(), 
				CryptoStreamMode.Write);

			cs.Write(clearData, 0,  len);
			cs.Close();

			byte[] encryptedData = ms.ToArray();
			return encryptedData;
		}

		public static string Encrypt(string clearText, string Password) {
			// UTF-16 encoding uses two bytes per character: "abc" becomes 6 bytes, then 8 cipher
			// bytes, then 12 base64 characters.
			byte[] clearData = Encoding.Unicode.GetBytes(clearText) ;
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			// Argument order fixes the draw order: the key takes the first 24 derived bytes and
			// the IV the next 8. Swapping them or changing the counts changes both values, and old
			// data would then fail to decrypt.
			byte[] encryptedData = Encrypt(clearData, 
				clearData.Length, 
				pdb.GetBytes(keyLength),
				pdb.GetBytes(IVLength));

			return Convert.ToBase64String(encryptedData);
		}

		public static byte[] Encrypt(byte[] clearData, string Password) {
			return Encrypt(clearData, clearData.Length, Password);
		}

		/// <summary>
		/// A fresh PasswordDeriveBytes per call means the same password always yields the same key
		/// and IV.
		/// </summary>
		public static byte[] Encrypt(byte[] clearData, int len, string Password) {
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			return Encrypt(clearData, 
				len, 
				pdb.GetBytes(keyLength),
				pdb.GetBytes(IVLength));
		}

		#endregion

		/// <summary>
		/// Streams the input file through the encryptor in 4096-byte chunks into the output file.
		/// </summary>
		public static void Encrypt(string fileIn, string fileOut, string Password) {
			FileStream fsIn = null;
			FileStream fsOut = null;
			CryptoStream encStream = null;
			try	{
				fsIn = FileSync.Open(fileIn, FileMode.Open, FileAccess.Read);
				fsOut = FileSync.Open(fileOut, FileMode.Create, FileAccess.Write);

				PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
					byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

				TripleDES enc = System.Security.Cryptography.TripleDES.Create();
				enc.Key = pdb.GetBytes(keyLength);
				// The literal 8 equals IVLength, keeping file output compatible with the byte
				// overloads.
				enc.IV = pdb.GetBytes(8);
				encStream = new CryptoStream(fsOut, 
					enc.CreateEncryptor(), 
					CryptoStreamMode.Write);

				int bufferLenght = 4096;
				byte[] buffer = new byte[bufferLenght];
				int read;
				do
				{
					read = fsIn.Read(buffer, 0, bufferLenght);
					// The final Read returns 0 and writes nothing, which ends the loop.
					encStream.Write(buffer, 0, read);
				}
				while (read != 0);
				// Without this, the last padded block never reaches the output file.
				encStream.FlushFinalBlock();
			}
			finally	{
				FileSync.Close(fileIn, fsIn);
				FileSync.Close(fileOut, fsOut);
			}
		}

		#region Decypher

		public static byte[] Decrypt(byte[] cipherData, int len, byte[] Key, byte[] IV) {
			// The check is on the array length, so an empty array returns empty without touching
			// the decryptor.
			if (cipherData.Length == 0)
				return new byte[0];
			MemoryStream ms = new MemoryStream();
			TripleDES alg = System.Security.Cryptography.TripleDES.Create();
			alg.Key = Key;
			alg.IV = IV;
			CryptoStream cs = new CryptoStream(ms, 
				alg.CreateDecryptor(), 
				CryptoStreamMode.Write);
			cs.Write(cipherData, 0, len);
			// Close processes the final block and strips padding; with the wrong password or
			// damaged data, this is where decryption fails.
			cs.Close();
			byte[] decryptedData = ms.ToArray();
			return decryptedData;
		}

		/// <summary>
		/// Reverses Encrypt(string, string): base64 decode, decrypt, then UTF-16 decode; text that
		/// is not base64 throws before any decryption.
		/// </summary>
		public static string Decrypt(string cipherText, string Password) {
			byte[] cipherBytes = Convert.FromBase64String(cipherText);

			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			byte[] decryptedData = Decrypt(cipherBytes, 
				cipherBytes.Length,
				pdb.GetBytes(keyLength),
				pdb.GetBytes(IVLength));

			return Encoding.Unicode.GetString(decryptedData);
		}

		public static byte[] Decrypt(byte[] cipherData, string Password) {
			return Decrypt(cipherData, cipherData.Length, Password);
		}

		public static byte[] Decrypt(byte[] cipherData, int len, string Password) {
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			return Decrypt(cipherData, 
				len,
				pdb.GetBytes(keyLength),
				pdb.GetBytes(IVLength));
		}

		/// <summary>
		/// Mirrors the file Encrypt with a decryptor, so it reads only output from that method with
		/// the same password.
		/// </summary>
		public static void Decrypt(string fileIn, string fileOut, string Password) {
			FileStream fsIn = null;
			FileStream fsOut = null;
			CryptoStream encStream = null;
			try	{
				fsIn = FileSync.Open(fileIn, FileMode.Open, FileAccess.Read);
				fsOut = FileSync.Open(fileOut, FileMode.Create, FileAccess.Write);

				PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
					byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

				TripleDES enc = System.Security.Cryptography.TripleDES.Create();
				enc.Key = pdb.GetBytes(keyLength);
				enc.IV = pdb.GetBytes(IVLength);
				encStream = new CryptoStream(fsOut, 
					enc.CreateDecryptor(), 
					CryptoStreamMode.Write);

				int bufferLenght = 4096;
				byte[] buffer = new byte[bufferLenght];
				int read;
				do
				{
					read = fsIn.Read(buffer, 0, bufferLenght);
					encStream.Write(buffer, 0, read);
				}
				while (read != 0);
				encStream.FlushFinalBlock();
			}
			finally	{
				FileSync.Close(fileIn, fsIn);
				FileSync.Close(fileOut, fsOut);
			}	
		}
		#endregion
	}

	/// <summary>
	/// Same API as RijndaelEncrypt, using Rijndael with a 32-byte key and 16-byte IV from the same
	/// password derivation. Output is padded to 16-byte blocks.
	/// </summary>
	public class oldRijndaelEncrypt {

		#region Byte encrypt - dec

		public static byte[] Encrypt(byte[] clearData, int len, byte[] Key, byte[] IV) {
			MemoryStream ms = new MemoryStream();
			Rijndael alg = Rijndael.Create();
			alg.Key = Key;
			alg.IV = IV;

			CryptoStream cs = new CryptoStream(ms, 
				alg.CreateEncryptor(), 
				CryptoStreamMode.Write);

			cs.Write(clearData, 0,  len);
			cs.Close();

			byte[] encryptedData = ms.ToArray();
			return encryptedData;
		}

		public static string Encrypt(string clearText, string Password) {
			byte[] clearData = Encoding.Unicode.GetBytes(clearText) ;
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			byte[] encryptedData = Encrypt(clearData, 
				clearData.Length, 
				pdb.GetBytes(32),
				pdb.GetBytes(16));

			return Convert.ToBase64String(encryptedData);
		}

		public static byte[] Encrypt(byte[] clearData, string Password) {
			return Encrypt(clearData, clearData.Length, Password);
		}

		public static byte[] Encrypt(byte[] clearData, int len, string Password) {
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			return Encrypt(clearData, 
				len, 
				pdb.GetBytes(32),
				pdb.GetBytes(16));
		}

		#endregion

		public static void Encrypt(string fileIn, string fileOut, string Password) {
			FileStream fsIn = null;
			FileStream fsOut = null;
			CryptoStream encStream = null;
			try	{
				fsIn = FileSync.Open(fileIn, FileMode.Open, FileAccess.Read);
				fsOut = FileSync.Open(fileOut, FileMode.Create, FileAccess.Write);

				PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
					byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

				Rijndael enc = Rijndael.Create();
				enc.Key = pdb.GetBytes(32);
				enc.IV = pdb.GetBytes(16);
				encStream = new CryptoStream(fsOut, 
					enc.CreateEncryptor(), 
					CryptoStreamMode.Write);

				int bufferLenght = 4096;
				byte[] buffer = new byte[bufferLenght];
				int read;
				do
				{
					read = fsIn.Read(buffer, 0, bufferLenght);
					encStream.Write(buffer, 0, read);
				}
				while (read != 0);
				encStream.FlushFinalBlock();
			}
			finally	{
				FileSync.Close(fileIn, fsIn);
				FileSync.Close(fileOut, fsOut);
			}
		}

		#region Decypher

		/// <summary>
		/// Unlike the TripleDES version, there is no empty-input shortcut here.
		/// </summary>
		public static byte[] Decrypt(byte[] cipherData, int len, byte[] Key, byte[] IV) {
			MemoryStream ms = new MemoryStream();
			Rijndael alg = Rijndael.Create();
			alg.Key = Key;
			alg.IV = IV;
			CryptoStream cs = new CryptoStream(ms, 
				alg.CreateDecryptor(), 
				CryptoStreamMode.Write);
			cs.Write(cipherData, 0, len);
			cs.Close();
			byte[] decryptedData = ms.ToArray();
			return decryptedData;
		}

		public static string Decrypt(string cipherText, string Password) {
			byte[] cipherBytes = Convert.FromBase64String(cipherText);

			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			byte[] decryptedData = Decrypt(cipherBytes, 
				cipherBytes.Length,
				pdb.GetBytes(32),
				pdb.GetBytes(16));

			return Encoding.Unicode.GetString(decryptedData);
		}

		public static byte[] Decrypt(byte[] cipherData, string Password) {
			return Decrypt(cipherData, cipherData.Length, Password);
		}

		public static byte[] Decrypt(byte[] cipherData, int len, string Password) {
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
				byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

			return Decrypt(cipherData, 
				len,
				pdb.GetBytes(32),
				pdb.GetBytes(16));
		}

		public static void Decrypt(string fileIn, string fileOut, string Password) {
			FileStream fsIn = null;
			FileStream fsOut = null;
			CryptoStream encStream = null;
			try	{
				fsIn = FileSync.Open(fileIn, FileMode.Open, FileAccess.Read);
				fsOut = FileSync.Open(fileOut, FileMode.Create, FileAccess.Write);

				PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new 
					byte[] {0x00, 0x01, 0x02, 0x03,   0x04, 0x05, 0x06, 0x07, 0x08, 0x09,  0x0a,0x0b, 0x0c});

				Rijndael enc = Rijndael.Create();
				enc.Key = pdb.GetBytes(32);
				enc.IV = pdb.GetBytes(16);
				encStream = new CryptoStream(fsOut, 
					enc.CreateDecryptor(), 
					CryptoStreamMode.Write);

				int bufferLenght = 4096;
				byte[] buffer = new byte[bufferLenght];
				int read;
				do
				{
					read = fsIn.Read(buffer, 0, bufferLenght);
					encStream.Write(buffer, 0, read);
				}
				while (read != 0);
				encStream.FlushFinalBlock();
			}
			finally	{
				FileSync.Close(fileIn, fsIn);
				FileSync.Close(fileOut, fsOut);
			}	
		}
		#endregion
	}

}
