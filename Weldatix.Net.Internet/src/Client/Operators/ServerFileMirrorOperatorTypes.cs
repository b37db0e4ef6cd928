/*
 * Declares the server mirror operator's steps and the hook that maps a local file path to another
 * path string.
 */
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client.Operators
{
    public enum ServerFileMirrorOperatorState
    {
        Init,
        GetDir,
        SendFiles,
        Abort
    }
    public delegate string ServerFileMirrorOperatorLocalPathResolverHandler(string localFilePath);
}
