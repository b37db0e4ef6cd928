/*
 * Lists the file commands a message can carry: directory listings, backup, version updates, file
 * and subdirectory info, delete, create, copy, move and a custom file list query.
 */
using System.IO;
using System.Security.Cryptography;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Serialization;
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Messages
{
    public enum FileCommandMessageType
    {
        DIR,
        DIR_FullInfo,
        Backup,
        UpdateVersion,
        UpdateVersion2,
        FileInfo,
        DeleteFile,
        SubdirsInfo,
        DeleteDir,
        DirExists,
        CreateDir,
        CreateDirRecursive,
        CopyFile,
        MoveFile,
        CustomFileListInfo
    }
}
