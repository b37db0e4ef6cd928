using System.Net.Sockets;
using System.Collections;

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

    public class ServerFileMirrorOperator : FileMirrorOperator
    {
        protected ServerFileMirrorOperatorState state;
        protected string localPath;
        protected string remotePath;
        protected string filter;
        private bool clearLocal;

        protected DirInfo remoteDir;
        protected DirInfo localDir;

        public ServerFileMirrorOperator(string localPath, string remotePath, string filter, bool clearLocal)
        {
            this.localPath = localPath;
            this.remotePath = remotePath;
            this.filter = filter;
            this.clearLocal = clearLocal;

            state = ServerFileMirrorOperatorState.Init;
        }

        public override void Clear()
        {
            base.Clear();
            state = ServerFileMirrorOperatorState.Init;
        }

        public override void Abort()
        {
            base.Abort();
            state = ServerFileMirrorOperatorState.Abort;
        }

        protected override void OnStarting()
        {
            //
            // Starts with GetDir to get the remote dir. The request GetDir send
            // all info on files present in the directory including checksum
            // hashcode of each file.
            //
            state = ServerFileMirrorOperatorState.GetDir;
            // The exclude "~" is fixed for both sides, and clearLocal is never used in this class.
            Add(FileCommandMessage.DirFullInfo(remotePath, filter, "~"));
        }

        protected override bool OnReceived(MessageContext context, MessageRequest request)
        {
            if (state == ServerFileMirrorOperatorState.GetDir && request is MessageRequestQueryAnswer)
            {
                //
                // This step the response is to get the reomte directory
                //
                FileCommandMessage msg = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;
                remoteDir = DirInfo.FromSerial(msg.Args[0]);
                localDir = new DirInfo(localPath, filter, "~");

                //
                // Compare now to know what files is required
                //
                ArrayList transferList = new ArrayList();

                // This is an upload mirror. Local files that are new or differ are sent, and
                // remote files that have no local match are left in place.
                foreach (DirInfoFile locFile in localDir)
                {
                    DirInfoFile remFile = remoteDir[locFile.Name];

                    if (remFile != null)
                    {
                        if (!remFile.RemoteEquals(locFile))
                        {
                            transferList.Add(locFile);
                        }
                    }
                    else
                    {
                        transferList.Add(locFile);
                    }
                }

                if (transferList.Count > 0)
                {
                    totalFiles = transferList.Count;
                    foreach (DirInfoFile r in transferList)
                    {
                        // totalBytes is not reset before this sum.
                        totalBytes += r.Size;
                    }

                    state = ServerFileMirrorOperatorState.SendFiles;

                    foreach (DirInfoFile r in transferList)
                    {
                        // Both sides are joined with "/", whatever the local separator is.
                        UploadFile(localPath + "/" + r.Name, remotePath + "/" + r.Name);
                    }
                }
                return true;
            }
            else
                if (state == ServerFileMirrorOperatorState.SendFiles && request is MessageRequestFileTransfert)
                {
                    MessageRequestFileTransfert file = (MessageRequestFileTransfert)request;
                    currentFiles++;
                    baseBytes = currentBytes;

                    // Event call for user interface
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
            currentBytes = baseBytes + file.SendBytes;

            // Event call for user interface
            FirePartArrived();
        }
    }
}
