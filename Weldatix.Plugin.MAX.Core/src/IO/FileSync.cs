/*
 * Serializes file access inside this process by keeping one entry per full path in a shared
 * Hashtable, plus static wrappers for open, close, move, copy, delete and rename that each lock
 * the paths before touching the disk and unlock them afterwards. Read locks on the same path can
 * stack, while any other pairing makes the caller wait and retry. The lock is held from Open until
 * Close, so every Open must be matched by Close with the same file name. Subscribers are told
 * through the FileLocked, FileUnlocked and FileWaiting events, and any exception a handler throws
 * is printed and swallowed.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace Weldatix.IO
{
	/// <summary>
	/// singleton pattern
	/// avoid multiple access to file on windows OS file systems
	/// </summary>
	public class FileSync
	{
		private static FileSync singleton = null;
		/// <summary>
		/// Keyed by the full path from Path.GetFullPath, with FileSyncEntry values. Default
		/// Hashtable key equality is ordinal, so paths that differ only in letter case get separate
		/// entries.
		/// </summary>
		private Hashtable fileOpenMap = new Hashtable();

		/// <summary>
		/// Created lazily on first use; every static wrapper below goes through this instance.
		/// </summary>
		public static FileSync Singleton
		{
			get
			{
				if (singleton == null)
					singleton = new FileSync();

				return singleton;
			}
		}

		public FileSyncEntry[] Values
		{
			get
			{
				FileSyncEntry[] ret = new FileSyncEntry[this.fileOpenMap.Count + 2];
				this.fileOpenMap.Values.CopyTo(ret, 0);
				return ret;
			}
		}

		public event FileSyncHandler FileLocked;
		public event FileSyncHandler FileUnlocked;
		public event FileSyncHandler FileWaiting;

		/// <summary>
		/// Number of paths currently locked; stacked readers on one path count once.
		/// </summary>
		public int Count
		{
			get
			{
				return this.fileOpenMap.Values.Count;
			}
		}

		private FileSync()
		{
		}

		private void LockFile(string path, FileAccess mode)
		{
			ReaderWriterLock mutex = new ReaderWriterLock();
			// Normalizing here lets relative and absolute spellings of the same file meet on one
			// map entry.
			path = Path.GetFullPath(path);

			if (!this.fileOpenMap.ContainsKey(path))
			{
				FileSyncEntry entry = new FileSyncEntry(path, mode);
				bool added = false;
				// The key is checked a second time inside the lock because another thread may have
				// inserted it after the unlocked check above.
				lock (this.fileOpenMap)
				{
					if (!this.fileOpenMap.ContainsKey(path))
					{
						this.fileOpenMap[path] = entry;
						added = true;
					}
				}
				if (!added)
				{
					// Another thread won the insert, so the call starts over and takes the
					// existing-entry branch.
					LockFile(path, mode);
					return;
				}

				try
				{
					if (FileLocked != null)
						FileLocked(path, mode);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}
			else
			{
				FileSyncEntry entry = (FileSyncEntry)this.fileOpenMap[path];

				// Only a Read request on a Read entry shares the lock; Read against Write, Write
				// against Read, and ReadWrite in any pairing all wait.
				if (entry.Mode == FileAccess.Read && mode == FileAccess.Read)
				{
					entry.AddRead();
				}
				else
				{
					try
					{
						if (FileWaiting != null)
							FileWaiting(path, mode);
					}
					catch (Exception e)
					{
						Console.WriteLine(e.ToString());
					}

					Monitor.Enter(entry);

					// An entry whose InsertTime is more than 20 minutes old is released by force,
					// so a lock that is never closed cannot block callers forever.
					if (DateTime.Now.Subtract(entry.InsertTime).TotalMinutes > 20.0)
					{
						UnlockFile(entry.filePath);
					}

					Monitor.Exit(entry);

					// Polls every 2 seconds and calls itself again, so a long wait adds one stack
					// frame per retry.
					Thread.Sleep(2000);

					LockFile(path, mode);
				}
			}
		}

		/// <summary>
		/// Does nothing for an unknown path. A Read entry is removed only when RemoveRead returns
		/// true, which lets stacked readers release one at a time; any other mode is removed at
		/// once.
		/// </summary>
		private void UnlockFile(string path)
		{
			path = Path.GetFullPath(path);

			if (this.fileOpenMap.ContainsKey(path))
			{
				FileSyncEntry entry = (FileSyncEntry)this.fileOpenMap[path];

				bool unlock = false;

				if (entry.Mode == FileAccess.Read)
				{
					if (entry.RemoveRead())
						unlock = true;
				}
				else
					unlock = true;

				if (unlock)
				{
					lock (this.fileOpenMap)
					{
						this.fileOpenMap.Remove(path);
					}

					try
					{
						if (FileUnlocked != null)
							FileUnlocked(entry.filePath, entry.Mode);
					}
					catch (Exception e)
					{
						Console.WriteLine(e.ToString());
					}
				}
			}
		}

		private FileStream _Open(string path, FileMode mode, FileAccess fileAccess)
		{
			// The lock is taken before File.Open; if File.Open throws, it is released again.
			LockFile(path, fileAccess);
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

		private FileStream _Open(string path, FileMode mode, FileAccess fileAccess, FileShare fileShare)
		{
			LockFile(path, fileAccess);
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

		private void _Close(string fileName, FileStream stream)
		{
			if (stream != null)
				stream.Dispose();

			UnlockFile(fileName);
		}

		private void _Move(string from, string to)
		{
			try
			{
				// The source takes ReadWrite, so any other holder blocks the move; the target
				// takes Write.
				LockFile(from, FileAccess.ReadWrite);
				LockFile(to, FileAccess.Write);
				File.Move(from, to);
			}
			catch (Exception e)
			{
				// forward exception
				throw e;
			}
			finally
			{
				// Both paths are released in finally, so the locks are freed whether the move
				// succeeded or threw.
				UnlockFile(from);
				UnlockFile(to);
			}
		}

		private void _Copy(string from, string to, bool over)
		{
			try
			{
				LockFile(from, FileAccess.Read);
				LockFile(to, FileAccess.Write);
				File.Copy(from, to, over);
			}
			catch (Exception e)
			{
				// forward exception
				throw e;
			}
			finally
			{
				UnlockFile(from);
				UnlockFile(to);
			}
		}

		private void _Delete(string fileName)
		{
			try
			{
				LockFile(fileName, FileAccess.ReadWrite);
				File.Delete(fileName);
			}
			catch (Exception e)
			{
				// forward exception
				throw e;
			}
			finally
			{
				UnlockFile(fileName);
			}
		}

		public static FileStream Open(string fileName, FileMode mode, FileAccess fileAccess)
		{
			return FileSync.Singleton._Open(fileName, mode, fileAccess);
		}

		public static FileStream Open(string fileName, FileMode mode, FileAccess fileAccess, FileShare fileShare)
		{
			return FileSync.Singleton._Open(fileName, mode, fileAccess, fileShare);
		}

		public static void Close(string fileName, FileStream stream)
		{
			FileSync.Singleton._Close(fileName, stream);
		}

		public static void Move(string from, string to)
		{
			FileSync.Singleton._Move(from, to);
		}

		/// <summary>
		/// This overload always overwrites an existing target.
		/// </summary>
		public static void Copy(string from, string to)
		{
			FileSync.Singleton._Copy(from, to, true);
		}

		public static void Copy(string from, string to, bool over)
		{
			FileSync.Singleton._Copy(from, to, over);
		}

		public static void Delete(string fileName)
		{
			FileSync.Singleton._Delete(fileName);
		}
		/// <summary>
		/// Same operation as Move.
		/// </summary>
		public static void Rename(string oldFileName, string newFileName)
		{
			FileSync.Singleton._Move(oldFileName, newFileName);
		}
	}
}
