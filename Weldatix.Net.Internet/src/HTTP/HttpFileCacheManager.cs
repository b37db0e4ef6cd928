/*
 * Serves files from a local cache directory and fetches missing ones through an
 * HttpFileDownloader. Each GetFile or GetFiles call wraps its paths in a task, adds it to taskList
 * and starts a thread that walks the task's distinct paths. Paths already on disk are reported at
 * once; the others go to the downloader with the task as state. Download callbacks return through
 * OnDownloadProgress and OnDownloadingEnd, which update the task under its lock and call EndTask
 * once no files remain. The constructor picks the mode: plain paths under a remote directory, or a
 * handler that takes per-file arguments and a password.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using Weldatix.Text;
using Weldatix.Net.Internet.HTTP;
using log4net;

namespace Weldatix.Net.Internet.HTTP
{
    public class HttpFileCacheManager
    {
        log4net.ILog log = log4net.LogManager.GetLogger("HttFileManager");

        HttpFileDownloader fileDownloader;
        string remoteCommonDir;

        List<HttpFileManagerTask> taskList;
        List<Thread> threadList;

        #region ServerSelector serverSelector
        private ServerSelector serverSelector = null;
        #endregion

        #region destDirRoot
        string destDirRoot = null;
        #endregion

        #region remoteHandler
        string remoteHandler;
        #endregion

        #region password
        string password;
        #endregion

        /// <summary>
        /// Plain mode. Exactly one leading and one trailing slash are removed, so "/files/" becomes
        /// "files", and remote paths are later built as "files/" + relative path. The local root is
        /// created if it is missing.
        /// </summary>
        public HttpFileCacheManager(ServerSelector serverSelector, string remoteCommonDir, string destDirRoot, HttpFileDownloader fileDownloader)
        {
            this.destDirRoot = destDirRoot;
            if (!Directory.Exists(destDirRoot))
                Directory.CreateDirectory(destDirRoot);

            this.fileDownloader = fileDownloader;

            this.serverSelector = serverSelector;
            if (remoteCommonDir.EndsWith("/"))
                remoteCommonDir = remoteCommonDir.Substring(0, remoteCommonDir.Length - 1);

            if (remoteCommonDir.StartsWith("/"))
                remoteCommonDir = remoteCommonDir.Substring(1);

            this.remoteCommonDir = remoteCommonDir;

            taskList = new List<HttpFileManagerTask>();
            threadList = new List<System.Threading.Thread>();        
        }

        /// <summary>
        /// Secured mode: remoteCommonDir stays null here. Secure tasks are sent to remoteHandler
        /// together with their per-file arguments and the password.
        /// </summary>
        public HttpFileCacheManager(ServerSelector serverSelector, string remoteHandler, string password, string destDirRoot, HttpFileDownloader fileDownloader)
        {
            this.destDirRoot = destDirRoot;
            if (!Directory.Exists(destDirRoot))
                Directory.CreateDirectory(destDirRoot);

            this.fileDownloader = fileDownloader;

            this.serverSelector = serverSelector;
            this.remoteHandler = remoteHandler;
            this.password = password;

            taskList = new List<HttpFileManagerTask>();
            threadList = new List<System.Threading.Thread>();
        }

        /// <summary>
        /// Wraps one path in a list and queues it with no state object at normal priority.
        /// </summary>
        public void GetFile(string fileRelativePath, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd)
        {
            List<string> fileList = new List<string>();
            fileList.Add(fileRelativePath);
            GetFiles(fileList, OnDownloadProgress, OnFileReady, OnEnd, null);
        }

        /// <summary>
        /// Deletes the cached copy so GetFile has to download it again. A failed delete is only
        /// logged; the old file is then still on disk and gets reported from the cache.
        /// </summary>
        public void ReloadFile(string fileRelativePath, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd)
        {
            string fileLocalPath = Path.Combine(destDirRoot, fileRelativePath);
            if (File.Exists(fileLocalPath))
            {
                try
                {
                    File.Delete(fileLocalPath);
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            }

            GetFile(fileRelativePath, OnDownloadProgress, OnFileReady, OnEnd);
        }
       
        public void GetFiles(List<string> fileList, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd)
        {
            GetFiles(fileList, OnDownloadProgress, OnFileReady, OnEnd, null);
        }

        /// <summary>
        /// Returns as soon as the worker thread starts; all results come through the callbacks.
        /// With highPriority the task goes to the front of taskList instead of the end.
        /// </summary>
        public void GetFiles(List<string> fileList, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject, bool highPriority = false)
        {
            HttpFileManagerTask task = new HttpFileManagerTask(fileList, OnDownloadProgress, OnFileReady, OnEnd, stateObject);
            lock (taskList)
            {
                if(highPriority)
                    taskList.Insert(0, task);
                else
                    taskList.Add(task);
            }

            Thread thread = new Thread(_StartDownloading);
            thread.Name = "[" + thread.ManagedThreadId + "]HttpFileCache startingThread";
            thread.Start(task);
        }

        public void GetFile(string relativeFilePath, Object[] args, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject)
        {
            List<string> fileList = new List<string>();
            fileList.Add(relativeFilePath);
            List<object[]> argsList = new List<object[]>();
            argsList.Add(args);
            GetFiles(fileList, argsList, OnDownloadProgress, OnFileReady, OnEnd, stateObject);
        }

        /// <summary>
        /// argsList[i] holds the arguments for fileList[i]; this overload always appends the task
        /// to the end of taskList.
        /// </summary>
        public void GetFiles(List<string> fileList, List<object[]> argsList, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject)
        {
            HttpFileManagerTask task = new HttpFileManagerSecureTask(fileList, argsList, OnDownloadProgress, OnFileReady, OnEnd, stateObject);
            lock (taskList)
            {
                taskList.Add(task);
            }

            Thread thread = new Thread(_StartDownloading);
            thread.Name = "[" + thread.ManagedThreadId + "]HttpFileCache startingThread";
            thread.Start(task);
        }

        /// <summary>
        /// The whole loop holds the task's lock, so download callbacks on other threads wait until
        /// every path has been dispatched. Monitor locks are reentrant, so a callback raised on
        /// this same thread still goes ahead.
        /// </summary>
        private void _StartDownloading(Object task_o)
        {
            HttpFileManagerTask task = (HttpFileManagerTask)task_o;

            lock (task)
            {
               // distinct string keys
                string[] iteratorArray = new string[task.FileList.Count];
                // The keys are copied to an array first because FileFoundInCache and
                // FileDownloading write to the dictionary while the loop runs.
                task.FileList.Keys.CopyTo(iteratorArray, 0);

                foreach (string fileRelativePath in iteratorArray)
                {
                    // A file counts as cached whenever it exists under destDirRoot, whatever its
                    // content or age.
                    if (File.Exists(Path.Combine(destDirRoot, fileRelativePath)))
                    {
                        task.FileFoundInCache(fileRelativePath);
                        if (task.OnFileReady != null)
                            task.OnFileReady(this, fileRelativePath, task.FileList[fileRelativePath], task);
                    }
                    else
                    {
                        try
                        {
                            task.FileDownloading(fileRelativePath);
                            // Path.GetDirectoryName returns the subdirectory part: "img/a.png"
                            // gives "img", and a bare "a.png" gives an empty string, so that file
                            // goes straight into destDirRoot.
                            string fileBaseDir = Path.Combine(destDirRoot, Path.GetDirectoryName(fileRelativePath));
                            //createDir if not exist
                            CreateDestDir(new DirectoryInfo(fileBaseDir));

                            // Secure tasks pass the relative path as the destination file name and
                            // look up their arguments by that same path; plain tasks request
                            // remoteCommonDir + "/" + path.
                            if (task is HttpFileManagerSecureTask)
                            {
                                HttpFileManagerSecureTask secureTask = (HttpFileManagerSecureTask)task;
                                fileDownloader.Download(serverSelector, remoteHandler, secureTask.FileDownloadArgs[fileRelativePath], fileBaseDir, fileRelativePath, password, new HttpAsyncProgressCallback(OnDownloadProgress), new HttpAsyncResultCallback(OnDownloadingEnd), task);
                            }
                            else
                                fileDownloader.Download(serverSelector, remoteCommonDir + "/" + fileRelativePath, fileBaseDir, new HttpAsyncProgressCallback(OnDownloadProgress), new HttpAsyncResultCallback(OnDownloadingEnd), task);
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());

                            // If starting a download throws, the file is marked as failed and
                            // counted as finished, but OnFileReady is not called for it.
                            task.FileDownloadingEnd(fileRelativePath, true);
                        }
                    }
                }
                // This handles tasks whose files were all cached or all failed to start; in other
                // cases EndTask is reached from OnDownloadingEnd. Example: with three files and
                // one cached, two remain here, and the task ends when the second download
                // finishes.
                if (task.FilesReaining == 0)
                    EndTask(task);
            }
            threadList.Remove(Thread.CurrentThread);
        }

        /// <summary>
        /// Recurses up to the first existing ancestor, then creates each missing level on the way
        /// back down; DirectoryInfo.Create does nothing for a directory that already exists.
        /// </summary>
        private void CreateDestDir(DirectoryInfo destDirInfo)
        {
            if (!destDirInfo.Exists)
                CreateDestDir(destDirInfo.Parent);
            destDirInfo.Create();
        }

        /// <summary>
        /// Runs under the task's lock, so progress reports are serialized with other state changes
        /// of the same task.
        /// </summary>
        private void OnDownloadProgress(HttpFileDownloader downloader, string relativePath, object state, long bytesReceived, long totalBytesToReceive)
        {
            HttpFileManagerTask task = ((HttpFileManagerTask)state);
            lock (task)
            {
                if (task.OnDownloadProgress != null)
                    task.OnDownloadProgress(this, relativePath, bytesReceived, totalBytesToReceive);
            }
        }

        private void OnDownloadingEnd(HttpFileDownloader downloader, string relativePath, object state, bool error)
        {
            // For plain tasks the reported path loses remoteCommonDir and one extra character for
            // the slash: with "files", "files/img/a.png" becomes "img/a.png", the key used in
            // FileList.
            HttpFileManagerTask task = ((HttpFileManagerTask)state);
            // il downloader riporta il percorso remoto (remoteCommonDir/file), il task usa quello del file
            if (!(task is HttpFileManagerSecureTask)) relativePath = relativePath.Substring(remoteCommonDir.Length + 1);
            lock (task)
            {
                // OnFileReady is called for failed downloads too; the FileState passed with it is
                // DownloadingError in that case.
                task.FileDownloadingEnd(relativePath, error);
                if (task.OnFileReady != null)
                    task.OnFileReady(this, relativePath, task.FileList[relativePath], task);
                if (task.FilesReaining == 0)
                    EndTask(task);
            }
        }

        /// <summary>
        /// Called while the task's lock is held and then takes the taskList lock, so the lock order
        /// is task first, then taskList.
        /// </summary>
        private void EndTask(HttpFileManagerTask task)
        {
            if (task.OnEnd != null)
                task.OnEnd(this, task);

            lock (taskList)
            {
                taskList.Remove(task);
            }
        }
    }

    /// <summary>
    /// Tracks one request: a dictionary from each distinct relative path to its FileState, a count
    /// of files not yet finished, and an error flag. Its methods do no locking of their own;
    /// HttpFileCacheManager calls them while holding the task's lock.
    /// </summary>
    public class HttpFileManagerTask
    {
        protected Dictionary<string, FileState> fileList;
        public Dictionary<string, FileState> FileList
        {
            get
            {
                return fileList;
            }
        }

        OnFileDownloadProgressHandler _OnDownloadProgress;
        public OnFileDownloadProgressHandler OnDownloadProgress
        {
            get
            {
                return _OnDownloadProgress;
            }
        }

        OnFileReadyHandler _OnFileReady;
        public OnFileReadyHandler OnFileReady
        {
            get
            {
                return _OnFileReady;
            }
        }

        private OnEndHandler _OnEnd;
        public OnEndHandler OnEnd
        {
            get
            {
                return _OnEnd;
            }
        }

        private object stateObject;
        public object StateObject
        {
            get
            {
                return stateObject;
            }
        }

        protected int filesRemaining;
        public int FilesReaining
        {
            get
            {
                return filesRemaining;
            }
        }

        private bool error;
        public bool Error
        {
            get
            {
                return error;
            }
        }

        protected log4net.ILog log = log4net.LogManager.GetLogger("HttFileManagerTask");
       
        /// <summary>
        /// Null, empty and repeated paths are skipped with a warning, so ["a", "", "a", "b"] gives
        /// two entries and filesRemaining of 2.
        /// </summary>
        public HttpFileManagerTask(List<string> fileList, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject)
        {
            this.fileList = new Dictionary<string, FileState>();
            foreach (string filePath in fileList)
            {
                if (filePath == null || filePath == "")
                {
                    log.Warn("Trying to add empyt filePath. Skipp");
                    continue;
                }
                    
                if (!this.fileList.ContainsKey(filePath))
                    this.fileList.Add(filePath, FileState.Unknown);
                else
                    log.Warn("list alreaty contains: " + filePath);
            }

            filesRemaining = this.fileList.Count;

            this._OnFileReady = OnFileReady;
            this._OnEnd = OnEnd;
            this._OnDownloadProgress = OnDownloadProgress;
            this.stateObject = stateObject;
        }

        /// <summary>
        /// Leaves fileList null and filesRemaining at zero; a subclass has to fill both, as
        /// HttpFileManagerSecureTask does.
        /// </summary>
        public HttpFileManagerTask(OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject)
        {
            this._OnFileReady = OnFileReady;
            this._OnEnd = OnEnd;
            this._OnDownloadProgress = OnDownloadProgress;
            this.stateObject = stateObject;
        }

        public void FileFoundInCache(string relativePath)
        {
            fileList[relativePath] = FileState.OKCache;
            filesRemaining--;
        }

        /// <summary>
        /// Only the state changes here; the file still counts as remaining until
        /// FileDownloadingEnd.
        /// </summary>
        public void FileDownloading(string relativePath)
        {
            {
                fileList[relativePath] = FileState.Downloading;
            }
        }

        /// <summary>
        /// Once any file fails, Error stays true for the rest of the task, even if later files
        /// succeed.
        /// </summary>
        public void FileDownloadingEnd(string relativePath, bool error)
        {
            {
                if (error)
                {
                    fileList[relativePath] = FileState.DownloadingError;
                    this.error = true;
                }
                else
                    fileList[relativePath] = FileState.OKDownloaded;

                filesRemaining--;
            }
        }
    }

    /// <summary>
    /// Adds the argument array each file is downloaded with, keyed by the same path as in FileList.
    /// </summary>
    public class HttpFileManagerSecureTask: HttpFileManagerTask
    {
        private Dictionary<string, object[]> fileDownloadArgs;
        public Dictionary<string, object[]> FileDownloadArgs
        {
            get
            {
                return fileDownloadArgs;
            }
        }
               
        /// <summary>
        /// Paths and arguments are paired by index, so fileDownloadArgs needs at least as many
        /// entries as fileList. For a repeated path, the arguments from its first occurrence are
        /// kept.
        /// </summary>
        public HttpFileManagerSecureTask(List<string> fileList, List<object[]> fileDownloadArgs, OnFileDownloadProgressHandler OnDownloadProgress, OnFileReadyHandler OnFileReady, OnEndHandler OnEnd, object stateObject)
            : base(OnDownloadProgress, OnFileReady, OnEnd, stateObject)
        {
            this.fileList = new Dictionary<string, FileState>();
            this.fileDownloadArgs = new Dictionary<string, object[]>();

            for (int i = 0; i < fileList.Count; i++)
            {
                string filePath = fileList[i];
                if (filePath == null || filePath =="")
                {
                    log.Warn("Trying to add empyt filePath. Skipp");
                    continue;
                }

                if (!this.fileList.ContainsKey(filePath))
                {
                    this.fileList.Add(filePath, FileState.Unknown);
                    this.fileDownloadArgs.Add(filePath, fileDownloadArgs[i]);
                }
                else
                    log.Warn("list alreaty contains: " + filePath);
            }
            filesRemaining = this.fileList.Count;
        }
    }
}
