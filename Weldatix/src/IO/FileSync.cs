using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using Weldatix.Data;

namespace Weldatix.IO
{
	/// <summary>
	/// Process-wide registry of files in use, keyed by full path. Readers share one entry. Any
	/// pairing that involves a write waits until the entry is removed.
	/// </summary>
	public class FileSync
	{
		#region Variables

		public event FileSyncHandler FileLocked;
		public event FileSyncHandler FileUnlocked;
		public event FileSyncHandler FileWaiting;

		static FileSync singleton= null;
		/// <summary>
		/// Keys are Path.GetFullPath results and values are FileSyncEntry. A relative and an
		/// absolute spelling of the same file share one key.
		/// </summary>
		Hashtable fileOpenMap= new Hashtable();

		#endregion

		#region Constructors

		/// <summary>
		/// Ctor
		/// </summary>
		private FileSync()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Ottiene l'istanza corrente
		/// </summary>
		public static FileSync Singleton
		{
			get
			{
				if(singleton == null)
					singleton= new FileSync();

				return singleton;
			}
		}

		/// <summary>
		/// Ottiene i valori in coda
		/// </summary>
		public FileSyncEntry[] Values
		{
			get
			{
				// Ottengo l'array di valori
				FileSyncEntry[] entries= new FileSyncEntry[fileOpenMap.Count+2];
				// Entries fill the first Count slots. The last two slots of the array stay null.
				fileOpenMap.Values.CopyTo(entries, 0);
				return entries;
			}
		}

		public int Count
		{
			get
			{
				return fileOpenMap.Values.Count;
			}
		}

		#endregion

		#region Filesystem methods

