/*
 * Downloads files over HTTP on a fixed pool of worker threads. Download calls either add a task to
 * a shared queue or attach their callbacks to a matching task that is already queued or running.
 * Each worker takes a task, moves it into workingTasks and runs a WebClient GET or POST against a
 * server address. It blocks on a semaphore until the WebClient completion callback releases it,
 * then moves the temp file into place and calls the end handlers. A timer cancels any transfer
 * that has shown no activity for the timeout. Dispose stops idle workers by clearing the run flag
 * and pulsing the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using System.ComponentModel;
using log4net;
using Weldatix.Net.Internet.Client.Proxy;

/* 
 * This class download files from HTTP server.
 * Downloads are asynchronous.
 */
namespace Weldatix.Net.Internet.HTTP
{
    /* 
     * This class download file from server.
     * @tmpDir is a temp directory where files are downloaded temporary until are downloaded fully.
     * @threadsNumber is how many simultaneus downloads will be started.
     * @retryNr how many time it must retry in case of error.
     */
    public class HttpFileDownloader : IDisposable
    {
        private static int localhostPort = 81; //!<@ Reserved for local server
        /// <summary>
        /// Holds partial downloads under GUID-based names until they are moved to their
        /// destination; every file in it is deleted when the downloader is constructed.
        /// </summary>
        String tmpDir; //!<@ http://msdn.microsoft.com/it-it/library/system.io.path.gettempfilename.aspx
        /// <summary>
        /// Guarded by its own monitor, which is also the signal workers wait on; Download pulses it
        /// after each enqueue.
        /// </summary>
        Queue<DownloaderTask> queue; //!<@ Queue containing all tasks
        /// <summary>
        /// Tasks move here from queue under both locks, so a task is never missing from both
        /// collections while it is still pending or running.
        /// </summary>
        List<DownloaderTask> workingTasks; //!<@ Tasks that are actually downloading
        int threadsNumber; //!<@ number of simultaneous downloads 
        List<HTTPFileDownloaderThread> downloadingThreads; //!<@ Thread that actually downloads
        int retryNr; //!<@ Downloading error retry number
        public int FilesToDownload //!<@ Number of files to download
        {
            get
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }
        /// <summary>
        /// Indexed by worker number; a worker sets its entry to false just before it waits on an
        /// empty queue, and to true after it wakes.
        /// </summary>
        bool[] threadBusy; //!<@ If the thread is busy it will be true;
        public int WorkingThreadsNr //!<@ Number of working threads
        {
            get
            {
                lock (downloadingThreads)
                {
                    int val = 0;
                    for (int i = 0; i < threadsNumber; i++)
                    {
                        if (threadBusy[i])
                            val++;
                    }
                    return val;
                }
            }
        }
        public int FilesInAQueue //!<@ Number of files in queue
        {
            get
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }
        private log4net.ILog log = LogManager.GetLogger("HttpFileDownloader"); //!<@ Log handler
        /// <summary>
        /// Read at the top of each worker's loop and after each wake-up; Dispose clears it, so a
        /// worker busy with a download finishes that task before it exits.
        /// </summary>
        private Boolean ancora = true; //!<@ used to stop threads
        private Timer timeoutCheckerTimer;
        private ProxyAccount proxyAccount = null;
        /* 
         * This class download file from HTTP server, 
         * @tmpDir is a temp directory where files are downloaded temporarly until are downloaded fully.
         * @threadsNumber is how many simultaneus downloads will be started.
         * @retryNr how many time it must retry in case of error.
         */
        public HttpFileDownloader(string tmpDir, int threadsNumber, int retryNr, ProxyAccount proxy)
        {

            // A null proxy account leaves each WebClient with its default proxy settings.
            proxyAccount = proxy;


            if (!Directory.Exists(tmpDir))
                throw new Exception("Tmp dir not exitst: " + tmpDir);
            this.queue = new Queue<DownloaderTask>();
            this.workingTasks = new List<DownloaderTask>();
            this.downloadingThreads = new List<HTTPFileDownloaderThread>();
            this.tmpDir = tmpDir;
            this.threadsNumber = threadsNumber;
            this.retryNr = retryNr;
            // Runs before any worker starts, so leftovers in the temp directory are deleted before
            // new temp files can appear.
            this.ClearTmp();
            threadBusy = new bool[threadsNumber];
            for (int i = 0; i < threadsNumber; i++)
            {
                // Each worker receives its HTTPFileDownloaderThread wrapper as the thread
                // argument, and its index i selects its threadBusy slot.
                Thread newThread = new Thread(_DownloadThreadMain);
                newThread.Name = "[" + newThread.ManagedThreadId + "]" + "HttpFileDowloader nr " + i;

                HTTPFileDownloaderThread operationThread = new HTTPFileDownloaderThread(this, newThread, i);
                downloadingThreads.Add(operationThread);
                threadBusy[i] = false;
                operationThread.Start();
            }
            // The first check runs at once and then every 2000 ms. The timer is created only after
            // all workers have started.
            timeoutCheckerTimer = new Timer(_TimeoutChecker, null, 0, 2000);
        }
        public void Dispose()
        {
            // The timer is disposed first, so no timeout check runs while the workers are shutting
            // down. Threads are not joined; Clear only drops the wrappers from the list.
            timeoutCheckerTimer.Dispose();
            this.ancora = false;
            lock (queue)
            {
                // Wakes every idle worker; each one sees the cleared flag after Monitor.Wait
                // returns and leaves its loop.
                Monitor.PulseAll(queue);
            }
            this.downloadingThreads.Clear();
        }
        /*
         * This is used for server selector.
         */
        public void Download(ServerSelector serverSelector, string relativeFilePath, string desDir, HttpAsyncProgressCallback OnDwonloadProgress, HttpAsyncResultCallback OnDownloadingEnd, object state)
        {
            lock (queue)
            {
                foreach (DownloaderTask task in queue)
                {
                    // When a queued task has the same selector and relative path, the caller's
                    // callbacks are appended to it and no new task is made. The caller's desDir is
                    // then ignored, and the file lands in the first request's directory.
                    if (task.ServerSelector == serverSelector && task.RelativePath == relativeFilePath)
                    {
                        if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                        task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                        return;
                    }
                }
                // Locked inside the queue lock, in the same nesting order the workers use, which
                // avoids a lock-order deadlock.
                lock (workingTasks)
                {
                    foreach (DownloaderTask task in workingTasks)
                    {
                        if (task.ServerSelector == serverSelector && task.RelativePath == relativeFilePath)
                        {
                            if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                            task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                            return;
                        }
                    }
                }
                log.Debug("Add to queue: " + relativeFilePath);
                queue.Enqueue(new DownloaderTask(serverSelector, relativeFilePath, desDir, OnDwonloadProgress, OnDownloadingEnd, state));
                // Wakes one waiting worker for the new task.
                Monitor.Pulse(queue);
            }


        }
        /*
         * This is used to download the file.
         */
        public void Download(string hostName, string relativeFilePath, string desDir, HttpAsyncProgressCallback OnDwonloadProgress, HttpAsyncResultCallback OnDownloadingEnd, object state)
        {
            lock (queue)
            {
                foreach (DownloaderTask task in queue)
                {
                    if (task.HostName == hostName && task.RelativePath == relativeFilePath)
                    {
                        if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                        task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                        return;
                    }
                }
                lock (workingTasks)
                {
                    foreach (DownloaderTask task in workingTasks)
                    {
                        if (task.HostName == hostName && task.RelativePath == relativeFilePath)
                        {
                            if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                            task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                            return;
                        }
                    }
                }
                log.Debug("Add to queue: " + relativeFilePath);
                queue.Enqueue(new DownloaderTask(hostName, relativeFilePath, desDir, OnDwonloadProgress, OnDownloadingEnd, state));
                Monitor.Pulse(queue);
            }
        }
        /*
         * This is used to download the file through a handler with a POST request.
         */
        public void Download(string hostName, string handlerRelativePath, object[] args, string desDir, string destFileName, string password, HttpAsyncProgressCallback OnDwonloadProgress, HttpAsyncResultCallback OnDownloadingEnd, object state)
        {
            lock (queue)
            {
                foreach (DownloaderTask task in queue)
                {
                    // Only POST tasks are considered, so a plain GET task for the same host never
                    // absorbs a POST request.
                    if (!(task is DownloaderSecureTask))
                        continue;
                    DownloaderSecureTask secureTask = (DownloaderSecureTask)task;
                    if (task.HostName == hostName && secureTask.HandlerRelativePath == handlerRelativePath)
                    {
                        // Arguments match only when the lengths are equal and each pair passes !=.
                        // On object that operator compares references, so two separately boxed
                        // values of the same number count as different. On a match, the later
                        // call's destination, file name and password are ignored.
                        if (secureTask.Args.Length != args.Length) continue;
                        bool differ = false;
                        for (int i = 0; i < args.Length; i++)
                            if (args[i] != secureTask.Args[i])
                            {
                                differ = true;
                                break;
                            }
                        if (differ) continue;
                        if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                        task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                        return;
                    }
                }
                lock (workingTasks)
                {
                    foreach (DownloaderTask task in workingTasks)
                    {
                        if (!(task is DownloaderSecureTask))
                            continue;
                        DownloaderSecureTask secureTask = (DownloaderSecureTask)task;
                        if (task.HostName == hostName && secureTask.HandlerRelativePath == handlerRelativePath)
                        {
                            if (secureTask.Args.Length != args.Length) continue;
                            bool differ = false;
                            for (int i = 0; i < args.Length; i++)
                                if (args[i] != secureTask.Args[i])
                                {
                                    differ = true;
                                    break;
                                }
                            if (differ) continue;
                            if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                            task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                            return;
                        }
                    }
                }
                // The plain task is logged by relative path; the POST task is logged by its
                // handler path.
                log.Debug("Add to queue: " + handlerRelativePath);
                queue.Enqueue(new DownloaderSecureTask(hostName, handlerRelativePath, args, desDir, destFileName, password, OnDwonloadProgress, OnDownloadingEnd, state));
                Monitor.Pulse(queue);
            }
        }
        /*
         * This is thenmimic the previous, but with the server selector
         */
        public void Download(ServerSelector serverSelector, string handlerRelativePath, object[] args, string desDir, string destFileName, string password, HttpAsyncProgressCallback OnDwonloadProgress, HttpAsyncResultCallback OnDownloadingEnd, object state)
        {
            lock (queue)
            {
                foreach (DownloaderTask task in queue)
                {
                    if (!(task is DownloaderSecureTask))
                        continue;
                    DownloaderSecureTask secureTask = (DownloaderSecureTask)task;
                    // Same rule as the host overload, except that the task is keyed by its
                    // selector instead of by host name.
                    if (task.ServerSelector == serverSelector && secureTask.HandlerRelativePath == handlerRelativePath)
                    {
                        if (secureTask.Args.Length != args.Length) continue;
                        bool differ = false;
                        for (int i = 0; i < args.Length; i++)
                            if (args[i] != secureTask.Args[i])
                            {
                                differ = true;
                                break;
                            }
                        if (differ) continue;
                        if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                        task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                        return;
                    }
                }
                lock (workingTasks)
                {
                    foreach (DownloaderTask task in workingTasks)
                    {
                        if (!(task is DownloaderSecureTask))
                            continue;
                        DownloaderSecureTask secureTask = (DownloaderSecureTask)task;
                        if (task.ServerSelector == serverSelector && secureTask.HandlerRelativePath == handlerRelativePath)
                        {
                            if (secureTask.Args.Length != args.Length) continue;
                            bool differ = false;
                            for (int i = 0; i < args.Length; i++)
                                if (args[i] != secureTask.Args[i])
                                {
                                    differ = true;
                                    break;
                                }
                            if (differ) continue;
                            if (OnDwonloadProgress != null) task.ProgressHandlers.Add(new ProgressHandler(OnDwonloadProgress, state));
                            task.EndHandlers.Add(new EndHandler(OnDownloadingEnd, state));
                            return;
                        }
                    }
                }
                log.Debug("Add to queue: " + handlerRelativePath);
                queue.Enqueue(new DownloaderSecureTask(serverSelector, handlerRelativePath, args, desDir, destFileName, password, OnDwonloadProgress, OnDownloadingEnd, state));
                Monitor.Pulse(queue);
            }
        }
        /// <summary>
        /// The task leaves workingTasks before its end handlers run, so a Download call made from
        /// a handler for the same file starts a new task.
        /// </summary>
        private void OnEnd(DownloaderTask task, bool error)
        {
            EndHandler[] handlers;
            lock (workingTasks)
            {
                this.workingTasks.Remove(task);
                handlers = task.EndHandlers.ToArray();
            }
            foreach (EndHandler handler in handlers)
                handler.OnEnd(this, task.RelativePath, handler.State, error);
        }
        /// <summary>
        /// Runs on the WebClient event thread. Any exception a handler throws is logged here and
        /// does not reach the WebClient.
        /// </summary>
        private void OnProgress(DownloaderTask task, long bytesReceived, long totalBytesToReceive)
        {
            try
            {
                foreach (ProgressHandler handler in task.ProgressHandlers)
                    handler.OnProgress(this, task.RelativePath, handler.State, bytesReceived, totalBytesToReceive);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
        private void ClearTmp()
        {
            // Only top-level files are deleted; subdirectories are left. A file that cannot be
            // deleted is logged and skipped.
            string[] fileList = Directory.GetFiles(tmpDir);
            foreach (string file in fileList)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            }
        }
        private void _DownloadThreadMain(object downloaderThrad_o)
        {
            // The catch surrounds the whole loop. An exception from a download or an end handler
            // therefore ends this worker for good, leaving the pool one thread short.
            try
            {
                HTTPFileDownloaderThread downloaderThread = (HTTPFileDownloaderThread)downloaderThrad_o;
                int threadNr = downloaderThread.ThreadNr;

                while (this.ancora)
                {
                    DownloaderTask task;
                    lock (queue)
                    {
                        // Monitor.Wait releases the queue lock while idle. After waking, the queue
                        // may already be empty because another worker took the item; the check
                        // below then loops back.
                        if (queue.Count == 0)
                        {
                            threadBusy[threadNr] = false;
                            Monitor.Wait(queue);
                            if (!this.ancora) break;
                            threadBusy[threadNr] = true;
                        }
                        if (queue.Count > 0)
                        {
                            lock (workingTasks)
                            {
                                // The task moves from queue to workingTasks under both locks. A
                                // Download call running at the same moment therefore finds it in
                                // one collection or the other.
                                task = queue.Dequeue();
                                workingTasks.Add(task);
                            }
                        }
                        else continue;
                    }
                    // Runs outside both locks, so callers can enqueue and merge while this
                    // transfer blocks.
                    bool success = downloaderThread.Download(task);
                    OnEnd(task, !success);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
        void _TimeoutChecker(object state)
        {
            lock (downloadingThreads)
            {
                // Runs on the timer thread; each wrapper decides on its own whether its transfer
                // is idle too long.
                foreach (HTTPFileDownloaderThread i in downloadingThreads)
                {
                    i.CheckTimeout();
                }
            }
        }
        /// <summary>
        /// One wrapper per worker. It holds the state of the current transfer, which the blocked
        /// worker thread and the WebClient callback threads share: the semaphore, the error, the
        /// response body and the time of the last activity.
        /// </summary>
        private class HTTPFileDownloaderThread
        {
            private Thread thread;
            private int threadNr;
            public int ThreadNr
            {
                get
                {
                    return threadNr;
                }
            }
            /// <summary>
            /// Refreshed when an attempt starts, on every progress event and on file completion;
            /// CheckTimeout measures idle time from it.
            /// </summary>
            private DateTime lastActionTime = DateTime.Now;
            /// <summary>
            /// A new semaphore is created for each attempt, with count 0 and maximum 1. The
            /// completion callback releases it once, and the worker's WaitOne returns.
            /// </summary>
            Semaphore waitForWebClient;
            private Exception downloadError;
            private HttpFileDownloader downloader;
            /// <summary>
            /// True only while the worker waits on the WebClient, so CheckTimeout ignores idle or
            /// finishing workers.
            /// </summary>
            private bool isWorking = false;
            /// <summary>
            /// Limits the time since the last activity, not the total length of the transfer; a
            /// slow download that keeps reporting progress is never cancelled.
            /// </summary>
            private TimeSpan packetDownloadTimeout = TimeSpan.FromSeconds(15);
            public TimeSpan PacketDownloadTimeout
            {
                get
                {
                    return packetDownloadTimeout;
                }
                set
                {
                    packetDownloadTimeout = value;
                }
            }
            DownloaderTask task;
            MyWebClient webClient;
            /// <summary>
            /// Response body of the last successful POST, set by the upload completion callback and
            /// written to the temp file by the worker.
            /// </summary>
            byte[] result;

            private static log4net.ILog log = LogManager.GetLogger("HTTPFileDownloaderThread");
            public HTTPFileDownloaderThread(HttpFileDownloader downloader, Thread t, int threadNr)
            {
                this.threadNr = threadNr;
                this.downloader = downloader;
                thread = t;
            }
            public void Start()
            {
                thread.Start(this);
            }

            public bool Download(DownloaderTask task)
            {
                this.task = task;
                isWorking = false;
                bool success;
                // Dispatches on the runtime type: a DownloaderSecureTask becomes a POST whose
                // response is saved, and any other task a GET saved straight to a file.
                if (task is DownloaderSecureTask)
                    success = this._DownloadSecureTask((DownloaderSecureTask)task, threadNr);
                else
                    success = this._DownloadStandardTask(task);
                task = null;
                return success;
            }
            private bool _DownloadStandardTask(DownloaderTask task)
            {
                webClient = new MyWebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);

                // Proxy choice: when Enable is false, no proxy is used. DefaultIEProxy keeps the
                // WebClient's default proxy and only sets credentials on it. Any other type uses
                // the proxy the account builds.
                if (downloader.proxyAccount != null)
                {
                    if (!downloader.proxyAccount.Enable)
                    {
                        webClient.Proxy = null;
                    }
                    else
                    {
                        if (downloader.proxyAccount.Type == ProxyTypes.DefaultIEProxy)
                        {
                            webClient.Proxy.Credentials = new NetworkCredential(downloader.proxyAccount.User, downloader.proxyAccount.Password);
                        }
                        else
                        {
                            webClient.Proxy = downloader.proxyAccount.GetWebProxy();
                        }
                    }

                }

                IPAddress actualServer;
                // A selector supplies the address to try first; otherwise the host name is
                // resolved by DNS, and a failed lookup leaves null, so the loop below stops at
                // once.
                if (task.ServerSelector != null)
                    actualServer = task.ServerSelector.BestServer;
                else
                    actualServer = ResolveHost(task.HostName);
                // The temp name keeps the extension, e.g. "maps/a.png" becomes "<guid>.png". The
                // same temp path is reused on every retry.
                String tmpFilePath = Path.Combine(downloader.tmpDir, Guid.NewGuid().ToString() + Path.GetExtension(task.RelativePath));

                bool success = false;
                List<IPAddress> triedServers = new List<IPAddress>();

                // retryNr is the total number of attempts, including the first. With 0 the loop
                // never runs and the method returns false.
                for (int i = 0; i < downloader.retryNr; i++)
                {
                    if (actualServer == null)
                    {
                        log.Error("No server aviailable");
                        break;
                    }
                    String url = "http://" + HostForUrl(actualServer) + "/" + task.RelativePath;
                    log.Info("Downloading: " + url);
                    DateTime start = DateTime.Now;
                    try
                    {
                        this.lastActionTime = DateTime.Now;
                        this.isWorking = true;
                        waitForWebClient = new Semaphore(0, 1);
                        webClient.DownloadFileAsync(new Uri(url), tmpFilePath);
                        // Blocks this worker until webClient_DownloadFileCompleted releases the
                        // semaphore; a timeout cancel also ends here through that callback.
                        waitForWebClient.WaitOne();
                        isWorking = false;
                        if (downloadError != null)
                            throw downloadError;
                        // Only the file name of the relative path is kept, so "maps/a.png" is
                        // saved as DestDir/a.png. An existing file is deleted first because
                        // File.Move does not overwrite.
                        String destinationFile = Path.Combine(task.DestDir, Path.GetFileName(task.RelativePath));
                        if (File.Exists(destinationFile))
                            File.Delete(destinationFile);
                        File.Move(tmpFilePath, destinationFile);
                        log.Info("Done: " + url);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        isWorking = false;
                        log.Debug(DateTime.Now - start);
                        log.Error(e.Message);
                        // An error whose message contains "404" is treated as a missing file and
                        // is not reported against the server. The failed address joins
                        // triedServers. Once every server has been tried, the list is cleared and
                        // the loop starts again at BestServer. Without a selector, the same
                        // address is retried.
                        if (task.ServerSelector != null)
                        {
                            if (!e.Message.Contains("404"))
                                task.ServerSelector.ReportServerError(actualServer);
                            triedServers.Add(actualServer);
                            actualServer = task.ServerSelector.GetAnotherServer(triedServers);
                            if (actualServer == null)
                            {
                                triedServers.Clear();
                                actualServer = task.ServerSelector.BestServer;
                            }
                        }
                        continue;
                    }
                    break;
                }
                return success;
            }

            /// <summary>
            /// The first address of the host, or null (logged) when the name does not resolve.
            /// </summary>
            private IPAddress ResolveHost(string hostName)
            {
                try
                {
                    // Takes the first address the resolver returns, which may be IPv4 or IPv6.
                    return System.Net.Dns.GetHostAddresses(hostName)[0];
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    return null;
                }
            }

            /// <summary>
            /// IPv6 addresses need brackets in a URL, e.g. ::1 becomes "[::1]"; IPv4 text is used
            /// as it is.
            /// </summary>
            private static string HostForUrl(IPAddress address)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    return "[" + address.ToString() + "]";
                return address.ToString();
            }

            void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
            {
                // Error is null on success. The worker reads this field after WaitOne returns to
                // decide whether the attempt failed.
                this.downloadError = e.Error;
                this.lastActionTime = DateTime.Now;
                waitForWebClient.Release();
            }
            /// <summary>
            /// POSTs the task's RequestData to its handler path and saves the response body under
            /// the destination name taken from the task's RelativePath, using the same retry and
            /// server-rotation rules as the GET path.
            /// </summary>
            private bool _DownloadSecureTask(DownloaderSecureTask task, int threadNr)
            {
                webClient = new MyWebClient();
                webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(webClient_UploadDataCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);

                if (downloader.proxyAccount != null)
                {
                    if (!downloader.proxyAccount.Enable)
                    {
                        webClient.Proxy = null;
                    }
                    else
                    {
                        if (downloader.proxyAccount.Type == ProxyTypes.DefaultIEProxy)
                        {
                            webClient.Proxy.Credentials = new NetworkCredential(downloader.proxyAccount.User, downloader.proxyAccount.Password);
                        }
                        else
                        {
                            webClient.Proxy = downloader.proxyAccount.GetWebProxy();
                        }
                    }

                }

                IPAddress actualServer;
                if (task.ServerSelector != null)
                    actualServer = task.ServerSelector.BestServer;
                else
                    actualServer = ResolveHost(task.HostName);
                String tmpFilePath = Path.Combine(downloader.tmpDir, Guid.NewGuid().ToString() + Path.GetExtension(task.RelativePath));

                bool success = false;
                List<IPAddress> triedServers = new List<IPAddress>();

                for (int i = 0; i < downloader.retryNr; i++)
                {
                    if (actualServer == null)
                    {
                        log.Error("No server aviailable");
                        break;
                    }
                    String url;
                    if (actualServer.ToString() == "127.0.0.1")
                    {
                        url = "http://" + actualServer.ToString() + ":" + HttpFileDownloader.localhostPort + "/" + task.HandlerRelativePath;
                    }
                    else
                    {
                        url = "http://" + HostForUrl(actualServer) + "/" + task.HandlerRelativePath;
                    }
                    log.Info("Downloading: " + url + " to: " + task.RelativePath);
                    try
                    {
                        waitForWebClient = new Semaphore(0, 1);
                        this.lastActionTime = DateTime.Now;
                        this.isWorking = true;
                        webClient.UploadDataAsync(new Uri(url), "POST", task.RequestData);
                        waitForWebClient.WaitOne();
                        this.isWorking = false;
                        if (downloadError != null)
                            throw downloadError;

                        // The whole response body is held in memory and then written at once, so
                        // the temp file exists only after the request has fully completed.
                        FileStream fs = new FileStream(tmpFilePath, FileMode.Create);
                        fs.Write(result, 0, result.Length);
                        fs.Close();


                        String destinationFile = Path.Combine(task.DestDir, Path.GetFileName(task.RelativePath));
                        if (File.Exists(destinationFile))
                            File.Delete(destinationFile);
                        File.Move(tmpFilePath, destinationFile);



                        log.Info("Done: " + url + " to: " + task.RelativePath);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        this.isWorking = false;
                        log.Error(e.Message);
                        if (task.ServerSelector != null)
                        {
                            if (!e.Message.Contains("404"))
                                task.ServerSelector.ReportServerError(actualServer);
                            triedServers.Add(actualServer);
                            actualServer = task.ServerSelector.GetAnotherServer(triedServers);
                            if (actualServer == null)
                            {
                                triedServers.Clear();
                                actualServer = task.ServerSelector.BestServer;
                            }
                        }
                        continue;
                    }
                    break;
                }
                return success;
            }

            /// <summary>
            /// The activity time is refreshed here, so the timeout measures silence rather than
            /// total duration; the event is then forwarded to every progress handler of the current
            /// task.
            /// </summary>
            void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
            {
                this.lastActionTime = DateTime.Now;
                downloader.OnProgress(task, e.BytesReceived, e.TotalBytesToReceive);
            }

            /// <summary>
            /// POST transfers report through upload progress, which keeps their activity time fresh
            /// in the same way.
            /// </summary>
            void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
            {
                this.lastActionTime = DateTime.Now;
                downloader.OnProgress(task, e.BytesReceived, e.TotalBytesToReceive);
            }
            void webClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
            {
                this.downloadError = e.Error;
                // A cancellation, including one made by CheckTimeout, becomes an error, so the
                // retry loop counts it as a failed attempt. The result is stored only when there
                // was neither an error nor a cancellation.
                if (e.Cancelled)
                    this.downloadError = new Exception("Operation canceled");
                else if (e.Error == null)
                    this.result = e.Result;
                waitForWebClient.Release();
            }

            /// <summary>
            /// Called every 2 s by the timer. With the 15 s limit, an attempt idle for 16 s is
            /// cancelled. isWorking is cleared first, so later ticks do not cancel it again before
            /// the completion callback releases the worker.
            /// </summary>
            public void CheckTimeout()
            {
                if (this.isWorking)
                {
                    if (DateTime.Now - this.lastActionTime > packetDownloadTimeout)
                    {
                        log.Error("Thread: " + threadNr + "No action for " + this.packetDownloadTimeout.TotalSeconds + "s. Aborting");
                        this.isWorking = false;
                        webClient.CancelAsync();
                    }
                }
            }
        }
    }

}
