/*
 * Builds file-system command messages through static factories. Each factory pairs a
 * FileCommandMessageType, passed to the base as an int command code, with a string array of
 * arguments in an order the factory fixes. Request factories such as Dir, CopyFile or DeleteDir
 * use the private two-argument constructor. The Response factories also pass the original request
 * to the base constructor. A receiver reads CommandType to pick the operation and then reads the
 * arguments by position, with non-string values such as flags, error codes and serialized
 * directory data sent as text.
 */
using Weldatix.IO;

namespace Weldatix.Net.Internet.Messages
{
    public class FileCommandMessage : CommandMessage
    {
        /// <summary>
        /// A plain cast of the stored int, so a code with no matching enum member still gives a
        /// value instead of failing.
        /// </summary>
        public FileCommandMessageType CommandType
        {
            get { return (FileCommandMessageType)Cmd; }
        }

        public FileCommandMessage()
        {
        }

        /// <summary>
        /// Private, so outside code can build typed commands only through the static factories
        /// below.
        /// </summary>
        private FileCommandMessage(FileCommandMessageType type, string[] args)
            : base((int)type, args)
        {
        }

        private FileCommandMessage(FileCommandMessage request, FileCommandMessageType type, string[] args)
            : base(request, (int)type, args)
        {
        }

        public static FileCommandMessage Dir(string remotePath, string filter)
        {
            return new FileCommandMessage(FileCommandMessageType.DIR, new string[] { remotePath, filter });
        }

        /// <summary>
        /// Arguments are path, include filter and exclude filter, in that order; the overload below
        /// adds a fourth element.
        /// </summary>
        public static FileCommandMessage DirFullInfo(string remotePath, string filter, string excludeFilter)
        {
            return new FileCommandMessage(FileCommandMessageType.DIR_FullInfo, new string[] { remotePath, filter, excludeFilter });
        }

        public static FileCommandMessage DirFullInfo(string remotePath, string filter, string excludeFilter, bool createDirIfNotExist)
        {
            // The flag is sent as "1" or "0", so true gives {path, filter, exclude, "1"}, and a
            // reader must compare that text, not parse a bool.
            return new FileCommandMessage(FileCommandMessageType.DIR_FullInfo, new string[] { remotePath, filter, excludeFilter, createDirIfNotExist ? "1" : "0"});
        }

        public static FileCommandMessage FileInfo(string filePath, string fileName)
        {
            return new FileCommandMessage(FileCommandMessageType.FileInfo, new string[] { filePath, fileName });
        }

        public static FileCommandMessage Backup(string remotePath)
        {
            return new FileCommandMessage(FileCommandMessageType.Backup, new string[] { remotePath });
        }

        public static FileCommandMessage UpdateVersion(string localPath, string remotePath) 
        {
            return new FileCommandMessage(FileCommandMessageType.UpdateVersion, new string[] { localPath, remotePath });
        }

        /// <summary>
        /// Uses the same command code as the two-path overload and appends three hash strings, so a
        /// receiver can tell the two forms apart only by argument count, 2 or 5.
        /// </summary>
        public static FileCommandMessage UpdateVersion(string localPath, string remotePath, string backupFileHash, string deltaFileHash, string newFileHash)
        {
            return new FileCommandMessage(FileCommandMessageType.UpdateVersion, new string[] { localPath, remotePath, backupFileHash, deltaFileHash, newFileHash });
        }

        /// <summary>
        /// Sent as UpdateVersion2 rather than UpdateVersion, so this three-path form is told apart
        /// by its command code.
        /// </summary>
        public static FileCommandMessage UpdateVersion(string remotOldPath, string remoteNewPath, string remoteDeltaPath)
        {
            return new FileCommandMessage(FileCommandMessageType.UpdateVersion2, new string[] { remotOldPath, remoteNewPath, remoteDeltaPath });
        }

        public static FileCommandMessage DeleteFile(string filePath)
        {
            return new FileCommandMessage(FileCommandMessageType.DeleteFile, new string[] { filePath });
        }

        public static FileCommandMessage SubdirInfo(string path)
        {
            return new FileCommandMessage(FileCommandMessageType.SubdirsInfo, new string[] { path });
        }

        public static FileCommandMessage DirExists(string path)
        {
            return new FileCommandMessage(FileCommandMessageType.DirExists, new string[] { path });
        }

