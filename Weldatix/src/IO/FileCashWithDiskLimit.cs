/*
 * Keeps a local file cache within a byte budget: the total size of the disk holding the first
 * cache directory, minus a reserved free-space amount. Cached files are tracked in two SQLite
 * tables. file_cache holds each file's path, last-access stamp and size, and cacheConfigDB holds a
 * CorrectDirSearch flag. Construction computes the budget, creates both tables and, when the file
 * table is empty or the flag isn't 1, rebuilds the rows by walking every cache directory. On a
 * miss, Update evicts the least-recently-accessed rows until the new file fits, then copies it in
 * and records it; a hit only refreshes the access time. The remaining budget is passed by ref
 * through the copy, insert and remove helpers, and each one adjusts it as files enter or leave.
 */
using log4net;
using Weldatix.Data;
using Weldatix.IO;
using System;
using System.Collections.Generic;
using System.IO;

namespace Weldatix.IO
{
    public class FileCashWithDiskLimit : FileCache
    {
        /// <summary>
        /// Total size in bytes of the drive holding the first cache directory, fixed at
        /// construction.
        /// </summary>
        private long diskSpace;
        /// <summary>
        /// Bytes to leave unused on that drive; stays 0 when the limit type is neither GB nor
        /// Percent.
        /// </summary>
        private long freeSpaceLimitByte = 0;
        private static ILog log = LogManager.GetLogger("FileCashWithDiskLimit");

		/// <summary>
		/// Defaults to true, and it does more than add logging: it makes FileRemove skip the
		/// physical delete while still dropping the row and crediting the space.
		/// </summary>
		public bool debug = true;

		public FileCashWithDiskLimit(CacheConfig cacheConfig): base(cacheConfig)
        {

			// Only the first configured directory's drive sets the budget, even when several cache
			// directories are listed.
			diskSpace = DiskSpace(cacheConfig.CacheDirList[0].DestDir);

			// Percent example: a 500,000,000,000-byte disk with limit 10 reserves 50,000,000,000
			// bytes; the division by 100 is applied to the converted long, so it truncates.
			if (cacheConfig.FreeSpaceLimitType == FreeSpaceLimitCacheWithDiskLimitType.GB)
				freeSpaceLimitByte = Convert.ToInt64(cacheConfig.FreeSpaceLimit * 1024 * 1024 * 1024);
			else
				if (cacheConfig.FreeSpaceLimitType == FreeSpaceLimitCacheWithDiskLimitType.Percent)
				freeSpaceLimitByte = Convert.ToInt64(cacheConfig.FreeSpaceLimit * diskSpace) / 100;
			
			long totalCacheSpace = diskSpace - freeSpaceLimitByte;

			// This also throws when DiskSpace found no drive and returned 0.
			if (totalCacheSpace <= 0)
				throw new Exception("FreeSpaceLimit must be less than "+ diskSpace);
			
			// Runs after the budget fields are set because the directory walk charges each file
			// against them.
			InitDB();
        }


		/// <summary>
		/// Creates the tables, then takes one of two paths: it rebuilds file_cache from disk, or,
		/// if the table is populated and the last scan was flagged correct, it just charges the
		/// recorded sizes against the budget; the remainder it computes is only logged.
		/// </summary>
		private void InitDB()
		{
			DateTime startOfInit = DateTime.Now;
			long totalWriteableSpace = diskSpace - freeSpaceLimitByte;

			if (debug)
				log.Info("InitDB starts: " + startOfInit);

            // The config table is created and seeded first so CheckCorrectDirSearch has a row to
            // read.
            this.CreateConfigTable();
            this.CreateCacheTable();
			bool isTableFile_cash_Empty = SqliteDB.Singleton.TableIsEmpty("file_cache");

			bool isCorrectDirSearch = this.CheckCorrectDirSearch();

            if (debug)
				log.Info("SqliteDB.Singleton.TableIsEmpty(\"file_cache\"): " + isTableFile_cash_Empty+
                     " !CheckCorrectDirSearch(): " + !isCorrectDirSearch);

			// Verify if the Database is Up-To-Date or if it is a correct search
			if (isTableFile_cash_Empty || !isCorrectDirSearch)
            {
                // The flag is rewritten for each directory, so after the loop it reflects only the
                // last directory's scan.
                foreach (var dir in cacheConfig.CacheDirList)
                {
					log.Info("DirSearch for " + dir.DestDir + " starts: " + DateTime.Now);
					if (this.DirSearch(new DirectoryInfo(dir.DestDir), ref totalWriteableSpace))
						this.UpdateCorrectDirSearch(1);
					else
						this.UpdateCorrectDirSearch(0);
					log.Info("DirSearch for " + dir.DestDir + " ends: " + DateTime.Now);                    
                }
            }
            else
				totalWriteableSpace -= this.Sum("size", "file_cache");

			DateTime endOfInit = DateTime.Now;
			log.Info("InitDB end in time: "+(endOfInit - startOfInit));
			log.Info("totalWriteableSpace at end of InitDB: " + totalWriteableSpace);
		}


