/*
 * Declares the states of a file handled by the HTTP cache manager and the manager's callbacks for
 * a ready file, download progress and task end. The two OK states tell a file taken from the cache
 * apart from one just downloaded.
 */
using System;
using System.Security.Cryptography;
using Weldatix.Net.Internet.Server;
using System.Xml.Serialization;

namespace Weldatix.Net.Internet.HTTP
{
    public enum FileState
    {
        Unknown,
        Downloading,
        DownloadingError,
        OKCache,
        OKDownloaded
    }
    public delegate void OnFileReadyHandler(HttpFileCacheManager fileManager, string relativePath, FileState fileState, HttpFileManagerTask task);
    public delegate void OnFileDownloadProgressHandler(HttpFileCacheManager fileManager, string relativePath, Int64 bytesReceived, Int64 totalBytesToReceive);
    public delegate void OnEndHandler(HttpFileCacheManager fileManager, HttpFileManagerTask task);
}
