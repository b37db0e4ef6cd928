/*
 * Reads a cache setup from XML and uses it to keep local copies of remote files up to date.
 * CacheConfig holds the cache type, an optional free-space limit, the path of a change log, and
 * the list of source-to-destination directory pairs. FileCache is a process-wide singleton picked
 * by Init according to that type. CheckAndUpdate compares a local id file with a remote one. It
 * then copies either the files the log names since the local id, or every directory pair in full,
 * and saves the new id only when that succeeds. GetFilePath maps remote paths to their cached
 * location.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Weldatix;
using Weldatix.IO;

namespace Weldatix.IO
{
	public class CacheConfig
	{
        private FileCacheType fileCacheType = FileCacheType.Simple;
        public FileCacheType FileCacheType
        {
            get { return fileCacheType; }
        }

        private List<CacheDirEntry> cacheList;
        public List<CacheDirEntry> CacheDirList
        {
            get { return cacheList; }
        }

        private string cacheLogFilePath;
        public string CacheLogFilePath
        {
            get { return cacheLogFilePath; }
        }

        public string IdFilePath
        {
            get { return cacheLogFilePath + ".maxid"; }
        }


        private string directory;
        private double freeSpaceLimit;
        private FreeSpaceLimitCacheWithDiskLimitType freeSpaceLimitType;
        public FreeSpaceLimitCacheWithDiskLimitType FreeSpaceLimitType { get { return freeSpaceLimitType; } }
        public double FreeSpaceLimit { get { return freeSpaceLimit; } }

		/// <summary>
		/// Expects the reader to be positioned at Type, followed by FreeSpaceLimit only for
		/// WithDiskLimit, then &lt;Cache&gt; with CacheLogFilePath and a ToMirror list of Entry
		/// elements. Each ReadStartElement or ReadEndElement throws if the elements arrive in
		/// another order.
		/// </summary>
		public CacheConfig(XmlTextReader reader)
		{
            cacheList = new List<CacheDirEntry>();

            try
            {
                // A missing or unreadable Type element falls through to the catch and leaves the
                // cache Simple. An error from parsing the FreeSpaceLimit value below is passed on
                // to the caller.
                switch (reader.ReadElementString("Type"))
                {
                    case "WithDiskLimit":
                        fileCacheType = FileCacheType.WithDiskLimit;
                        // A missing FreeSpaceLimit element here is an XmlException, so it is
                        // caught below and the cache silently becomes Simple.
                        string sFreeSpaceLimit = reader.ReadElementString("FreeSpaceLimit");
                        if (sFreeSpaceLimit.EndsWith("%"))
                        {
                            freeSpaceLimitType = FreeSpaceLimitCacheWithDiskLimitType.Percent;
                            // For example, "15%" gives the Percent type with a value of 15, and
                            // "20GB" gives the GB type with a value of 20, "1.5GB" a value of 1.5.
                            freeSpaceLimit = System.Convert.ToDouble(sFreeSpaceLimit.Substring(0, sFreeSpaceLimit.Length - 1), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (sFreeSpaceLimit.ToUpper().EndsWith("GB"))
                        {
                            freeSpaceLimitType = FreeSpaceLimitCacheWithDiskLimitType.GB;
                            freeSpaceLimit = System.Convert.ToDouble(sFreeSpaceLimit.Substring(0, sFreeSpaceLimit.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // A bare number such as "20" has no unit, but it is still taken as GB;
                            // the error below is raised only when the text is not a number at all.
                            freeSpaceLimitType = FreeSpaceLimitCacheWithDiskLimitType.GB;
                            try { freeSpaceLimit = System.Convert.ToDouble(sFreeSpaceLimit, System.Globalization.CultureInfo.InvariantCulture); }
                            catch
                            {
                                throw new Exception("ERROR, FreeSpaceLimit should have the unit of measurement:\nYou can indicate a double number followed by GB or %\nYou have inserted: " + sFreeSpaceLimit);
                            }
                        }
                        break;
                    case "Simple":
                        fileCacheType = FileCacheType.Simple;
                        break;
                    default:
                        fileCacheType = FileCacheType.Simple;
                        break;
                }
            }
            catch (XmlException) { fileCacheType = FileCacheType.Simple;}

			reader.ReadStartElement("Cache");
			cacheLogFilePath = reader.ReadElementString("CacheLogFilePath");

			reader.ReadStartElement("ToMirror");
            while (reader.IsStartElement())
            {
                reader.ReadStartElement("Entry");
                //<Entry>RsyncCommand
                string rsyncCommand = null;
                // RsyncCommand is optional and is only recognised as the first child of Entry;
                // when it is absent, the entry keeps a null command and UpdateAll copies the
                // directory instead.
                if (reader.Name == "RsyncCommand")
                    rsyncCommand = reader.ReadElementString("RsyncCommand");

                string srcDir = reader.ReadElementString("SrcDir");
                string destDir = reader.ReadElementString("DestDir");
                cacheList.Add(new CacheDirEntry(srcDir, destDir, rsyncCommand));

                reader.ReadEndElement();
            }
			reader.ReadEndElement();

			reader.ReadEndElement();
		}

        /// <summary>
        /// Returns the first entry, in file order, whose DestDir is an ordinal, case-sensitive
        /// prefix of the path, or null when none matches; with overlapping destinations the earlier
        /// entry wins.
        /// </summary>
        public CacheDirEntry GetEntryByDestPath(string destFilePath)
        {
            foreach (CacheDirEntry entry in cacheList)
                if (destFilePath.StartsWith(entry.DestDir, StringComparison.Ordinal))
                    return entry;
            return null;
        }

	}

    public class CacheDirEntry
    {
        private string srcDir;
        public string SrcDir { get { return srcDir; } }
        private string destDir;
        public string DestDir {get{ return destDir;} }
        private string rsyncCommand;
        public string RsyncCommand {get{ return rsyncCommand;} }

        public CacheDirEntry(string srcDir, string destDir, string rsyncCommand)
        {
            this.srcDir = srcDir;
            this.destDir = destDir;
            this.rsyncCommand = rsyncCommand;
        }
    }



    public class FileCache
    {
        protected CacheConfig cacheConfig;

        #region init

        /// <summary>
        /// Set by Init; if it is read before Init, the getter logs a warning and fixes it to
        /// NullFileCache from then on.
        /// </summary>
        private static FileCache singleton = null;
        public static FileCache Singleton
        {
            get
            {
                if (singleton == null)
                {
                    log4net.LogManager.GetLogger("FileCache").Warn("File cache not initialized. I will use NullFileCache");
                    singleton = new NullFileCache();
                }
                return singleton;
            }
        }

        /// <summary>
        /// A null config installs NullFileCache; otherwise the type read by CacheConfig picks the
        /// class, and any other enum value throws.
        /// </summary>
        public static void Init(CacheConfig cacheConfig)
        {
            if (cacheConfig == null) singleton = new NullFileCache();
            else {
                switch (cacheConfig.FileCacheType)
                {
                    case FileCacheType.Simple:
                        singleton = new FileCache(cacheConfig);
                        break;
                    case FileCacheType.WithDiskLimit:
                        singleton = new FileCashWithDiskLimit(cacheConfig);
                        break;
                    default:
                        throw new Exception("Init not implemented for: " + cacheConfig.FileCacheType.ToString());
                }
            }
        }

        #endregion

        protected log4net.ILog c = log4net.LogManager.GetLogger("FileCache");

        public FileCache(CacheConfig cacheConfig)
        {
            this.cacheConfig = cacheConfig;
        }

        /// <summary>
        /// Holds the id of the last update applied locally, stored as a file named maxId in the
        /// application base directory.
        /// </summary>
        private string LocalStateFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maxId"); }
        }
        /// <summary>
        /// For example, with local id 5 and remote id 8, it fetches the log paths for the missing
        /// ids and copies them. A remote id of -1 (missing or unreadable id file) counts as success
        /// with nothing to do. Any exception, such as a failing rsync split or copy in UpdateAll,
        /// returns false and leaves the saved id unchanged.
        /// </summary>
        public virtual bool CheckAndUpdate()
        {
            try
            {
                int localMaxId = GetLastLocalUpdateID();
                int maxId = GetLastRemoteUpdateID();
                c.Debug("LocalMaxId = " + localMaxId + " remoteMaxId = " + maxId);
                if (maxId == -1) return true;
                if (maxId > localMaxId)
                {
                    List<string> filesToUpdate = GetFilesToUpdate(localMaxId);
                    bool update = false;
                    // Null means the log couldn't be read or didn't reach localMaxId + 1, so every
                    // directory pair is mirrored in full; a missing local id (-1) usually ends up
                    // here.
                    if (filesToUpdate == null)
                    {
                        UpdateAll();
                        update = true;
                    }
                    else
                    {
                        update = Update(filesToUpdate);
                    }
                    // The id is saved only after a full success, so a partial Update is retried
                    // from the same local id on the next check.
                    if (update)
                        SaveLastUpdateID(maxId);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the local path back to its source by replacing every occurrence of the entry's
        /// DestDir with its SrcDir, then overwrites the local file; copy errors are passed on to
        /// the caller.
        /// </summary>
        public virtual bool RecopyFile(string localFilePath)
        {
            CacheDirEntry entry = cacheConfig.GetEntryByDestPath(localFilePath);
            if (entry == null)
            {
                c.Error("CacheDirEntry not found for path: " + localFilePath);
                return false;
            }
            string remotePath = localFilePath.Replace(entry.DestDir, entry.SrcDir);
            c.Debug("Recopy file: " + remotePath + " -> " + localFilePath);
            File.Copy(remotePath, localFilePath, true);
            return true;
        }

        protected virtual void UpdateAll()
        {
            foreach (CacheDirEntry entry in cacheConfig.CacheDirList)
            {
                

                if (entry.RsyncCommand != null)
                {
                    c.Debug("Starting rsync for " + entry.SrcDir);
                    // The command is split at its first space into program and arguments, e.g.
                    // "rsync -a /src /dst" gives "rsync" and "-a /src /dst"; a command without a
                    // space makes Substring throw.
                    Weldatix.Linux.LinuxCommand lc = new Weldatix.Linux.LinuxCommand(
                        entry.RsyncCommand.Substring(0, entry.RsyncCommand.IndexOf(' ')), 
                        entry.RsyncCommand.Substring(entry.RsyncCommand.IndexOf(' ') + 1),false);
                    lc.Parse = false;
                    lc.Run();
                    c.Info(lc.StdOut);
                }
                else
                {
                    c.Debug("No rsync command. Files will be copied. (" + entry.SrcDir + ")");
                    Directory.Copy(entry.SrcDir, entry.DestDir, true);
                }

            }
        }

        /// <summary>
        /// Each failure is logged and skipped, so the rest of the list is still copied; the result
        /// is false if any path was unmapped or failed.
        /// </summary>
        protected virtual bool Update(List<string> filesToUpdate)
        {
            bool allCopied = true;

            foreach (string remoteFilePath in filesToUpdate)
            {
                string localFilePath = GetLocalFilePath(remoteFilePath);
                if (localFilePath == null)
                {
                    c.Error("Cannot find entry for: " + remoteFilePath);
                    allCopied = false;
                    continue;
                }
                try
                {
                    Directory.CreateRecursiv(Path.GetDirectoryName(localFilePath));
                    Directory.SafeFileCopy(remoteFilePath, localFilePath, true);
                    c.Info("File copyed to cache: " + localFilePath);
                }
                catch (Exception ex)
                {
                    c.Error(ex.ToString());
                    allCopied = false;
                    continue;
                }
            }
            return allCopied;

        }

        /// <summary>
        /// Falls back to the remote path when there is no mapping, and returns null only when
        /// validate is true and the mapped local file is missing.
        /// </summary>
        public virtual string GetFilePath(string remoteFilePath, bool validate)
        {
            string localFilePath = null;
            if (cacheConfig == null || cacheConfig.CacheDirList == null) return remoteFilePath;
            localFilePath = GetLocalFilePath(remoteFilePath);
            if (localFilePath == null) return remoteFilePath;
            EnsureFileInCache(remoteFilePath, localFilePath );
            if (validate && localFilePath != null && !File.Exists(localFilePath))
            {
                c.Warn("File does not exist in local cache. LocalPath: " + localFilePath + " remotePath: " + remoteFilePath);
                return null;
            }
            return localFilePath;
        }

        /// <summary>
        /// Hook called before the existence check in GetFilePath; empty in this class.
        /// </summary>
        protected virtual void EnsureFileInCache(string remoteFilePath, string localFilePath)
        {}

        /// <summary>
        /// Returns null for a null path or when no SrcDir is found anywhere in it (Contains, not a
        /// prefix test). The first matching entry is used and every occurrence of its SrcDir is
        /// replaced.
        /// </summary>
        protected string GetLocalFilePath(string remoteFilePath)
        {
            string localFilePath = null;
            if (remoteFilePath == null) return remoteFilePath;
            // Drive z: paths are matched case-insensitively with forward slashes turned into
            // backslashes. For example, "Z:/Data/a.txt" with SrcDir "z:\data" and DestDir
            // "C:\cache" becomes "C:\cache\a.txt". The SrcDir itself is not slash-converted, so it
            // must use backslashes to match.
            if (remoteFilePath.StartsWith("z:") || remoteFilePath.StartsWith("Z:"))
            {
                remoteFilePath = remoteFilePath.ToLower();
                remoteFilePath = remoteFilePath.Replace('/', '\\');
                foreach (CacheDirEntry dirEntry in cacheConfig.CacheDirList)
                {
                    if (remoteFilePath.Contains(dirEntry.SrcDir.ToLower()))
                    {
                        localFilePath = remoteFilePath.Replace(dirEntry.SrcDir.ToLower(), dirEntry.DestDir);
                        break;
                    }
                }
            }
            else
            {
                foreach (CacheDirEntry dirEntry in cacheConfig.CacheDirList)
                {
                    if (remoteFilePath.Contains(dirEntry.SrcDir))
                    {
                        localFilePath = remoteFilePath.Replace(dirEntry.SrcDir, dirEntry.DestDir);
                        break;
                    }
                }
            }
            return localFilePath;
        }

        /// <summary>
        /// Hook run before the log is read; empty in this class.
        /// </summary>
        protected virtual void UpdateLogFile()
        {
        }

        private List<string> GetFilesToUpdate(int localMaxId)
        {
            UpdateLogFile();
            int count = 0;
            List<string> filesToUpdate = new List<string>();
            try
            {
                using (StreamReader reader = new StreamReader(cacheConfig.CacheLogFilePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] tokens = line.Split('\t');
                        int currentMaxId = Int32.Parse(tokens[0]);
                        filesToUpdate.Add(tokens[1]);
                        if (currentMaxId == localMaxId + 1)
                            return filesToUpdate;
                    }
                }
            }
            catch (Exception ex)
            {
                if (count < 10)
                {
                    c.Warn("Cant acces " + cacheConfig.CacheLogFilePath);
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    c.Error("Cant acces " + cacheConfig.CacheLogFilePath + " " + ex.ToString());
                }
            }
            return null;
        }

        private int GetLastLocalUpdateID()
        {
            return GetID(LocalStateFilePath);
        }

        protected virtual int GetLastRemoteUpdateID()
        {
            return GetID(cacheConfig.IdFilePath);
        }

        /// <summary>
        /// Reads the first line as an integer; a missing file, an empty file or unparsable text all
        /// give -1.
        /// </summary>
        private int GetID(string idFilePath)
        {
            if (!File.Exists(idFilePath))
            {
                c.Warn("File not exists: " + idFilePath);
                return -1;
            }
            try
            {
                using (StreamReader reader = new StreamReader(idFilePath))
                {
                    string line = reader.ReadLine();
                    return Int32.Parse(line);
                }
            }
            catch (Exception ex)
            {
                c.Error(ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Overwrites the file with the single id; a write failure is only logged, so the next
        /// check sees the old id and repeats the update.
        /// </summary>
        private void SaveLastUpdateID(int id)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(LocalStateFilePath, false))
                {
                    writer.WriteLine(id.ToString());
                }
            }
            catch (Exception ex)
            {
                c.Error(ex.ToString());
            }
        }
    }

}
