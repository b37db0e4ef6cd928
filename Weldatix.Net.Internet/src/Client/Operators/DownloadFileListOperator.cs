/*
 * Downloads a server-chosen list of files into one local folder. OnStarting sends the caller's
 * arguments as a custom file-list query, and OnReceived reads the answer as flat triples of remote
 * path, hash and size. It queues downloads for entries whose file name is missing locally or whose
 * hash differs, after optional local cleanup, a Confirm callback and a disk-space check. As in the
 * other operators, the state moves to DownloadFiles before the downloads start, so completed
 * transfers and partial progress update the shared counters through OnReceived and OnReceivedPart.
 */
using System;
using System.Collections.Generic;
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

    public class DownloadFileListOperator : FileMirrorOperator
    {
        private DownloadFileListOperatorState state;
        /// <summary>
        /// Passed unchanged to the custom file-list query; their meaning is decided by the server.
        /// </summary>
        protected string[] getCustomFileListArgs;
        protected string localPath;
        protected string filter;
        private bool clearLocal;

        protected DirInfo localDir;

        public event ClientFileMirrorOperatorLocalPathResolverHandler LocalPathResolver;
        public event ClientFileMirrorOperatorConfirmHandler Confirm;

        public string LocalPath
        {
            get { return localPath; }
        }

        /// <summary>
        /// A single substring, not a comma-separated list as in ClientFileMirrorOperator.
        /// </summary>
        private string excludeFilter = "~";

        // default
        public DownloadFileListOperator(
            string[] getCustomFileListArgs, string localPath, string filter, string excludeFilter, bool clearLocal)
        {
            this.getCustomFileListArgs = getCustomFileListArgs;
            this.localPath = localPath;
            this.filter = filter;
            this.clearLocal = clearLocal;
            this.excludeFilter = excludeFilter;

            state = DownloadFileListOperatorState.Init;
        }

        public override void Clear()
        {
            base.Clear();
            state = DownloadFileListOperatorState.Init;
        }

        public override void Abort()
        {
            base.Abort();
            state = DownloadFileListOperatorState.Abort;
        }

        protected override void OnStarting()
        {
            //
            // Starts with GetFileList to get the remote file list. The answer
            // holds path, checksum hashcode and size of each file.
            //
            state = DownloadFileListOperatorState.GetFileList;
            Add(FileCommandMessage.CustomFileListInfo(getCustomFileListArgs));
        }

        protected override bool OnReceived(MessageContext context, MessageRequest request)
        {
            if (state == DownloadFileListOperatorState.GetFileList && request is MessageRequestQueryAnswer)
            {
                //
                // This step the response is to get the remote file list
                //
                FileCommandMessage msg = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;
                // The answer is a flat array: entry i is a path, i+1 its hash and i+2 its size in
                // bytes.
                string[] args = msg.Args;

                localDir = new DirInfo(localPath, filter, excludeFilter);


                //
                // Compare now to know what files is required
                //
                ArrayList transferList = new ArrayList();

                List<string> remoteFile = new List<string>();
                Dictionary<string, long> remoteFileSize = new Dictionary<string, long>();

                // A length that is not a multiple of three throws IndexOutOfRangeException on the
                // last partial triple. For example, ["a/x.txt","h1","10","b/y.txt","h2","20"]
                // gives two entries.
                for (int i = 0; i < args.Length; i += 3)
                {
                    string remoteFilePath = args[i];
                    string remoteFileHash = args[i + 1];
                    // A size that is not an integer makes long.Parse throw, which aborts the whole
                    // comparison.
                    long remoteFileSizeVal = long.Parse(args[i + 2]);

                    // Local matching uses only the file name, so remote "a/x.txt" and "b/x.txt"
                    // are both compared with local "x.txt" and both download to that same target.
                    string remoteFileName = System.IO.Path.GetFileName(remoteFilePath);
                    remoteFile.Add(remoteFileName);
                    // Dictionary.Add throws ArgumentException if the same remote path appears
                    // twice in the answer.
                    remoteFileSize.Add(remoteFilePath, remoteFileSizeVal);

                    DirInfoFile localFile = localDir[remoteFileName];

                    if (localFile != null)
                    {
                        // The hashes are compared as exact strings.
                        if (remoteFileHash != localFile.HashCode)
                        {
                            MessageOperator.log.Debug("Get modified file, locFile: " + localFile.Name + "," + localFile.HashCode +
                                " remoteFile: " + remoteFileName + "," + remoteFileHash);
                            // Unlike the directory mirror, this list holds remote path strings,
                            // and the Confirm handler must keep that element type for the loops
                            // below.
                            transferList.Add(remoteFilePath);
                        }
                    }
                    else
                    {
                        // An empty filter excludes nothing; otherwise a new file whose name
                        // contains the substring is skipped.
                        if (excludeFilter == "" || !remoteFileName.Contains(excludeFilter))
                        {
                            MessageOperator.log.Debug("Get new file: " + remoteFileName);
                            transferList.Add(remoteFilePath);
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
                        // Names are compared without folders, so a local file survives if any
                        // remote entry has the same file name.
                        if (remoteFile.Contains(locFile.Name))
                            continue;

                        try
                        {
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
                if(Confirm!=null)
                    Confirm(this, transferList);


                if (transferList.Count > 0)
                {
                    //
                    // Check disk space
                    //
                    totalFiles = 0;
                    // Reset before summing so the disk check sees only this transfer list.
                    totalBytes = 0;
                    foreach (string p in transferList)
                    {
                        // Throws KeyNotFoundException if Confirm added a path that was not in the
                        // server answer.
                        totalBytes += remoteFileSize[p];
                    }

                    if (!CheckDiskSpace(totalBytes))
                        throw new IOException("Disk full");

                    // Rebuilt below from allowed files only.
                    totalBytes = 0;

                    // Set before queuing so that the completion messages match the DownloadFiles
                    // branch.
                    state = DownloadFileListOperatorState.DownloadFiles;

                    foreach (string p in transferList)
                    {
                        string remoteFileName = System.IO.Path.GetFileName(p);

                        bool allow = true;
                        string localPath = null;

                        if (LocalPathResolver != null)
                            localPath = LocalPathResolver(System.IO.Path.Combine(this.localPath, remoteFileName), ref allow);

                        if (localPath == null)
                            localPath = System.IO.Path.Combine(this.localPath, remoteFileName);

                        if (allow)
                        {
                            // The remote path is requested exactly as the server listed it.
                            DownloadFile(localPath, p);
                            totalBytes += remoteFileSize[p];
                            totalFiles++;
                        }
                    }
                }
                return true;
            }
            else
                if (state == DownloadFileListOperatorState.DownloadFiles && request is MessageRequestFileTransfert)
                {
                    MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
                    currentFiles++;
                    // Keeps the bytes of the files completed so far as the base for the next
                    // file's partial progress.
                    baseBytes = currentBytes;

                    // Event call for user interface
                    FirePartArrived();
                    return true;
                }

            return false;
        }
        /// <summary>
        /// Adds the current file's sent bytes to the completed-file base to give the running byte
        /// count shown to the UI.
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
