/*
 * Mirrors a remote directory into a local folder by downloading only the remote files that are new
 * or changed. OnStarting asks the server for the full listing of remotePath, and OnReceived
 * handles that answer: it compares each remote entry with the local DirInfo, optionally deletes
 * local files the remote side lacks, lets the Confirm handler edit the list, checks disk space,
 * then queues one download per file. The state field switches from GetDir to GetFiles before the
 * downloads are queued, so completed transfers reach the second branch of OnReceived while
 * OnReceivedPart reports partial progress. The progress counters are shared with the base class.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.IO;

using System.Net.NetworkInformation;
using System.Diagnostics;

using Weldatix;
using Weldatix.Net.Internet.Messages;
using Weldatix.IO;

namespace Weldatix.Net.Internet.Client.Operators
{
    //
    // All file operators are a box of logic in order to make file
    // transfers. Checking the length of files, comparing new file
    // or files that already exist.
    // 
    // You can use the state property of these operators to view the
    // progress and to know what step of the operation is running.
    //
    public class ClientFileMirrorOperator : FileMirrorOperator
    {
        /// <summary>
        /// Selects which branch of OnReceived handles an incoming message; Clear resets it to Init
        /// and Abort sets it to Abort.
        /// </summary>
        private ClientFileMirrorOperatorState state;
        protected string localPath;
        protected string remotePath;
        protected string filter;
        /// <summary>
        /// When true, local files whose names are absent from the remote listing are deleted once
        /// the listing arrives.
        /// </summary>
        private bool clearLocal;

        /// <summary>
        /// Both listings are filled only when the GetDir answer arrives and stay null until then.
        /// </summary>
        protected DirInfo remoteDir;
        protected DirInfo localDir;

        /// <summary>
        /// The resolver receives the default local target path and may return another path, or
        /// clear the ref flag to skip that file; a null return keeps the default path.
        /// </summary>
        public event ClientFileMirrorOperatorLocalPathResolverHandler LocalPathResolver;
        public event ClientFileMirrorOperatorConfirmHandler Confirm;
        public event ClientFileMirrorOperatorSkipFile SkipFile;

        public string LocalPath
        {
            get { return localPath; }
        }
        public string RemotePath
        {
            get { return remotePath; }
        }

        /// <summary>
        /// Each constructor routes through the five-argument one, which always replaces this
        /// default.
        /// </summary>
        private string[] excludeFilter = new string[1] { "~" };

        // default
        public ClientFileMirrorOperator(string localPath, string remotePath, string filter, string excludeFilter, bool clearLocal)
        {
            this.localPath = localPath;
            this.remotePath = remotePath;
            this.filter = filter;
            this.clearLocal = clearLocal;
            // Splits a comma-separated list, so "~,.tmp" gives two substrings and a file matching
            // either is excluded; a null argument throws here.
            this.excludeFilter = excludeFilter.Split(',');

            state = ClientFileMirrorOperatorState.Init;
        }

        public ClientFileMirrorOperator(string localPath, string remotePath, string filter, bool clearLocal)
            : this(localPath, remotePath, filter,"~", clearLocal)
        {
        }

        public override void Clear()
        {
            base.Clear();
            state = ClientFileMirrorOperatorState.Init;
        }

        public override void Abort()
        {
            base.Abort();
            state = ClientFileMirrorOperatorState.Abort;
        }

        protected override void OnStarting()
        {
            //
            // Starts with GetDir to get the remote dir. The request GetDir send
            // all info on files present in the directory including checksum
            // hashcode of each file.
            //
            state = ClientFileMirrorOperatorState.GetDir;
            // Only the first exclude substring is sent to the server; the remaining ones are
            // applied locally by ContainsExcludeFilter.
            Add(FileCommandMessage.DirFullInfo(remotePath, filter, excludeFilter[0]));
        }

        protected override bool OnReceived(MessageContext context, MessageRequest request)
        {
            if (state == ClientFileMirrorOperatorState.GetDir && request is MessageRequestQueryAnswer)
            {
                //
                // This step the response is to get the reomte directory
                //
                FileCommandMessage msg = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;
                // The server returns the whole listing serialized in its first argument.
                remoteDir = DirInfo.FromSerial(msg.Args[0]);
                // The local listing uses the same filter and first exclude substring as the remote
                // request, so the two sides are compared on equal terms.
                localDir = new DirInfo(localPath, filter, excludeFilter[0]);

                //
                // Compare now to know what files is required
                //
                ArrayList transferList = new ArrayList();

                foreach (DirInfoFile remoteFil in remoteDir)
                {
                    // Rejects remote names that would resolve outside localPath, such as
                    // "..\x.txt", before they can be used for a lookup or a download.
                    if (!IsInsideLocalPath(remoteFil.Name))
                    {
                        MessageOperator.log.Error("Remote file name outside local path: " + remoteFil.Name);
                        continue;
                    }

                    // A file that SkipFile drops is still in remoteDir, so the clearLocal pass
                    // below does not delete its local copy.
                    if (SkipFile != null)
                        if (SkipFile(this, remoteFil))
                            continue;

                    // The indexer returns null when no local file has this name, which marks the
                    // file as new.
                    DirInfoFile localFile = localDir[remoteFil.Name];

                    if (localFile != null)
                    {
                        // A changed file is fetched even if its name matches an exclude substring,
                        // because exclusion only applies to new files.
                        if (!remoteFil.RemoteEquals(localFile))
                        {
                            MessageOperator.log.Debug("Get modified file, locFile: " + localFile.Name + "," + localFile.HashCode +
                                " remoteFile: " + remoteFil.Name + "," + remoteFil.HashCode);
                            transferList.Add(remoteFil);
                        }
                    }
                    else
                    {
                        // && binds before ||, so a single empty filter lets every new file
                        // through; without that test, Contains("") would be true for every name
                        // and all new files would be excluded.
                        if (excludeFilter.Length == 1 && excludeFilter[0] == "" || !ContainsExcludeFilter(remoteFil.Name))
                        {
                            MessageOperator.log.Debug("Get new file: " + remoteFil.Name);
                            transferList.Add(remoteFil);
                        }
                    }
                }

                //
                // Call in order to remove own local files
                //
                if (clearLocal)
                {
                    foreach (DirInfoFile locFile in localDir)
                    {
                        // Only files whose names are absent from the full remote listing are
                        // deleted.
                        if (remoteDir.Contains(locFile.Name))
                            continue;

                        try
                        {
                            // A failed delete is logged and the loop moves on, so one locked file
                            // does not stop the mirror.
                            FileSync.Delete(System.IO.Path.Combine(localPath, locFile.Name));
                        }
                        catch (Exception ex)
                        {
                            MessageOperator.log.Error(ex.ToString());
                        }
                    }
                }

                //
                // LogicLayer File Confirm => confirmation list file transfer
                // The user can modify the transfer list, delete a file in
                // order not to get it
                if (Confirm != null)
                    Confirm(this, transferList);

                // With an empty list the state stays GetDir and no downloads are queued.
                if (transferList.Count > 0)
                {
                    //
                    // Check disk space
                    //
                    totalFiles = 0;
                    foreach (DirInfoFile r in transferList)
                    {
                        totalBytes += r.Size;
                    }

                    // The check uses the size of the whole confirmed list; on failure the
                    // exception leaves the state at GetDir with nothing queued.
                    if (!CheckDiskSpace(totalBytes))
                        throw new IOException("Disk full");

                    // totalBytes is rebuilt below from allowed files only, so files the resolver
                    // refuses do not count toward the progress total.
                    totalBytes = 0;

                    // The state must change before the downloads are queued so that their
                    // completion messages match the GetFiles branch.
                    state = ClientFileMirrorOperatorState.GetFiles;

                    foreach (DirInfoFile r in transferList)
                    {
                        bool allow = true;
                        string localPath = null;

                        if (LocalPathResolver != null)
                            localPath = LocalPathResolver(System.IO.Path.Combine(this.localPath, r.Name), ref allow);

                        if (localPath == null)
                            localPath = System.IO.Path.Combine(this.localPath, r.Name);

                        if (allow)
                        {
                            // Remote paths are joined with "/" whatever the local separator is.
                            DownloadFile(localPath, remotePath + "/" + r.Name);
                            totalBytes += r.Size;
                            totalFiles++;
                        }
                    }
                }
                return true;
            }
            else
                if (state == ClientFileMirrorOperatorState.GetFiles && request is MessageRequestFileTransfert)
                {
                    MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
                    // On each completed file, baseBytes keeps the running byte count. For example,
                    // after a 10-byte file, baseBytes becomes 10, and a later part with SendBytes
                    // 4 gives currentBytes 14.
                    currentFiles++;
                    baseBytes = currentBytes;

                    // Event call for user interface
                    FirePartArrived();
                    return true;
                }

            return false;
        }
        /// <summary>
        /// Resolves both paths to absolute form and returns true only when the combined path lies
        /// under localPath; an empty or null name returns false.
        /// </summary>
        private bool IsInsideLocalPath(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // An empty localPath is treated as the current directory.
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(localPath) ? "." : localPath);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));

            // The trailing separator makes "C:\data2\x" fail against "C:\data\", which a bare
            // prefix test of "C:\data" would accept.
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                basePath += System.IO.Path.DirectorySeparatorChar;

            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true when any exclude entry occurs anywhere in the name as a case-sensitive
        /// substring.
        /// </summary>
        private bool ContainsExcludeFilter(string fileName)
        {
            foreach (string f in excludeFilter)
            {
                if (fileName.Contains(f))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the UI a running total by adding the current file's sent bytes to the bytes of the
        /// files already completed.
        /// </summary>
        protected override void OnReceivedPart(MessageRequest request, float percent, float bytePerSecondsAvg, bool received)
        {
            MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
            avgSpeed = bytePerSecondsAvg;
            currentFile = file.LocalFilePath;
            currentBytes = baseBytes + file.SendBytes;

            // Event call for user interface
            FirePartArrived();
        }
    }
}
