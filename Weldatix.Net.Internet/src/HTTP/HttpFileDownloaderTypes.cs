/*
 * Declares the downloader's completion and progress callbacks, the result callbacks for binary
 * (Stream) and object HTTP queries, and an internal interface for sending remote calls. Each
 * callback signature carries a state object next to its result.
 */
using System;
using System.IO;
using log4net;
using System.Security.Cryptography;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Serialization;

namespace Weldatix.Net.Internet.HTTP
{
    public delegate void HttpAsyncResultCallback(HttpFileDownloader downloader, string relativePath, object state, bool error);
    public delegate void HttpAsyncProgressCallback(HttpFileDownloader downloader, string relativePath, object state, Int64 bytesReceived, Int64 totalBytesToReceive);
    public delegate void HttpBinaryQueryCallback(Stream result, object state, HttpBinaryQueryRequestState queryState, bool error);
    public delegate void HttpObjectQueryCallback(object result, object state, HttpObjectQueryRequestState queryState, bool error);

    /// <summary>
    /// Two remote call forms: by URI, method name and object arguments with an object result, or by
    /// relative path with raw bytes and a Stream result; both return an int.
    /// </summary>
    internal interface HttpQueryInterface
    {
        int SendRemoteCall(string uri, string method, object[] args, HttpObjectQueryCallback returnHandler, object state);
        int SendRemoteCall(string relativePath, byte[] args, HttpBinaryQueryCallback returnHandler, object state);
    }
}
