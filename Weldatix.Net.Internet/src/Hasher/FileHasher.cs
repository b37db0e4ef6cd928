using System;
using System.IO;
using System.Security.Cryptography;
using log4net;

namespace Weldatix.Net.Internet.Hasher
{
	/* Istance SHA1
	 */
	public class FileHasher
	{
		public static FileHasher Singleton {
			get { if (singleton==null) singleton = new FileHasher(); return singleton; }
		}
		
		// One log for class (static)
        protected static ILog log = LogManager.GetLogger("FileHasher");
        
		private static FileHasher singleton = null;
		
		// The istance of SHA1
		private SHA1 sha = null;
		
		// Costruttore privato
		private FileHasher()
		{
			sha = new SHA1CryptoServiceProvider();		
		}
		
		// Calcola lo SHA
		private byte[] ComputeHash(System.IO.Stream stream)
		{
			// One SHA1 instance is shared by every caller of Singleton, so hashing is serialized
			// on it.
			lock(this) {
				long start = stream.CanSeek ? stream.Position : 0;
				try {
					return sha.ComputeHash(stream);
				}
				catch(Exception ex) {
					log.Debug("Crypto error: " + ex.Message);
					log.Debug("Crypto restart");
					// After a failure the provider is replaced and the hash is tried once more on
					// the same stream; a second error reaches the caller.
					sha = new SHA1CryptoServiceProvider();
					if (stream.CanSeek) stream.Position = start;
					return sha.ComputeHash(stream);
				}
			}
		}
		
		// Calcola l'hash di un file
		public byte[] GetHash(string filename)
		{
			FileStream input_stream = null;
			try {
				// Apro il file in sola lettura e condiviso in lettura
				input_stream = Weldatix.IO.FileSync.Open(filename,
					FileMode.Open,
					FileAccess.Read,
					FileShare.Read);
				
				// Ritorno la firma
				return ComputeHash(input_stream);				
			}
			finally {
				// Chiudo il file
				Weldatix.IO.FileSync.Close(filename, input_stream);			
				input_stream = null;
			}
		}
		
		// Calcola l'hash di un file e lo ritorna sotto forma di stringa contenente una lista di numeri separati da virgole
		public string GetHashInNumberList(string filename)
		{
			FileStream input_stream = null;
			try {
				// Apro il file in sola lettura e condiviso in lettura e scrittura
				input_stream = Weldatix.IO.FileSync.Open(filename,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite);

				// Ritorno la firma
				return GetHashInNumberList(ComputeHash(input_stream));
			}
			finally {
				// Chiudo il file
				Weldatix.IO.FileSync.Close(filename, input_stream);			
			}
		}
		
		/// <summary>
		/// Each byte becomes its unsigned value 0 to 255, so bytes 0x0A,0xFF give "10,255"; a SHA-1
		/// hash gives 20 numbers, an empty array an empty string.
		/// </summary>
		public string GetHashInNumberList(byte[] hash)
		{
			string ret = "";

			for(int i=0; i<hash.Length; i++) {
				if (i>0) ret += ",";
				ret += (int)hash[i];
			}			

			return ret;			
		}		
	}
}
