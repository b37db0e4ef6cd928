using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Weldatix.Text;
using Weldatix.Net.Internet.Serialization.Formatters;

namespace Weldatix.Net.Internet.HTTP
{
    /// <summary>
    /// Stato di una query HTTP POST (HttpQueryClient): server, tentativi, dati da inviare e
    /// richiesta/risposta in corso. Con una password i dati sono preceduti da MD5(dati + password).
    /// </summary>
    public abstract class HttpQueryRequestState
    {
        private static int lastId = 0;

        private int id;
        private ServerSelector serverSelector;
        private string hostName;
        private IPAddress currentIp;
        private int timeOut;
        private int maxErrorNumber;
        private int errorNumber = 0;
        private string relativePath;
        private byte[] requestData;
        protected object state;

        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream ResponseStream;

        public int Id { get { return id; } }
        public string IdString { get { return "[" + id + "] "; } }
        public int ErrorNumber { get { return errorNumber; } set { errorNumber = value; } }
        public int MaxErrorNumber { get { return maxErrorNumber; } }
        public int TimeOut { get { return timeOut; } }
        public string RelativePath { get { return relativePath; } }
        public byte[] RequestData { get { return requestData; } }

        protected HttpQueryRequestState(ServerSelector serverSelector, string hostName, int timeOut, int maxErrorNumber, string relativePath, byte[] data, string password, object state)
        {
            id = Interlocked.Increment(ref lastId);
            this.serverSelector = serverSelector;
            this.hostName = hostName;
            this.timeOut = timeOut;
            this.maxErrorNumber = maxErrorNumber;
            this.relativePath = relativePath;
            this.state = state;
            requestData = data;
            if (password != null)
            {
                byte[] pwd = Encoding.UTF8.GetBytes(password);
                byte[] tmp = new byte[data.Length + pwd.Length];
                data.CopyTo(tmp, 0);
                pwd.CopyTo(tmp, data.Length);
                byte[] hash = MD5.Create().ComputeHash(tmp);
                requestData = new byte[hash.Length + data.Length];
                hash.CopyTo(requestData, 0);
                data.CopyTo(requestData, hash.Length);
            }
        }

        /// <summary>Host (ed eventuale porta) a cui mandare la richiesta.</summary>
        public string GetIp()
        {
            if (serverSelector == null) return hostName;
            currentIp = serverSelector.BestServer;
            return currentIp.ToString();
        }

        public void ReportIpError()
        {
            if (serverSelector != null && currentIp != null) serverSelector.ReportServerError(currentIp);
        }

        public abstract void ReportError(string error);

        public abstract void SendResult();
    }

    public class HttpObjectQueryRequestState : HttpQueryRequestState
    {
        private HttpObjectQueryCallback callback;

        public HttpObjectQueryRequestState(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string relativePath, object[] args, string password, HttpObjectQueryCallback callback, object state)
            : base(serverSelector, null, timeOut, maxErrorNumber, relativePath, ArgsToBytes(args), password, state)
        {
            this.callback = callback;
        }

        public HttpObjectQueryRequestState(string hostName, int timeOut, int maxErrorNumber, string relativePath, object[] args, string password, HttpObjectQueryCallback callback, object state)
            : base(null, hostName, timeOut, maxErrorNumber, relativePath, ArgsToBytes(args), password, state)
        {
            this.callback = callback;
        }

        /// <summary>Numero di argomenti, poi per ciascuno lunghezza e valore serializzato.</summary>
        private static byte[] ArgsToBytes(object[] args)
        {
            if (args == null) args = new object[0];
            List<byte> data = new List<byte>(ByteUtils.ConvertToBytesInt32(args.Length));
            foreach (object arg in args)
            {
                byte[] buf = CompactBinaryFormatter.ToByteBuffer(arg);
                data.AddRange(ByteUtils.ConvertToBytesInt32(buf.Length));
                data.AddRange(buf);
            }
            return data.ToArray();
        }

        public override void ReportError(string error)
        {
            if (callback != null) callback(null, state, this, true);
        }

        public override void SendResult()
        {
            MemoryStream ms = new MemoryStream();
            ResponseStream.CopyTo(ms);
            object result = ms.Length > 0 ? CompactBinaryFormatter.FromByteBuffer(ms.ToArray()) : null;
            if (callback != null) callback(result, state, this, false);
        }
    }

    public class HttpBinaryQueryRequestState : HttpQueryRequestState
    {
        private HttpBinaryQueryCallback callback;

        public HttpBinaryQueryRequestState(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string relativePath, byte[] args, string password, HttpBinaryQueryCallback callback, object state)
            : base(serverSelector, null, timeOut, maxErrorNumber, relativePath, args, password, state)
        {
            this.callback = callback;
        }

        public HttpBinaryQueryRequestState(string hostName, int timeOut, int maxErrorNumber, string relativePath, byte[] args, string password, HttpBinaryQueryCallback callback, object state)
            : base(null, hostName, timeOut, maxErrorNumber, relativePath, args, password, state)
        {
            this.callback = callback;
        }

        public override void ReportError(string error)
        {
            if (callback != null) callback(null, state, this, true);
        }

        public override void SendResult()
        {
            if (callback != null) callback(ResponseStream, state, this, false);
        }
    }
}
