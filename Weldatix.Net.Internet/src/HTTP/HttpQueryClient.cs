/*
 * Sends POST requests with a binary body to a server, reached either by a fixed host name or
 * through a ServerSelector, and retries failed attempts up to a limit. Each call wraps its data in
 * an HttpObjectQueryRequestState or HttpBinaryQueryRequestState and returns that state's Id right
 * away. From there the work runs asynchronously: SendRequest, then OnSendRequest, which writes the
 * body, then OnGetResponse, which passes the response stream to SendResult. A failure at any stage
 * adds to the state's ErrorNumber and starts again from SendRequest; once MaxErrorNumber is
 * reached, ReportError is called.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Net.Internet.HTTP
{
	public class HttpQueryClient : HttpQueryInterface
    {
		static log4net.ILog log = log4net.LogManager.GetLogger("HttpQueryClient");

        #region Proxy
        /// <summary>
        /// Static, so one proxy setting covers requests from every instance and every static call;
        /// when it is null, requests are created directly with WebRequest.Create.
        /// </summary>
        private static ProxyAccount proxy = null;
        public static ProxyAccount Proxy
        {
            get
            {
                return proxy;
            }
            set
            {
                proxy = value;
            }
        }
        #endregion

        private string hostName;
        private int timeOut;
        private int maxErrorNumber;
        /// <summary>
        /// Instances only store connection settings; the instance SendRemoteCall overloads pass
        /// them on to the static ones. A null password is passed along unchanged.
        /// </summary>
        public HttpQueryClient(ServerSelector serverSelector, int timeOut, int maxErrorNumber)
            : this(serverSelector, timeOut, maxErrorNumber, null)
        { }

        private ServerSelector serverSelector = null;
        private string password = null;
        public HttpQueryClient(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string password)
        {
            this.serverSelector = serverSelector;
            this.timeOut = timeOut;
            this.maxErrorNumber = maxErrorNumber;
            this.password = password;
        }
        public HttpQueryClient(string hostName, int timeOut, int maxErrorNumber)
            : this(hostName, timeOut, maxErrorNumber, null)
        {
        }

        public HttpQueryClient(string hostName, int timeOut, int maxErrorNumber, string password)
        {
            this.hostName = hostName;
            this.timeOut = timeOut;
            this.maxErrorNumber = maxErrorNumber;
            this.password = password;
        }
        
        /// <summary>
        /// When serverSelector is set it is used, and hostName is ignored.
        /// </summary>
        public int SendRemoteCall(string uri, string method, object[] args, HttpObjectQueryCallback returnHandler, object state)
        {
            if (serverSelector != null)
                return SendRemoteCall(serverSelector, timeOut, maxErrorNumber, uri, method, args, password, returnHandler, state);
            else
                return SendRemoteCall(hostName, timeOut, maxErrorNumber, uri, method, args, password, returnHandler, state);
        }

        public int SendRemoteCall(string relativePath, byte[] args, HttpBinaryQueryCallback returnHandler, object state)
        {
            if (serverSelector != null)
                return SendRemoteCall(serverSelector, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
            else
                return SendRemoteCall(hostName, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
        }

        /// <summary>
        /// The object call targets uri + "/" + method + ".ashx", so uri "api" and method "GetUser"
        /// give "api/GetUser.ashx". The Id is returned before any response arrives.
        /// </summary>
        public static int SendRemoteCall(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string uri, string method, object[] args, string password, HttpObjectQueryCallback returnHandler, object state)
        {
            string relativePath = uri + "/" + method + ".ashx";
            HttpQueryRequestState queryState = new HttpObjectQueryRequestState(serverSelector, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
            SendRequest(queryState);
            return queryState.Id;
        }

        public static int SendRemoteCall(ServerSelector serverSelector, int timeOut, int maxErrorNumber, string relativePath, byte[] args, string password, HttpBinaryQueryCallback returnHandler, object state)
        {
            HttpQueryRequestState queryState = new HttpBinaryQueryRequestState(serverSelector, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
            SendRequest(queryState);
            return queryState.Id;
        }

        public static int SendRemoteCall(string hostName, int timeOut, int maxErrorNumber, string uri, string method, object[] args, string password, HttpObjectQueryCallback returnHandler, object state)
        {
            string relativePath = uri + "/" + method + ".ashx";
            HttpQueryRequestState queryState = new HttpObjectQueryRequestState(hostName, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
            SendRequest(queryState);           
            return queryState.Id;
        }

        public static int SendRemoteCall(string hostName, int timeOut, int maxErrorNumber, string relativePath, byte[] args, string password, HttpBinaryQueryCallback returnHandler, object state)
        {
            HttpQueryRequestState queryState = new HttpBinaryQueryRequestState(hostName, timeOut, maxErrorNumber, relativePath, args, password, returnHandler, state);
            SendRequest(queryState);
            return queryState.Id;
        }

        /// <summary>
        /// GetIp is called again on each pass, so the URL reflects whatever address the state
        /// returns after ReportIpError. The loop only repeats when creating or starting the request
        /// throws; after BeginGetRequestStream it breaks, and later failures retry from the
        /// callbacks. With MaxErrorNumber 3, the first and second failures retry and the third
        /// calls ReportError. If MaxErrorNumber is zero or less, nothing is sent and no error is
        /// reported here.
        /// </summary>
        private static void SendRequest(HttpQueryRequestState queryState)
        {
            while (queryState.ErrorNumber < queryState.MaxErrorNumber)
            {
                try
                {
                    HttpWebRequest request;
                    if (proxy != null)
                        request = (HttpWebRequest)proxy.GetWebRequest("http://" + queryState.GetIp() + "/" + queryState.RelativePath);
                    else request = (HttpWebRequest)WebRequest.Create("http://" + queryState.GetIp() + "/" + queryState.RelativePath);
                    queryState.Request = request;
                    request.Method = "POST";
                    // ContentLength has to be set before the request stream is requested, because
                    // HttpWebRequest expects exactly that many body bytes to be written.
                    request.ContentLength = queryState.RequestData.Length;
                    request.ContentType = "application/octet-stream";
                    log.Info(queryState.IdString + "Sending request: " + request.Address);
                    request.BeginGetRequestStream(new AsyncCallback(OnSendRequest), queryState);
                    break;
                }
                catch (Exception exc)
                {
                    log.Error(queryState.IdString + exc.ToString());
                    queryState.ErrorNumber++;
                    // Only a WebException is reported against the current address; any other
                    // exception just counts as one attempt.
                    if (exc is WebException)
                        queryState.ReportIpError();
                    if (queryState.ErrorNumber >= queryState.MaxErrorNumber)
                    {
                        log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Exiting...");
                        queryState.ReportError(exc.Message);
                    }
                    else
                    {
                        log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Retrying...");
                    }
                }
            }
        }

        /// <summary>
        /// The TimeOut wait is registered only after the body is written, so it limits the wait for
        /// the response, not the upload. A retry calls SendRequest from this callback thread,
        /// starting a new request with the same state and the same error count.
        /// </summary>
        static void OnSendRequest(IAsyncResult asyncRequest)
        {
            HttpQueryRequestState queryState = (HttpQueryRequestState)asyncRequest.AsyncState;
            try
            {
                using (Stream st = queryState.Request.EndGetRequestStream(asyncRequest))
                {

                    if (st == null)
                        log.Error("st is null");
                    if (queryState == null)
                        log.Error("quertyState is null");
                    if (queryState.RequestData == null)
                        log.Error("queryState.RequestData is null");
                    
                    st.Write(queryState.RequestData, 0, queryState.RequestData.Length);
                }

                //Send QueryTask to Server
                IAsyncResult asynchronousResult = (IAsyncResult)queryState.Request.BeginGetResponse(new AsyncCallback(OnGetResponse), queryState);
                // executeOnlyOnce is true, so TimeoutCallback runs once: when the response
                // completes, or when TimeOut milliseconds pass first.
                ThreadPool.RegisterWaitForSingleObject(asynchronousResult.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), queryState, queryState.TimeOut, true);
            }
            catch (Exception exc)
            {
                log.Error(queryState.IdString + exc.ToString());
                queryState.ErrorNumber++;
                if (exc is WebException)
                    queryState.ReportIpError();
                if (queryState.ErrorNumber >= queryState.MaxErrorNumber)
                {
                    log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Exiting...");
                    queryState.ReportError(exc.Message);
                }
                else
                {
                    log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Retrying...");
                    SendRequest(queryState);
                }
            }
        }

        /// <summary>
        /// SendResult reads ResponseStream before both the stream and the response are closed.
        /// </summary>
        static void OnGetResponse(IAsyncResult asynchronousResult)
        {
            HttpQueryRequestState queryState = (HttpQueryRequestState)asynchronousResult.AsyncState;

            try
            {
                // State of request is asynchronous
                queryState.Response = (HttpWebResponse)queryState.Request.EndGetResponse(asynchronousResult);

                queryState.ResponseStream = queryState.Response.GetResponseStream();
                
                queryState.SendResult();

                queryState.ResponseStream.Close();
                queryState.Response.Close();
            }
            catch (Exception exc)
            {
                log.Error(queryState.IdString + exc.ToString());
                queryState.ErrorNumber++;

                // A request aborted by TimeoutCallback arrives here as a WebException from
                // EndGetResponse, so it counts as an attempt and may be retried.
                if (exc is WebException)
                {
                    queryState.ReportIpError();
                    // This logs the server's error body when there is one. e.Response can be null,
                    // for example after an abort or a failed connection; the exception that causes
                    // is only logged, so the retry logic below still runs.
                    try
                    {
                        WebException e = (WebException)exc;
                        using (Stream responseStream = e.Response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                log.Error(reader.ReadToEnd());
                            }
                        }
                    }
                    catch (Exception _exc) { log.Error(_exc.ToString()); }
                }

                if (queryState.ErrorNumber >= queryState.MaxErrorNumber)
                {
                    log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Exiting...");
                    queryState.ReportError(exc.Message);
                }
                else
                {
                    log.Info(queryState.IdString + queryState.ErrorNumber + "/" + queryState.MaxErrorNumber + " attempt. Retrying...");
                    SendRequest(queryState);
                }
            }
        }

        /// <summary>
        /// timedOut is false when the response finished in time, and then nothing is done. Abort
        /// makes the pending EndGetResponse in OnGetResponse throw, which leads into the normal
        /// retry path.
        /// </summary>
        static private void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                HttpQueryRequestState result = state as HttpQueryRequestState;
                log.Error(result.IdString + "Time out. Aborting request...");
                if (result.Request != null)
                {
                    result.Request.Abort();
                }
            }
        }
    }
}