		/// <summary>
		/// Depth-first walk that inserts every file of a directory before descending into its
		/// subdirectories. The results of the recursive calls are ignored, so false means only that
		/// listing this top directory threw.
		/// </summary>
		private bool DirSearch(DirectoryInfo sDir, ref long totalWriteableSpace)
		{
			log.Debug("DirSearch running on Working Path: "+sDir);
            try
            {
                FileInfo[] files = sDir.GetFiles();

                foreach (FileInfo fileToInsert in files)
                {
					this.InsertFileInDB(fileToInsert, ref totalWriteableSpace, false);
                }

				DirectoryInfo[] directories = sDir.GetDirectories();

                foreach (var dir in directories)
					this.DirSearch(dir, ref totalWriteableSpace);
				
            }
            catch (Exception e)
            {
                log.Error("DirSearch Error: "+e.Message);
				return false;
            }

			return true;
		}


		/// <summary>
		/// Refuses a full refresh; this cache fills only file by file through Update.
		/// </summary>
		protected override void UpdateAll()
        {
            throw new Exception("Update all is not supported for Cache with disk limit!");
        }


		/// <summary>
		/// Recomputes the remaining budget from the stored sizes, then evicts and copies for each
		/// path in turn, so one running budget covers the whole list. Always returns true, since
		/// copy failures are caught and logged inside FileCopy.
		/// </summary>
		protected override bool Update(List<string> filesToUpdate)
        {
			long totalWriteableSpace = diskSpace - freeSpaceLimitByte - this.Sum("size", "file_cache");

			if (debug)
				log.Debug("Updating files (totalWriteableSpace: " + totalWriteableSpace+" byte):\n"+string.Join("\n", filesToUpdate.ToArray()));

			foreach (var remoteFilePath in filesToUpdate)
            {
				FileInfo file = new FileInfo(remoteFilePath);
                // The size is read from the remote file because the local copy may not exist yet.
                long desiredDiskSpace = file.Length;

				// Free up space. Remove over limit files
				this.FreeDiskSpaceIfNeeded(ref totalWriteableSpace, desiredDiskSpace);

				this.FileCopy(remoteFilePath, this.GetLocalFilePath(remoteFilePath), ref totalWriteableSpace, true);
            }

            return true;
        }

		// cleanup space on a temporary basis to cache a new entry
		private void FreeDiskSpaceIfNeeded(ref long totalWriteableSpace, long desiredDiskSpace)
		{
			if (debug)
				log.Info("disk space control: " + totalWriteableSpace + " Available, " + desiredDiskSpace + " Required");

			// Example: 100 bytes available and 250 required gives -150, so rows are evicted in
			// oldest-access-first order until at least 150 bytes are freed; each FileRemove adds
			// the evicted size back to the budget.
			if (totalWriteableSpace - desiredDiskSpace < 0)
            {
				List<string> filesToRemove = this.GetOverLimitFileList(totalWriteableSpace, desiredDiskSpace,
                    "file_cache", "time_last_access");

                foreach (var filePathToRemove in filesToRemove)
                {

                    if(debug)
                        log.Debug(filePathToRemove + " will be erased to free up space");

                    this.FileRemove(filePathToRemove, ref totalWriteableSpace);
                }
            }
			
		}


