/*
 * Computes a file's MD5 digest as lowercase hex without separators, through one lazily created
 * shared instance that reuses a single MD5 object for every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Weldatix.IO
{
	public class FileHash
    {
        private static FileHash singleton;
		MD5 md5;

		public static FileHash Singleton { 
			get { 
				if (singleton == null)
					singleton = new FileHash();
				
				return singleton;
			}
		}


		private FileHash()
		{
			md5 = MD5.Create();
		}

		public string GetFileHash(string filePath)
		{
			byte[] md5Hash;

			using (var stream = System.IO.File.OpenRead(filePath))
			{
				md5Hash = md5.ComputeHash(stream);
			}
			return BitConverter.ToString(md5Hash).Replace("-", "").ToLower();
		}
    }
}
