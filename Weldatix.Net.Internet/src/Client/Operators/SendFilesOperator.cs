using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;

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

    public class SendFilesOperator : FileMirrorOperator
    {
        protected ServerFileMirrorOperatorState state;
        protected List<string> filesToSend;
        protected List<string> remoteFilesPath;

        public SendFilesOperator(List<string> filesToSend, List<string> remoteFilesPath)
        {
            // The two lists are paired by index: file i uploads to remote path i.
            if (filesToSend.Count != remoteFilesPath.Count)
                throw new Exception("Length of filesToSend and remoteFilePaths must be identical");

            this.filesToSend = filesToSend;
            this.remoteFilesPath = remoteFilesPath;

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
            state = ServerFileMirrorOperatorState.SendFiles;
            totalFiles = filesToSend.Count;
            totalBytes = 0;

            for (int i = 0; i < filesToSend.Count; i++)
            {
                // FileInfo.Length throws FileNotFound if the file is missing, which happens before
                // any upload is queued.
                FileInfo fi = new FileInfo(filesToSend[i]);

                // All sizes are summed while the uploads are being queued, so the total is known
                // once queuing ends.
                totalBytes += fi.Length;

                UploadFile(filesToSend[i], remoteFilesPath[i]);
            }
        }

        protected override bool OnReceived(MessageContext context, MessageRequest request)
        {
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