		/// <summary>
		/// A hit is decided by the file_cache row, not by the file on disk; refreshing the access
		/// time keeps a used entry from being picked early, because eviction orders by
		/// time_last_access.
		/// </summary>
		protected override void EnsureFileInCache(string remoteFilePath, string localFilePath)
        {
			// If not exist in the disk-cache, it is gets the remote resources and update the disk-cache 
			if (!this.FileExistsInDB(localFilePath))
				this.Update(new List<string> { remoteFilePath });

			else
				this.UpdateLastAccessTime(this.GetLocalFilePath(remoteFilePath));
		}


		/// <summary>
		/// Copies the file, creating the target directory as needed, then records it. Because
		/// overwrite is passed on, InsertFileInDB drops any old row and credits its size before
		/// charging the new one. On any exception the row for the local path is removed.
		/// </summary>
		private void FileCopy(string remoteFilePath, string localFilePath, ref long totalWriteableSpace, bool overwrite)
		{
			FileInfo fileSource = new FileInfo(localFilePath);

			if (debug)
				if (!fileSource.Exists)
					log.Info("Replace/Update: " + localFilePath + " with: " + remoteFilePath);
				else
					log.Info("Insert/Update in: " + localFilePath + " from: " + remoteFilePath);

			try
			{
				if(debug)
					log.Info("Copy to cache " + remoteFilePath + "->" + localFilePath);

				if (!fileSource.Directory.Exists)
                    Directory.CreateRecursiv(fileSource.Directory.FullName);

				Directory.SafeFileCopy(remoteFilePath, localFilePath, overwrite);

				// The same FileInfo is reused after the copy; Refresh drops the state read before
				// it, so its Length is read from the freshly copied file.
				fileSource.Refresh();
				this.InsertFileInDB(fileSource, ref totalWriteableSpace, overwrite);
			}
			catch (Exception e)
			{
				log.Error("Error, copying file from: " + remoteFilePath + " to: " + localFilePath + "\n" + e.Message);
				// Remove references of copied file in db
				this.RemoveFromCacheDB(localFilePath);
			}
		}


		/// <summary>
		/// The size is read before deleting because it can't be read afterwards; the budget is
		/// credited only after both the delete step and the row removal have run without throwing.
		/// </summary>
		private void FileRemove(string filePathToRemove, ref long totalWriteableSpace)
		{
			if (debug)
				log.Debug("Removing file from Disk: "+ filePathToRemove);
			
			FileInfo fileSource = new FileInfo(filePathToRemove);

			try
			{
				var fileSize = fileSource.Length;

				if (debug)
					log.Debug("FileRemove: REMOVE/DEBUG: " + filePathToRemove + " (In debug mode files are not really deleted!)");
				else
					fileSource.Delete();

				this.RemoveFromCacheDB(filePathToRemove);

				totalWriteableSpace += fileSize;
			}
			catch (Exception e)
			{
				log.Error("Error, removing file from Disk: " + filePathToRemove + "\n" + e.Message);

				// If the file is not deleted, it is required that the reference remains in db
				if (!this.FileExistsInDB(filePathToRemove))
					this.InsertFileInDB(new FileInfo(filePathToRemove), ref totalWriteableSpace, false);
			}
		}


        /// <summary>
        /// Fixed-width 17-digit stamp down to milliseconds, so ordering the column as text or as an
        /// integer matches time order, which eviction in GetOverLimitFileList relies on.
        /// </summary>
        private string TimeToString(DateTime time)
		{
			return time.ToString("yyyyMMddHHmmssfff");
		}


		/// <summary>
		/// Doubles single quotes so a value stays inside a quoted SQL literal, e.g. it's becomes
		/// it''s.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}


