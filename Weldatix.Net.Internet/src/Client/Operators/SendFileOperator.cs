/*
 * Uploads one named file when the server's copy is missing or differs from the local one.
 * OnStarting requests the listing of remotePath; the answer handler compares the remote entry with
 * a local DirInfoFile and, if needed, sets the totals, switches to SendFiles and queues the
 * upload. Later messages update progress through the shared counters.
 */
using System.Net.Sockets;

using System.Net.NetworkInformation;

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

    public class SendFileOperator : FileMirrorOperator
    {
        /// <summary>
        /// Switches between the listing step and the upload step; Clear and Abort reset it.
        /// </summary>
        protected UpdateFileOperatorState state;
        protected string localPath;
        protected string remotePath;
        protected string fileName;
        protected string filter;
        protected string excludeFilter;

        protected DirInfo remoteDir;
        protected DirInfo localDir;

        public string LocalPath
        {
            get { return localPath; }
        }
        public string FileName
        {
            get { return fileName; }
        }

        // default
        public SendFileOperator(string localPath, string remotePath, string fileName, string filter, string excludeFilter)
        {
            this.localPath = localPath;
            this.remotePath = remotePath;
            this.fileName = fileName;
            this.filter = filter;
            this.excludeFilter = excludeFilter;

            state = UpdateFileOperatorState.Init;
        }

        public override void Clear()
        {
            base.Clear();
            state = UpdateFileOperatorState.Init;
        }

        public override void Abort()
        {
            base.Abort();
            state = UpdateFileOperatorState.Abort;
        }

        protected override void OnStarting()
        {
            state = UpdateFileOperatorState.GetDir;
            Add(FileCommandMessage.DirFullInfo(remotePath, filter, excludeFilter));
        }

        protected override bool OnReceived(MessageContext context, MessageRequest request)
        {
            if (state == UpdateFileOperatorState.GetDir && request is MessageRequestQueryAnswer)
            {
                FileCommandMessage msg = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;

                // This local variable shadows the remoteDir field, which therefore stays unset.
                DirInfo remoteDir = DirInfo.FromSerial(msg.Args[0]);
                // The indexer returns null when the server has no file with this name.
                DirInfoFile remoteFile = remoteDir[fileName];
                DirInfoFile localFile = new DirInfoFile(localPath, fileName);

                bool send = false;

                // The file is skipped when it is missing locally, and sent when it is missing
                // remotely or differs from the remote copy.
                if (!localFile.isPresent)
                {
                    send = false;
                }
                else
                {
                    if (remoteFile != null)
                    {
                        if (!remoteFile.RemoteEquals(localFile))
                            send = true;
                    }
                    else
                        send = true;
                }

                if (send)
                {
                    totalFiles = 1;
                    totalBytes += localFile.Size;
                    state = UpdateFileOperatorState.SendFiles;
                    // The paths are built by plain concatenation, so localPath and remotePath must
                    // already end with a separator for the file name to land inside them.
                    UploadFile(localPath+fileName, remotePath +fileName);
                }
                // When nothing is sent, the state stays GetDir and the operator has no transfers
                // to wait for.
                return true;
            }
            else if (state == UpdateFileOperatorState.SendFiles && request is MessageRequestFileTransfert)
            {
                MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
                currentFiles++;
                // Keeps the completed byte count as the base for any later partial progress.
                baseBytes = currentBytes;

                FirePartArrived();
                return true;
            }

            return false;
        }

        protected override void OnReceivedPart(MessageRequest request, float percent, float bytePerSecondsAvg, bool received)
        {
            MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
            avgSpeed = bytePerSecondsAvg;
            currentFile = file.LocalFilePath;

            // The running count equals the bytes of the completed file plus the bytes sent so far
            // of the current one.
            currentBytes = baseBytes + file.SendBytes;
            FirePartArrived();
        }
    }
}
