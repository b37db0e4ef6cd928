/*
 * Declares the client mirror operator's steps and three hooks: one confirms the list of files to
 * download, one maps a local path and flags it valid through a ref bool, and one decides per file
 * whether to skip it.
 */
using System.Collections;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client.Operators
{
    public enum ClientFileMirrorOperatorState
    {
        Init,
        GetDir,
        GetFiles,
        Abort
    }
    public delegate void ClientFileMirrorOperatorConfirmHandler(object sender, ArrayList downloadDirInfoFileList);
    public delegate string ClientFileMirrorOperatorLocalPathResolverHandler(string localFilePath, ref bool isValid);
    public delegate bool ClientFileMirrorOperatorSkipFile(ClientFileMirrorOperator op, DirInfoFile file);
}