		/// <summary>
		/// Returns the drive's total capacity, not its free space, or 0 when no drive root prefixes
		/// the path.
		/// </summary>
		public long DiskSpace(string path)
		{
			if (debug)
				log.Debug("DiskSpace path " + path);

			// Total size of the disk holding path: the drive with the longest root the full path starts with.
			string fullPath = Path.GetFullPath(path);
			DriveInfo disk = null;
			// Picking the longest matching root lets a mount point win over its parent: for
			// /mnt/disk/cache, a root /mnt/disk beats /.
			foreach (DriveInfo d in DriveInfo.GetDrives())
				if (fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase) && (disk == null || d.RootDirectory.FullName.Length > disk.RootDirectory.FullName.Length))
					disk = d;
			return disk == null ? 0 : disk.TotalSize;
        }


        /// <summary>
        /// True only when the stored flag is 1. A missing row reads as 0, and a query error is
        /// logged; both give false, which makes InitDB rescan.
        /// </summary>
        private bool CheckCorrectDirSearch()
        {
            try
            {
                var selCommand = "SELECT {0} FROM {1} WHERE {2} = '{3}'";
                var setCmd = string.Format(selCommand, "conf_value", "cacheConfigDB", "conf_type", "CorrectDirSearch");

                int correctSearch = Convert.ToInt32(SqliteDB.Singleton.ExecuteScalar(setCmd));

				if (debug)
					log.Debug("Check: CorrectDirSearch from cacheConfigDB\n" + setCmd + "Result: " + correctSearch);

                if (correctSearch == 1)
                    return true;

            }
            catch (Exception e)
            {
                log.Error("CheckCorrectDirSearch Error: " + e.Message);
            }
            return false;
        }


		/// <summary>
		/// Charges the file's size to the budget and adds its row. With overwrite, the old row is
		/// deleted first and its size credited back (0 if there was none). The stored access time
		/// is the file's own LastAccessTimeUtc, not the current time.
		/// </summary>
		private void InsertFileInDB(FileInfo fileToInsert, ref long totalWriteableSpace, bool overwrite)
		{
			if (overwrite)
			{
				var existingFileSize = this.GetFileSizeFromDB(fileToInsert.FullName);

				this.RemoveFromCacheDB(fileToInsert.FullName);

				// recover the disk space that was used by the old file
				totalWriteableSpace += existingFileSize;
			}


			try
			{
				var desiredDiskSpace = fileToInsert.Length;

				if (debug)
					log.Debug("Analyzing: " + fileToInsert.Name + " size: " + desiredDiskSpace+
					          " Flag overwrite: " + overwrite + " totalWriteableSpace before insertion: " +
					          totalWriteableSpace);


				// An exact fit, where the remaining space equals the size, is already reported as
				// an error. The space is charged either way, so the budget can go negative and the
				// row is still inserted.
				if (totalWriteableSpace - desiredDiskSpace <= 0)
				{
					log.Error("ERROR - There is not enough disk space to respect FreeSpaceLimit (" + freeSpaceLimitByte+" bytes) - \n(totalWriteableSpace:" + totalWriteableSpace + " - "+fileToInsert.Name+ ":" + desiredDiskSpace+" < 0!)\n" +
					        "Decrease the FreeSpaceLimit or make sure there is enough space before copying the file");

					totalWriteableSpace -= desiredDiskSpace;
				}
				else
					totalWriteableSpace -= desiredDiskSpace;

				// Insert values
				var insCommand = "INSERT INTO file_cache (file_path, time_last_access, size)\r\n" +
								   "\t\t\t\t\t\t\t   VALUES ('{0}', '{1}', '{2}')";

				var insCmd = string.Format(insCommand, EscapeSql(fileToInsert.FullName), TimeToString(fileToInsert.LastAccessTimeUtc), desiredDiskSpace);

				int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(insCmd);

				if (debug)
					log.Info(insCmd + "\nResult: " + rowsUpdated + "\ntotalWriteableSpace after insertion: " + totalWriteableSpace);
			}
			catch (Exception e)
			{
				log.Error("InsertFileInDB Error: " + e.Message);
			}
		}


