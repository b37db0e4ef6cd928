/*
 * Describes one download for the HTTP downloader: a target found through a ServerSelector or a
 * fixed host name, a relative path, a destination directory, and lists of progress and end
 * callbacks, each paired with the caller's state object. DownloaderSecureTask adds a request body
 * built from an argument array: a four-byte count, then for each argument a four-byte length
 * followed by its CompactBinaryFormatter bytes. When a password is given, an MD5 digest of that
 * body plus the password goes in front of it. MyWebClient is a WebClient whose requests get a 1000
 * ms timeout.
 */
using System.Collections.Generic;
using System.Net;
using System.IO;
using Weldatix.Text;
using System.Security.Cryptography;
using System;
using System.Text;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Net.Internet.HTTP
{
    /// <summary>
    /// Which constructor is used decides whether serverSelector or hostName is set; the other stays
    /// null. The handler properties return the same List instances the task holds, not copies.
    /// </summary>
    class DownloaderTask
    {
        #region ServerSelector
        private ServerSelector serverSelector;
        public ServerSelector ServerSelector
        {
            get
            {
                return serverSelector;
            }
        }
        #endregion

        #region hostName
        private string hostName;
        public string HostName
        {
            get
            {
                return hostName;
            }
        }
        #endregion

        #region relativePath
        private string relativePath;
        public string RelativePath
        {
            get
            {
                return relativePath;
            }
        }
        #endregion

        #region destDir
        private string destDir;
        public string DestDir
        {
            get
            {
                return destDir;
            }
        }
        #endregion

        #region endHandlers
        List<EndHandler> endHandlers;
        internal List<EndHandler> EndHandlers
        {
            get
            {
                return endHandlers;
            }
        }
        #endregion

        #region progressHandler
        List<ProgressHandler> progressHandlers;
        internal List<ProgressHandler> ProgressHandlers
        {
            get
            {
                return progressHandlers;
            }
        }
        #endregion

        /// <summary>
        /// The end handler is added even when OnEnd is null, while a null OnProgress adds no
        /// progress handler, so EndHandlers always starts with one entry and ProgressHandlers with
        /// zero or one.
        /// </summary>
        public DownloaderTask(ServerSelector serverSelector, string relativePath, string destDir, HttpAsyncProgressCallback OnProgress, HttpAsyncResultCallback OnEnd, object state)
        {
            this.serverSelector = serverSelector;
            this.relativePath = relativePath;
            this.destDir = destDir;

            progressHandlers = new List<ProgressHandler>();
            if (OnProgress != null)
                progressHandlers.Add(new ProgressHandler(OnProgress, state));
            endHandlers = new List<EndHandler>();
            endHandlers.Add(new EndHandler(OnEnd, state));
        }
        public DownloaderTask(string hostName, string relativePath, string destDir, HttpAsyncProgressCallback OnProgress, HttpAsyncResultCallback OnEnd, object state)
        {
            this.hostName = hostName;
            this.relativePath = relativePath;
            this.destDir = destDir;

            progressHandlers = new List<ProgressHandler>();
            if (OnProgress != null)
                progressHandlers.Add(new ProgressHandler(OnProgress, state));
            endHandlers = new List<EndHandler>();
            endHandlers.Add(new EndHandler(OnEnd, state));
        }
    }

    /// <summary>
    /// In this subclass the base RelativePath holds the destination file name, while
    /// HandlerRelativePath holds the remote path the request goes to.
    /// </summary>
    class DownloaderSecureTask: DownloaderTask
    {
        private object[] args;
        public object[] Args
        {
            get
            {
                return args;
            }
        }

        private string handlerRelativePath;
        public string HandlerRelativePath
        {
            get
            {
                return handlerRelativePath;
            }
        }

        private byte[] requestData;
        public byte[] RequestData
        {
            get
            {
                return requestData;
            }
        }

        private string password;
        
        /// <summary>
        /// Order matters: args must be serialized into requestData and password assigned before
        /// AddHash runs, because GetHash reads both.
        /// </summary>
        public DownloaderSecureTask(ServerSelector serverSelector, string handlerRelativePath, object[] args, string destDir, string destFileName, string password, HttpAsyncProgressCallback OnProgress, HttpAsyncResultCallback OnEnd, object state)
            :
            base(serverSelector, destFileName, destDir, OnProgress, OnEnd, state)
        {
            this.args = args;
            requestData = ArgsToBytes(args);
            this.handlerRelativePath = handlerRelativePath;
            this.password = password;

            AddHash();
        }        
        
        public DownloaderSecureTask(string hostName, string relativePath, object[] args, string destDir, string destFileName, string password, HttpAsyncProgressCallback OnProgress, HttpAsyncResultCallback OnEnd, object state)
            :
            base(hostName, destFileName, destDir, OnProgress, OnEnd, state)
        {
            this.args = args;
            requestData = ArgsToBytes(args);
            this.handlerRelativePath = relativePath;
            this.password = password;
            AddHash();
        }

        /// <summary>
        /// Example: two arguments that serialize to 3 and 5 bytes give 4 + (4 + 3) + (4 + 5) = 20
        /// bytes. For each length, only the first four bytes returned by ConvertToBytesInt32 are
        /// copied. A null args array throws at args.Length.
        /// </summary>
        private byte[] ArgsToBytes(object[] args)
        {
            List<byte> requestData = new List<byte>();
            byte[] blength = ByteUtils.ConvertToBytesInt32(args.Length);
            requestData.Add(blength[0]);
            requestData.Add(blength[1]);
            requestData.Add(blength[2]);
            requestData.Add(blength[3]);

            for (int i = 0; i < args.Length; i++)
            {
                byte[] data = Weldatix.Net.Internet.Serialization.Formatters.CompactBinaryFormatter.ToByteBuffer(args[i]);
                blength = ByteUtils.ConvertToBytesInt32(data.Length);
                requestData.Add(blength[0]);
                requestData.Add(blength[1]);
                requestData.Add(blength[2]);
                requestData.Add(blength[3]);
                for (int n = 0; n < data.Length; n++)
                    requestData.Add(data[n]);
            }
            return requestData.ToArray();
        }
        
        /// <summary>
        /// With a null password the body is left as it is; otherwise the 16-byte MD5 digest goes in
        /// front, so the 20-byte body above becomes 36 bytes. A second call would add another
        /// digest, computed over the body that already has one.
        /// </summary>
        protected void AddHash()
        {
            if (password != null)
            {
                byte[] hash = GetHash();
                byte[] tmp = new byte[requestData.Length + hash.Length];
                hash.CopyTo(tmp, 0);
                requestData.CopyTo(tmp, hash.Length);

                requestData = tmp;
            }
        }

        /// <summary>
        /// The digest covers the current requestData followed by the UTF-8 bytes of the password;
        /// the password bytes are hashed but not added to the body.
        /// </summary>
        private byte[] GetHash()
        {
            byte[] tempBytes = Encoding.UTF8.GetBytes(password);
            byte[] tempPlusKeyBytes = new byte[requestData.Length + tempBytes.Length];

            requestData.CopyTo(tempPlusKeyBytes, 0);
            tempBytes.CopyTo(tempPlusKeyBytes, requestData.Length);

            MD5 md5 = MD5.Create();

            return (md5.ComputeHash(tempPlusKeyBytes));
        }

    }

    /// <summary>
    /// Pairs an end callback with the state object given along with it; neither can be changed
    /// after construction.
    /// </summary>
    class EndHandler
    {
        private HttpAsyncResultCallback _OnEnd;
        public HttpAsyncResultCallback OnEnd
        {
            get
            {
                return _OnEnd;
            }
        }

        private object state;
        public object State
        {
            get
            {
                return state;
            }
        }

        public EndHandler(HttpAsyncResultCallback OnEnd, object state)
        {
            _OnEnd = OnEnd;
            this.state = state;
        }
    }

    class MyWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            // WebRequest.Timeout is in milliseconds, so every request this client creates gets a
            // one-second limit.
            w.Timeout = 1000;
            return w;
        }
    }

    /// <summary>
    /// Same pairing as EndHandler, but for progress callbacks.
    /// </summary>
    class ProgressHandler
    {
        private HttpAsyncProgressCallback _OnProgress;
        public HttpAsyncProgressCallback OnProgress
        {
            get
            {
                return _OnProgress;
            }
        }

        private object state;
        public object State
        {
            get
            {
                return state;
            }
        }
        public ProgressHandler(HttpAsyncProgressCallback OnProgress, object state)
        {
            _OnProgress = OnProgress;
            this.state = state;
        }
    }
}