		/// <summary>
		/// Blocca un file
		/// </summary>
		/// <param name="path">Abbslute path</param>
		/// <param name="mode"></param>
		private void LockFile(string path, FileAccess mode)
		{
			// Read on read only bumps the count. Any other pairing sleeps 2 s and re-enters
			// LockFile, so the call returns only once the path is unregistered or both sides are
			// readers.
			ReaderWriterLock rwl= new ReaderWriterLock();

			// Replace relative path with absolute path
			path= System.IO.Path.GetFullPath(path);
			// Aggiungo il file se non è già registrato
			System.Threading.Monitor.Enter(fileOpenMap);
			if(!fileOpenMap.ContainsKey(path))
			{
				// Aggiungo l'entry
				FileSyncEntry fse= new FileSyncEntry(path, mode);
				// The first caller for a path registers it, then raises FileLocked. A handler
				// exception is printed and does not undo the lock.
				fileOpenMap[path]= fse;
				System.Threading.Monitor.Exit(fileOpenMap);

				// Segnalo blocco del file
				try
				{
					if(FileLocked != null)
						FileLocked(path, mode);
				}catch(Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
			else
			{
				FileSyncEntry fse= (FileSyncEntry)fileOpenMap[path];

				// Se il file è in lettura ed anche io sono in lettura non blocco ma aumento il conteggio
				if(fse.Mode== FileAccess.Read && mode== FileAccess.Read)
				{
					// Refreshing InsertTime makes the 20-minute expiry count from the latest
					// reader.
					fse.AddRead();
					System.Threading.Monitor.Exit(fileOpenMap);
				}
				else
				{
					System.Threading.Monitor.Exit(fileOpenMap);
					// Segnalo che sto aspettando un accesso esclusivo
					try
					{
						// Raised again on every 2-second pass, not just once per wait.
						if(FileWaiting != null)
							FileWaiting(path, mode);
					}catch(Exception ex)
					{
						Console.WriteLine(ex.ToString());
					}

					// Prendo il monitor del file, se lo riottengo dopo il tempo massimo d'attesa rimuovo il file e procedo
					System.Threading.Monitor.Enter(fse);

					// Verifico se il blocco è scaduto
					if(System.DateTime.Now.Subtract(fse.InsertTime).TotalMinutes > 20) // 20 minuti
					{
						// Rimuovo il file e procedo
						UnlockFile(fse.filePath);
					}
					System.Threading.Monitor.Exit(fse);

					// Provo/riprovo ad aprire il file
					Thread.Sleep(2000); // 2 secondi
					// An entry idle over 20 minutes since InsertTime is released once per pass.
					// For a read entry that drops just one reader.
					LockFile(path, mode);
				}
			}
		}

		/// <summary>
		/// Sblocca un file
		/// </summary>
		/// <param name="path"></param>
		private void UnlockFile(string path)
		{
			// Replace relative path with absolute path
			path= System.IO.Path.GetFullPath(path);
			// Se il file è registrato
			lock(fileOpenMap)
			if(fileOpenMap.ContainsKey(path))
			{
				// An unregistered path is ignored. A read entry goes away only with its last
				// reader, and a write entry goes away at once.
				FileSyncEntry fse= (FileSyncEntry)fileOpenMap[path];
				bool forceClose= false;
				if(fse.Mode == FileAccess.Read)
				{
					// Dicremento ed elimino l'oggetto se azzero il conteggio
					if(fse.RemoveRead())
						forceClose= true;
				}
				else
				{
					// Elimino lo stesso il file se l'accesso era in scrittura
					forceClose= true;
				}
				
				// Rimuovo il file
				if(forceClose)
				{
					// FileUnlocked is raised after removal, with the stored full path and mode.
					fileOpenMap.Remove(path);

					// Segnalo lo sblocco del file
					try
					{
						if(FileUnlocked != null)
							FileUnlocked(fse.filePath, fse.Mode);
					}catch(Exception ex)
					{
						Console.WriteLine(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Apre un file in sincro
		/// </summary>
		/// <returns></returns>
		private FileStream _Open(string path, FileMode mode, FileAccess fileAccess)
		{
			// Blocco
			LockFile(path, fileAccess);
			// Uso il metodo di classe
			try
			{
				return File.Open(path, mode, fileAccess);
			}
			catch
			{
				UnlockFile(path);
				throw;
			}
		}

		/// <summary>
		/// Apre un file in sincro
		/// </summary>
		/// <returns></returns>
		private FileStream _Open(string path, FileMode mode, FileAccess fileAccess, FileShare fileShare)
		{
			// Blocco
			LockFile(path, fileAccess);
			// Uso il metodo di classe
			try
			{
				return File.Open(path, mode, fileAccess, fileShare);
			}
			catch
			{
				UnlockFile(path);
				throw;
			}
		}

		/// <summary>
		/// Chiude un file aperto con FileSync.Open
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="stream"></param>
		private void _Close(string fileName, FileStream stream)
		{
			// The stream is closed before the entry is released, so a waiting caller never
			// proceeds while this handle is still open.
			if(stream != null)
				stream.Close();
			UnlockFile(fileName);
		}

		/// <summary>
		/// Sposta un file tra 2 percorsi basandosi sull'IO.File.Move
		/// La funzione verifica 1 alla volta i file in sorgente e destinazione lasciando quello di sorgente aperto InReadWrite
		///  e il secondo aperto InWrite (Create or overwrite)
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		private void _Move(string from, string to)
		{
			try 
			{
				// Blocco i file
				LockFile(from, FileAccess.ReadWrite);
				// Source first, then destination. ReadWrite registers as Write. Both are released
				// in finally even when File.Move throws.
				LockFile(to, FileAccess.Write);

				// Intercetto eccezioni per liberare i lock
				File.Move(from, to);
			}
			catch(Exception ex)
			{
				// Propago
				throw ex;
			}

			// Sblocco in ogni caso
			finally
			{
				// Rilascio il lock per l'eliminazione
				UnlockFile(from);
				UnlockFile(to);
			}
		}

		/// <summary>
		/// Copia un file
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		private void _Copy(string from, string to, bool over)
		{
			// imposto blocco su lettura e scrittura/lettura
			try 
			{
				// Blocco i file
				LockFile(from, FileAccess.Read);
				// The source is locked for read, so other readers can still share it while the
				// copy runs.
				LockFile(to, FileAccess.Write);

				// Intercetto eccezioni per liberare i lock
				File.Copy(from, to, over);
			}
			catch(Exception ex)
			{
				// Propago
				throw ex;
			}

			// Sblocco in ogni caso
			finally
			{
				// Rilascio il lock per l'eliminazione
				UnlockFile(from);
				UnlockFile(to);
			}
		}

		/// <summary>
		/// Elimina un file
		/// </summary>
		/// <param name="fileName"></param>
		private void _Delete(string fileName)
		{
			// imposto blocco su lettura e scrittura/lettura
			try
			{
				// Blocco
				LockFile(fileName, FileAccess.ReadWrite);
				// Elimina
				File.Delete(fileName);
			}
			catch(Exception ex)
			{
				// Propago
				throw ex;
			}
			// Sblocco in ogni caso
			finally
			{
				// Rilascio il lock per l'eliminazione
				UnlockFile(fileName);
			}
		}

		#endregion

		#region Static method

		/// <summary>
		/// The stream must be returned through Close with the same fileName. Otherwise the entry
		/// stays registered and other opens of that path keep waiting.
		/// </summary>
		public static FileStream Open(string fileName, FileMode mode, FileAccess fileAccess)
		{
			return Singleton._Open(fileName, mode, fileAccess);
		}

		public static FileStream Open(string fileName, FileMode mode, FileAccess fileAccess, FileShare fileShare)
		{
			return Singleton._Open(fileName, mode, fileAccess, fileShare);
		}

		public static void Close(string fileName, FileStream stream)
		{
			Singleton._Close(fileName, stream);
		}

		public static void Move(string from, string to)
		{
			Singleton._Move(from, to);
		}

		/// <summary>
		/// Overwrites an existing destination.
		/// </summary>
		public static void Copy(string from, string to)
		{
			Singleton._Copy(from, to, true);
		}

		public static void Copy(string from, string to, bool over)
		{
			Singleton._Copy(from, to, over);
		}

		public static void Delete(string fileName)
		{
			Singleton._Delete(fileName);
		}

		/// <summary>
		/// Same as Move, with the same locking.
		/// </summary>
		public static void Rename(string oldFileName, string newFileName)
		{
			Singleton._Move(oldFileName, newFileName);
		}

		#endregion
	}
}