		/// <summary>
		/// Returns 0 both when the path has no row and when the query fails.
		/// </summary>
		private long GetFileSizeFromDB(string filePath)
		{
			try
			{
				var selCommand = "SELECT size FROM file_cache WHERE file_path = '{0}'";

				var setCmd = string.Format(selCommand, EscapeSql(filePath));

				var fileSize = SqliteDB.Singleton.ExecuteScalar(setCmd);

				if (debug)
					log.Info("GetFileSizeFromfile_cache: " + setCmd + "\n Result: " + fileSize);

				if (fileSize == null)
					log.Error(filePath + " not found in the database.");
				else
					return Convert.ToInt64(fileSize);

			}
			catch (Exception e)
			{
				log.Error("GetFileSizeFromfile_cache Error, " + e.Message);
			}
			return 0;
		}


        /// <summary>
        /// file_path is the primary key, so a second insert of the same path fails and
        /// InsertFileInDB logs it.
        /// </summary>
        private void CreateCacheTable()
        {
			string create = "CREATE TABLE IF NOT EXISTS `file_cache` (\r\n" +
									"\t\t\t\t\t\t\t\t`file_path`\tTEXT NOT NULL PRIMARY KEY UNIQUE, \r\n" +
									"\t\t\t\t\t\t\t\t`time_last_access`\tINTEGER NOT NULL,\r\n" +
									"\t\t\t\t\t\t\t\t`size`\tINTEGER NOT NULL\r\n" +
								"\t\t\t\t\t\t\t)";

			int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(create);

			if(debug)
				log.Info(create + "\n Result: " + rowsUpdated);

        }

		/// <summary>
		/// The CHECK limits conf_value to 0 or 1. The CorrectDirSearch row is seeded with 0 only
		/// when the table is empty, so an existing flag survives restarts.
		/// </summary>
		private void CreateConfigTable()
		{
			string create = "CREATE TABLE IF NOT EXISTS `cacheConfigDB` (\r\n" +
									"\t\t\t\t\t\t\t\t`conf_type`\tTEXT NOT NULL PRIMARY KEY UNIQUE, \r\n" +
									"\t\t\t\t\t\t\t\t`conf_value` INT NOT NULL DEFAULT 0 CHECK (conf_value IN (0,1))\r\n" +
								"\t\t\t\t\t\t\t)";

			int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(create);

			if(debug)
				log.Info(create + "\n Result: " + rowsUpdated);



			if(SqliteDB.Singleton.TableIsEmpty("cacheConfigDB")){

				// Insert values
				var insCommand = "INSERT INTO cacheConfigDB (conf_type, conf_value)\r\n" +
								   "\t\t\t\t\t\t\t   VALUES ('{0}', '{1}')";

				var insCmd = string.Format(insCommand, "CorrectDirSearch", 0);

				rowsUpdated = SqliteDB.Singleton.ExecuteCommand(insCmd);

				if (debug)
					log.Info(insCmd + "\n Result: " + rowsUpdated);
			}
		}


		/// <summary>
		/// Values other than 0 or 1 are rejected by the table's CHECK, and the error is only
		/// logged.
		/// </summary>
		public void UpdateCorrectDirSearch(int confValue)
		{
            try
            {
                // Update values
                var updCommand = "UPDATE cacheConfigDB SET conf_value = '{0}' WHERE conf_type = 'CorrectDirSearch'";

                var updCmd = string.Format(updCommand, confValue);

                int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(updCmd);

				if (debug)
					log.Info("Updated from: cacheConfigDB of: CorrectDirSearch in :" + confValue + "\n" + updCmd+
                     "\n Result: " + rowsUpdated);
                
            }
            catch (Exception e)
            {
				log.Error("Error, updating from cacheConfigDB: CorrectDirSearch in :" + confValue + "\n" + e.Message);
            }
		}


		/// <summary>
		/// Deleting a path that has no row is not an error; failures are logged, not thrown.
		/// </summary>
		public void RemoveFromCacheDB(string filePathToRemove)
		{
			try
			{
				if (debug)
					log.Debug("Removing from file_cache: " + filePathToRemove);
				
				// Update values
				var rmCommand = "DELETE FROM file_cache WHERE file_path = '{0}'";

				var rmCmd = string.Format(rmCommand, EscapeSql(filePathToRemove));

				int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(rmCmd);

				if (debug)
					log.Info("Removed from: file_cache of: file_path (" + filePathToRemove + ") \n" + rmCmd + "\nResult: "+rowsUpdated);

			}
			catch (Exception e)
			{
				log.Error("Error, removing from file_cache: " + filePathToRemove + "\n" + e.Message);
			}
		}


