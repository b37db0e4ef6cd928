using System.Net.Sockets;

using System.Net.NetworkInformation;

using Weldatix;
using Weldatix.Net.Internet.Messages;
using Weldatix.IO;

namespace Weldatix.Net.Internet.Client.Operators
{
    //
    // All file delta operators are a box of logic in order to make file
    // transfers and make the original file getting the delta. Checking the 
    // length of files, comparing new file or files that already exist 
    // having the same delta name.
    // 
    // You can use the state property of these operators to view the
    // progress and to know what step of the operation is running.
    //

    internal class ServerFileDeltaMirrorOperatorType
    {
        /// <summary>
        /// The two-argument constructor marks a plain transfer and the three-argument one marks a
        /// delta transfer. useRemoteBackup is only set by the delta form.
        /// </summary>
        public bool isDeltaTransfert;

        public DirInfoFile localFile;
        public DirInfoFile remoteFile = null;
        public bool useRemoteBackup;

        public ServerFileDeltaMirrorOperatorType(DirInfoFile localFile, DirInfoFile remoteFile)
        {
            isDeltaTransfert = false;
            this.localFile = localFile;
            this.remoteFile = remoteFile;
        }
        public ServerFileDeltaMirrorOperatorType(DirInfoFile localFile, DirInfoFile remoteFile, bool useRemoteBackup)
        {
            isDeltaTransfert = true;
            this.localFile = localFile;
            this.remoteFile = remoteFile;
            this.useRemoteBackup = useRemoteBackup;
        }
    }
}
