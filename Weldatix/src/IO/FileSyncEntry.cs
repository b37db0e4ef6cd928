using System;
using System.IO;

namespace Weldatix.IO
{
	public class FileSyncEntry
	{
		#region Variables

		// La descrizione di un file (direzione e numero di accessi)
		public string filePath;
		public FileAccess Mode;
		public DateTime InsertTime;
		public int readCount= 0;

		#endregion

		#region Constructors

		/// <summary>
		/// Write and ReadWrite both become Write, so a writer entry is never shared. Only a Read
		/// entry starts with a reader count of one.
		/// </summary>
		public FileSyncEntry(string filePath, FileAccess mode)
		{
			this.filePath= filePath;

			if(mode == FileAccess.Read)
			{
				Mode= FileAccess.Read;
				this.readCount= 1;
			}
			else
				// If i get Write or ReadWrite, i create a Write type
				Mode= FileAccess.Write;

			InsertTime= System.DateTime.Now;
		}

		#endregion

		public void AddRead()
		{
			this.readCount++;
			InsertTime= System.DateTime.Now;
		}

		/// <summary>
		/// Returns true when the last reader leaves. For example, a count of 2 gives false, and the
		/// next call (count 1) gives true.
		/// </summary>
		public bool RemoveRead()
		{
			// Diminuisco il conteggio e verifico se è 0
			readCount--;
			if(readCount > 0)
				return false;
			return true;
		}
	}
}