        /// <summary>
        /// By default stamps the current UTC time; with now set to false it copies the file's own
        /// last-access time instead.
        /// </summary>
        private void UpdateLastAccessTime(string localFilePath, bool now = true)
		{
            try
            {
                DateTime lastAccess;

				if (now)
					lastAccess = DateTime.UtcNow;
				else
				{
					var fileSource = new FileInfo(localFilePath);
					lastAccess = fileSource.LastAccessTimeUtc;
				}
                               

				// Update values
                var updCommand = "UPDATE file_cache SET time_last_access = '{0}' WHERE file_path = '{1}'";

                var updCmd = string.Format(updCommand, TimeToString(lastAccess), EscapeSql(localFilePath));

                int rowsUpdated = SqliteDB.Singleton.ExecuteCommand(updCmd);

				if (debug)
					log.Info("File_cache Updated: " + localFilePath + ": time_last_access in :" + lastAccess + "\n" + updCmd +
                     "\n Result: " + rowsUpdated);

            }
            catch (Exception e)
            {
				log.Error("Error, updating LastAccessTime for file: " + localFilePath + "\n" + e.Message);
            }
		}


		/// <summary>
		/// Returns false only when the count query succeeds with 0; if the query throws, the file
		/// is treated as present.
		/// </summary>
		private bool FileExistsInDB(string filePathToCompare)
		{

			try
			{
                var selCommand = "SELECT count(*) FROM file_cache WHERE file_path = '{0}'";

                var setCmd = string.Format(selCommand, EscapeSql(filePathToCompare));

                int count = Convert.ToInt32(SqliteDB.Singleton.ExecuteScalar(setCmd));


				if (debug)
					log.Debug("FileExistsInDB: " + setCmd + "\ncount: "+count);


				if (count == 0)
                    return false;
			}
			catch (Exception e)
			{
				log.Error(e.Message);
			}

            return true;
		}


		/// <summary>
		/// Returns -1 on error. SUM over an empty table returns null, which becomes 0.
		/// </summary>
		public long Sum(string attributeNameToSum, string tableName)
        {
            long sum = -1;
            try
            {
                
                var selCommand = "SELECT SUM({0}) FROM {1}";
				var setCmd = string.Format(selCommand, attributeNameToSum, tableName);
                
                sum = Convert.ToInt64(SqliteDB.Singleton.ExecuteScalar(setCmd));

				if (debug)
					log.Debug("Sum " + attributeNameToSum + " from " + tableName + " " + setCmd + " Result: " + sum);
                
            }
            catch (Exception e)
            {
				log.Error(e.Message);
            }
            return sum;
        }


		/// <summary>
		/// Only selects paths; deleting them is left to the caller. Example: with 100 available and
		/// 250 required, rows of 80 and 90 bytes free 170, so the loop stops after two because
		/// 100+170-250 is not below 0. If the table runs out first, every row is returned even
		/// though the total still falls short.
		/// </summary>
		private List<string> GetOverLimitFileList(long totalWriteableSpace, long freeSpaceRequired, string tableName, string orderByAttribute)
        {

			List<string> filesToDelete = new List<string>();

			try
            {
				// Takes rows in orderByAttribute order until the space they free covers the request.
				var selCommand = "SELECT file_path, size FROM {0} ORDER BY {1}";
				long freedSpace = 0;
				using (var reader = SqliteDB.Singleton.ExecuteReader(string.Format(selCommand, tableName, orderByAttribute)))
					while (totalWriteableSpace + freedSpace - freeSpaceRequired < 0 && reader.Read())
					{
						filesToDelete.Add(reader.GetString(0));
						freedSpace += reader.GetInt64(1);
					}
            }
            catch (Exception e)
            {
                log.Error("GetOverLimitFileList Error: " + e.Message);
            }

            return filesToDelete;
		}
    }
}