        public static FileCommandMessage CreateDir(string path)
        {
            return new FileCommandMessage(FileCommandMessageType.CreateDir, new string[] { path });
        }

        public static FileCommandMessage CreateDirRecursive(string path)
        {
            return new FileCommandMessage(FileCommandMessageType.CreateDirRecursive, new string[] { path });
        }

        public static FileCommandMessage DeleteDir(string path)
        {
            return new FileCommandMessage(FileCommandMessageType.DeleteDir, new string[] { path });
        }

        public static FileCommandMessage CopyFile(string sourcePath, string destPath)
        {
            return new FileCommandMessage(FileCommandMessageType.CopyFile, new string[] { sourcePath, destPath });
        }
        
        public static FileCommandMessage MoveFile(string sourcePath, string destPath)
        {
            return new FileCommandMessage(FileCommandMessageType.MoveFile, new string[] { sourcePath, destPath });
        }

        /// <summary>
        /// The caller's array is used unchanged, so the caller and the receiver must agree on its
        /// length and on what each element means.
        /// </summary>
        public static FileCommandMessage CustomFileListInfo(string[] args)
        {
            return new FileCommandMessage(FileCommandMessageType.CustomFileListInfo, args);
        }

        public static FileCommandMessage BackupResponse(FileCommandMessage request, string remotePath)
        {
            return new FileCommandMessage(request, FileCommandMessageType.Backup, new string[] { remotePath });
        }

        /// <summary>
        /// DirInfo.Serialize turns the whole listing into one string, which is sent as the only
        /// argument.
        /// </summary>
        public static FileCommandMessage DirFullInfoResponse(FileCommandMessage request, DirInfo dir) 
        {
            return new FileCommandMessage(request, FileCommandMessageType.DIR_FullInfo, new string[] { dir.Serialize()});
        }

        public static FileCommandMessage FileInfoResponse(FileCommandMessage request, DirInfoFile file)
        {
            return new FileCommandMessage(request, FileCommandMessageType.FileInfo, new string[] { file.Serialize() });
        }

        /// <summary>
        /// Both paths are echoed back, followed by the error code as decimal text, so code 0 gives
        /// {local, remote, "0"}.
        /// </summary>
        public static FileCommandMessage UpdateVersionResponse(FileCommandMessage request, string localPath, string remotePath, int errorCode)
        {
            return new FileCommandMessage(request, FileCommandMessageType.UpdateVersion, new string[] { localPath, remotePath, errorCode.ToString() });
        }

        public static FileCommandMessage DeleteFileResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.UpdateVersion, new string[] { });
        }

        public static FileCommandMessage SubdirsInfoResponse(FileCommandMessage request, SubdirsInfo subdirInfo)
        {
            return new FileCommandMessage(request, FileCommandMessageType.UpdateVersion, new string[] { subdirInfo.Serialize() });
        }

        public static FileCommandMessage DirExistRespons(FileCommandMessage request, bool exists)
        {
            // bool.ToString gives "True" or "False", not the "1"/"0" form that DirFullInfo uses
            // for its flag.
            return new FileCommandMessage(request, FileCommandMessageType.DirExists, new string[] { exists.ToString() });
        }

        /// <summary>
        /// The argument array is empty, so the reply holds only its command code and whatever the
        /// base takes from the request.
        /// </summary>
        public static FileCommandMessage CreateDirResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.CreateDir, new string[] { });
        }

        public static FileCommandMessage CreateDirRecursiveResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.CreateDirRecursive, new string[] { });
        }

        public static FileCommandMessage DeleteDirResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.DeleteDir, new string[] { });
        }

        public static FileCommandMessage CopyResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.CopyFile, new string[] { });
        }

        public static FileCommandMessage MoveResponse(FileCommandMessage request)
        {
            return new FileCommandMessage(request, FileCommandMessageType.MoveFile, new string[] { });
        }

        /// <summary>
        /// The fileInfo array becomes the argument list as it is, matching the free layout of
        /// CustomFileListInfo.
        /// </summary>
        public static FileCommandMessage CustomFileListInfoResponse(FileCommandMessage request, string[] fileInfo)
        {
            return new FileCommandMessage(request, FileCommandMessageType.CustomFileListInfo, fileInfo);
        }
    }
}
