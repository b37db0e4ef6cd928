/*
 * Steps of a file list download operator: start, list fetch, file download and abort.
 */
using System.Net.Sockets;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client.Operators
{
    public enum DownloadFileListOperatorState
    {
        Init,
        GetFileList,
        DownloadFiles,
        Abort
    }
}
