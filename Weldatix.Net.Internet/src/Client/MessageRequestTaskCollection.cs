/*
 * Runs each MessageRequest on its own thread over a MessageConnection, sharing a static pool of
 * five connection slots among all tasks, though file transfer requests never claim a slot. Run
 * either reuses a still-connected pooled connection and processes the request at once, or opens a
 * new socket (direct or through a SOCKS proxy), waits for sync, sends a ServerRequest, and then
 * blocks on the task's monitor until Close pulses it. Connection events then drive the request:
 * ServerReady starts processing, a login request is answered with credentials, and error or final
 * messages set the request state and close the connection. The collection starts tasks and drops
 * each one when its request reaches a final state. Its Tick throttles the closing of idle pooled
 * connections and checks each task for a timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client
{
    /// <summary>
    /// One request executed on a dedicated thread; Start must be called once after construction,
    /// and Close is what lets the thread finish.
    /// </summary>
    public class MessageRequestTask
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageRequestTask");

        /// <summary>
        /// The pool is three parallel arrays indexed by slot id; a slot is claimed by setting
        /// connectionInUse under the connectionPool lock.
        /// </summary>
        private static int poolRange = 5;
        private static MessageConnection[] connectionPool = new MessageConnection[poolRange];
        private static bool[] connectionInUse = new bool[poolRange];
        /// <summary>
        /// Time each slot was last released; CloseNotUsedConnections closes a free slot's
        /// connection 30 seconds after this.
        /// </summary>
        private static DateTime[] connectionUseTime = new DateTime[poolRange];
        private static readonly int maxSendAttempt = 3;
        /// <summary>
        /// Throttles CloseNotUsedConnections so the pool is scanned at most once every 5 seconds
        /// across all tasks.
        /// </summary>
        private static DateTime lastCheckTime = DateTime.Now;

        private SmartTcpClient client;

        private MessageConnection conn;
        private string ip;
        private int port;

        private MessageRequest request;
        public MessageRequest Request
        { get { return request; } }

        private System.Threading.Thread thread;
        /// <summary>
        /// Seconds allowed since request.LastActionTime before Tick aborts the request; with 180,
        /// an action 200 s ago triggers the timeout.
        /// </summary>
        private int requestTimeout = 180;
        /// <summary>
        /// Pool slot held by this task, or -1 when none was claimed (file transfer or all five
        /// slots busy); conn_MessageReceived also uses it to decide whether to close after a reply.
        /// </summary>
        private int connectionId = -1;
        private int sendAttempt = 0;
        private int receiveTimeout = 20000;
        private bool ancora = true;
        /// <summary>
        /// Set by Close; Run skips its wait when it is already true, and the message handlers
        /// ignore traffic once it is set.
        /// </summary>
        private bool closed = false;
        /// <summary>
        /// Keeps a Tick call from running its body again while an earlier call on this task is
        /// still inside it.
        /// </summary>
        private bool ticking = false;

        public MessageRequestTask(MessageRequest request)
        {
            this.request = request;
            // The back-link lets the collection's request_StateChanged find the task that owns a
            // finished request.
            request.assignedTask = this;
            thread = new System.Threading.Thread(Run);
            thread.Name = "[" + thread.ManagedThreadId + "]" + "MessageRequestTask";

        }

        /// <summary>
        /// Resets closed so a Close from an earlier run does not skip the wait; a second call fails
        /// because a thread can only be started once.
        /// </summary>
        public void Start(string ip, int port)
        {
            closed = false;
            this.ip = ip;
            this.port = port;
            thread.Start();
        }

        private void Run()
        {
            try
            {
                // Claims the first free slot; if all five are busy, connectionId stays -1 and a
                // fresh unpooled connection is opened below.
                if (!(request is MessageRequestFileTransfert))
                    lock(connectionPool)
                        for (int i = 0; i < poolRange; i++)
                            if (connectionInUse[i] == false)
                            {
                                connectionId = i;
                                connectionInUse[i] = true;
                                // The slot may hold null (never filled or closed as idle), which
                                // falls into the new-connection branch.
                                conn = connectionPool[i];
                                log.Debug("using connection: " + connectionId);
                                break;
                            }                
                // A pooled connection that is no longer Connected is discarded; the new one
                // replaces it in the same slot further down.
                if (conn != null && conn.State != MessageConnectionState.Connected)
                    conn = null;
               

                if (conn == null)
                {
                    log.Debug("---> Attempt to connect " + ip);
                    // A null or empty address ends the thread without setting any request state or
                    // error.
                    if (ip == null)
                        return;
                    if (ip.Length == 0)
                        return;

                    bool validConnection = false;
                    // Up to three tries, but only a failed WaitSync causes another try; an
                    // exception from Connect or the proxy goes straight to the catch blocks.
                    for (int att = 0; att < 3; att++)
                    {
                        closed = false;
                        if (!request.Context.ProxyAccount.Enable)
                        {
                            client = new SmartTcpClient();
                            client.ReceiveTimeout = receiveTimeout;
                            // Linger is disabled so closing the socket does not block waiting for
                            // unsent data.
                            System.Net.Sockets.LingerOption lingerState = new System.Net.Sockets.LingerOption(false, 0);
                            client.LingerState = lingerState;
                            client.NoDelay = true;
                            client.Connect(ip, port);
                            log.Debug(">--- Connected " + ip);
                            NetConnection nsocket = new Weldatix.Net.Internet.NetConnection(client.Socket);
                            conn = new Weldatix.Net.Internet.MessageConnection(nsocket);
                        }
                        else
                        {
                            System.Net.Sockets.Socket socket = null;
                            // The proxy helpers return an already tunnelled socket to ip:port;
                            // ports are narrowed to ushort, so values above 65535 wrap.
                            switch (request.Context.ProxyAccount.Type)
                            {
                                case Net.Internet.Client.Proxy.ProxyTypes.Socks4:
                                    socket = Net.Internet.Client.Proxy.Socks4Proxy.ConnectToSocks4Proxy(
                                        request.Context.ProxyAccount.Host, (ushort)request.Context.ProxyAccount.Port,
                                        ip, (ushort)port,
                                        request.Context.ProxyAccount.User, request.Context.ProxyAccount.Password
                                        );
                                    break;
                                case Net.Internet.Client.Proxy.ProxyTypes.Socks4a:
                                    socket = Net.Internet.Client.Proxy.Socks4aProxy.ConnectToSocks4aProxy(
                                        request.Context.ProxyAccount.Host, (ushort)request.Context.ProxyAccount.Port,
                                        ip, (ushort)port,
                                        request.Context.ProxyAccount.User, request.Context.ProxyAccount.Password
                                        );
                                    break;
                                case Net.Internet.Client.Proxy.ProxyTypes.Socks5:
                                    socket = Net.Internet.Client.Proxy.Socks5Proxy.ConnectToSocks5Proxy(
                                        request.Context.ProxyAccount.Host, (ushort)request.Context.ProxyAccount.Port,
                                        ip, (ushort)port,
                                        request.Context.ProxyAccount.User, request.Context.ProxyAccount.Password
                                        );
                                    break;
                                default:
                                    throw new Exception("Proxy type not supported: " + request.Context.ProxyAccount.Type);
                            }
                            NetConnection nsocket = new Weldatix.Net.Internet.NetConnection(socket);
                            conn = new Weldatix.Net.Internet.MessageConnection(nsocket);
                        }
                        conn.MessageReceived += conn_MessageReceived;
                        conn.MessageSended += conn_MessageSended;
                        conn.StateChanged += conn_StateChanged;
                        // WaitSync decides whether the peer is usable; a failed connection is
                        // closed and a new one is built on the next try.
                        validConnection = (conn.Connection as Weldatix.Net.Internet.NetConnection).WaitSync(true);
                        if (!validConnection)
                        {
                            log.Warn(ip + ":" + port + " bad connection type " + (att + 1) + "/3");
                            (conn.Connection as NetConnection).Close();
                        }
                        else
                            break;
                    }
                    #region Exceptions/Error control
                    // After three failed syncs the request fails and any claimed slot is released
                    // for other tasks.
                    if (!validConnection)
                    {
                        closed = true;
                        log.Error(ip + ":" + port + " bad connection type ");
                        request.SetError(ErrorMessageType.Generic, ip + ":" + port + " bad connection type ");
                        request.State = MessageRequestState.Error;
                        if (connectionId != -1)
                        {
                            connectionInUse[connectionId] = false;
                            connectionUseTime[connectionId] = DateTime.Now;
                            connectionId = -1;
                        }
                        return;

                    }
#endregion
                    // The request is not processed yet; conn_MessageReceived calls Process once
                    // the server answers ServerReady.
                    request.State = MessageRequestState.WaitForServer;
                    // closed may already be true here if the connection dropped during setup and
                    // conn_StateChanged called Close; then nothing is sent and the wait below is
                    // skipped.
                    if (!closed)
                    {
                        // Only connections opened for a claimed slot are kept in the pool for
                        // later tasks; unpooled ones are not stored.
                        if(connectionId!=-1)
                            lock(connectionPool)
                                connectionPool[connectionId] = conn;
                        conn.Send(new SystemMessage(request.Context.ContextGUID, SystemMessageType.ServerRequest));
                    }
                }
                else
                {
                    // A reused connection has already done its handshake, so the request goes
                    // straight to WaitForResponse and Process.
                    conn.MessageReceived += conn_MessageReceived;
                    conn.MessageSended += conn_MessageSended;
                    conn.StateChanged += conn_StateChanged;
                    request.State = MessageRequestState.WaitForResponse;
                    request.Process(conn);
                }
                // Checking closed while holding the lock that Close needs for Pulse means a Close
                // before the check skips the wait and a Close after it wakes the wait, so no pulse
                // is lost.
                lock (this)
                    if (!closed)
                        System.Threading.Monitor.Wait(this);
                // Releasing the slot leaves the connection open in the pool for reuse until
                // CloseNotUsedConnections or DisposeConnectionPool closes it.
                if (connectionId != -1)
                {
                    connectionInUse[connectionId] = false;
                    connectionUseTime[connectionId] = DateTime.Now;
                }
            }
            catch (System.Net.Sockets.SocketException s)
            {
                log.Error("Request Task Client: " + s.ToString());
                if (connectionId != -1)
                {
                    connectionInUse[connectionId] = false;
                    connectionUseTime[connectionId] = DateTime.Now;
                }
                request.SetError(ErrorMessageType.Generic, "Cannot connect to the Cloud (" + ip + ":" + port + ")");
                // Socket failures are reported as LoginTimeout and also raise the context's
                // timeout event, unlike the other failures.
                request.State = MessageRequestState.LoginTimeout;
                request.Context.FireMessageTimeout(request);
            }
            catch (Proxy.ConnectionException s)
            {
                log.Error("Request Task Client, Proxy error: " + s.ToString());
                if (connectionId != -1)
                {
                    connectionInUse[connectionId] = false;
                    connectionUseTime[connectionId] = DateTime.Now;
                }
                // Proxy failures are reported as a network error with the proxy's message, without
                // the timeout event.
                request.SetError(ErrorMessageType.Network, "Proxy Error: " + s.Message);
                request.State = MessageRequestState.Error;
            }
            catch (Exception ex)
            {
                log.Error("Request Task Client: " + ex.ToString());
                if (connectionId != -1)
                {
                    connectionInUse[connectionId] = false;
                    connectionUseTime[connectionId] = DateTime.Now;
                }
                request.SetError(ErrorMessageType.Generic, ex.ToString());
                request.State = MessageRequestState.Error;
            }
        }

        /// <summary>
        /// Method to be called by external, to be sure that the other tasks can exit.
        /// The parent will call this in loop.
        /// </summary>
        public void Tick()
        {
            // A re-entrant call does nothing.
            if (ticking)
            { 
            }
            else
            {
                try
                {
                    ticking = true;
                    // Example: with requestTimeout 180, a LastActionTime 181 s ago enters this
                    // branch and 179 s ago does not.
                    if (DateTime.Now.Subtract(request.LastActionTime).TotalSeconds > requestTimeout)
                    {
                        log.Debug("Connection Timeout. Conn state: " + (conn != null ? conn.State.ToString() : "null"));
                        // When Abort returns false no error is set and only ActionDone is called
                        // on the request.
                        if (request.Abort())
                        {
                            request.SetError(ErrorMessageType.Network, "Timeout");
                            request.State = MessageRequestState.RequestTimeout;
                            if (conn != null)
                                conn.Close();
                            request.Context.FireMessageTimeout(request);
                        }
                        else
                            request.ActionDone();
                    }
                }
                finally
                {
                    ticking = false;
                }
            }
        }

        /// <summary>
        /// Closes free pooled connections idle for more than 30 seconds; example: a slot released
        /// at t is closed by the first scan after t+30 s.
        /// </summary>
        public static void CloseNotUsedConnections()
        {
            // close
            if (lastCheckTime + TimeSpan.FromSeconds(5) < DateTime.Now)
            {
                lock (connectionPool)
                    for (int i = 0; i < poolRange; i++)
                    {
                        // Each slot has its own try so one failing Close does not stop the rest of
                        // the scan.
                        try
                        {
                            if (connectionPool[i] != null && !connectionInUse[i] && connectionUseTime[i] + TimeSpan.FromSeconds(30) < DateTime.Now)
                            {
                                connectionPool[i].Close();
                                connectionPool[i] = null;
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());
                        }
                    }
                lastCheckTime = DateTime.Now;
            }
        }
        /// <summary>
        /// Closes every free pooled connection at once, whatever its idle time; slots still in use
        /// are left open.
        /// </summary>
        public static void DisposeConnectionPool()
        {
            lock (connectionPool)
                for (int i = 0; i < poolRange; i++)
                    try
                    {
                        if (connectionPool[i] != null && !connectionInUse[i])
                        {
                            connectionPool[i].Close();
                            connectionPool[i] = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
        }

        /// <summary>
        /// Wakes the Run thread; closed is set first so Run skips its wait if it has not reached it
        /// yet, and the handlers ignore later messages.
        /// </summary>
        public void Close()
        {
            closed = true;
            lock (this)
                System.Threading.Monitor.Pulse(this);
        }

        private void conn_StateChanged(object sender, EventArgs e)
        {
            // Only a disconnect or dispose matters; other state changes are ignored.
            if (conn.State == MessageConnectionState.Disconnected || conn.State == MessageConnectionState.Disposed)
            {
                this.Close();
                // A disconnect is the expected end of a CloseConnectionReq query, so it ends the
                // request normally instead of failing it.
                if (request is MessageRequestQueryAnswer
                    && (request as MessageRequestQueryAnswer).Request is SystemMessage
                    && ((request as MessageRequestQueryAnswer).Request as SystemMessage).SystemType == SystemMessageType.CloseConnectionReq)
                {
                    request.State = MessageRequestState.Ended;
                    return; // OK!
                }
                // A disconnect while still waiting marks the request as failed; requests already
                // in another state keep it.
                if (request.State == MessageRequestState.WaitForServer || request.State == MessageRequestState.WaitForResponse)
                {
                    request.SetError(ErrorMessageType.Generic, "Lost connection from server: " + ip + ":" + port);
                    request.State = MessageRequestState.Error;
                }
            }
        }

        private void conn_MessageReceived(object sender, MessageConnectionEventArgs args)
        {
            // Messages arriving after Close are dropped without being forwarded to the request.
            if (closed) return;

            MessageConnection cconn = conn;

            try
            {
                // Every incoming message is reported to the request before it is dispatched.
                request.FireReceiveMessage((MessageConnection)sender, args.Message);
                log.Debug("Receive Message: " + args.Message);
                if (args.Message is SystemMessage)
                {
                    SystemMessage msg = args.Message as SystemMessage;
                    switch (msg.SystemType)
                    {
                        // Server handshake finished: the request may now send its own messages.
                        case SystemMessageType.ServerReady:
                            request.State = MessageRequestState.WaitForResponse;
                            request.Process(cconn);
                            break;
                        case SystemMessageType.ServerLoginReq:
                            string username = "";
                            string password = "";
                            string macAddress = ((MessageConnection)sender).MacAddress;
                            byte accountType = 0;
                            // Handlers fill the credentials by reference; if none sets them, empty
                            // strings and account type 0 are sent.
                            request.Context.MessageClient.FireLoginRequest(ref username, ref password, ref accountType);
                            // The account type travels as a decimal string along with the
                            // connection's MAC address.
                            cconn.Send(new SystemMessage(request.Context.ContextGUID, SystemMessageType.ServerLoginAck, username, password, macAddress, accountType.ToString()));
                            break;
                        case SystemMessageType.ServerLoginError:
                            // The first parameter of the error message is used as the error text.
                            request.SetError(ErrorMessageType.Login, msg.Params[0]);
                            request.State = MessageRequestState.Error;
                            cconn.Close();
                            break;
                        case SystemMessageType.FileSendFinited:
                            request.State = MessageRequestState.Ended;
                            cconn.Close();
                            break;
                        case SystemMessageType.EMailAck:
                            // The request ends only when OnReceiveAll returns false; otherwise it
                            // keeps the connection open.
                            if (!request.Context.MessageClient.MailClient.OnReceiveAll(cconn))
                            {
                                request.State = MessageRequestState.Ended;
                                cconn.Close();
                            }
                            break;

                        case SystemMessageType.EMailDoneAck:
                            request.Context.MessageClient.MailClient.OnEnd();
                            request.State = MessageRequestState.Ended;
                            cconn.Close();
                            break;
                        default:
                            break;
                    }
                }
                else if (args.Message is ErrorMessage)
                {
                    ErrorMessage msg = args.Message as ErrorMessage;
                    // Only error messages marked as responses end the request; other error
                    // messages are ignored.
                    if (args.Message.MessageType == NetMessageType.Response)
                    {
                        request.SetError(msg.ErrorType, msg.ErrorDescription);
                        request.State = MessageRequestState.Error;
                        cconn.Close();
                    }
                }
                else if (args.Message is EMailMessage)
                {
                    EMailMessage msg = args.Message as EMailMessage;
                    request.Context.MessageClient.MailClient.OnReceive(msg.EMail);
                }
                else
                {
                    // Non-system messages for other message ids are ignored.
                    if (args.Message.MessageID == request.MessageID)
                    {
                        // With a pool slot the task closes after the matching reply, releasing the
                        // slot while the connection stays pooled; without one the request is told
                        // so and the task is not closed here.
                        bool mp = connectionId == -1;
                        this.request.Receive(cconn, args.Message, mp);
                        if (!mp) Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a message fails the request and closes the
                // connection, which in turn wakes Run through conn_StateChanged.
                log.Error(ex.ToString());
                request.SetError(ErrorMessageType.Generic, ex.ToString());
                request.State = MessageRequestState.Error;
                cconn.Close();
            }

        }

        private void conn_MessageSended(object sender, NetMessage msg)
        {
            // Send notifications are forwarded to the request until the task is closed.
            if (closed) return;
            this.request.FireSendedMessage((MessageConnection)sender, msg);
        }

    }
    /// <summary>
    /// Tracks running tasks, starts them against the client's address, and raises events as tasks
    /// are added, finished and removed.
    /// </summary>
    public class MessageRequestTaskCollection
    {
        /// <summary>
        /// List of MessageRequestTask; additions, removals and clears take its lock.
        /// </summary>
        ArrayList taskList = new ArrayList();
        /// <summary>
        /// Once set by Dispose, Start ignores new requests.
        /// </summary>
        bool disposed = false;
        MessageContext context;
        public int Count
        {
            get { return taskList.Count; }
        }
        public event MessageRequestTaskCollectionHandler TaskAdded;
        public event MessageRequestTaskCollectionHandler TaskRemoved;
        public event MessageRequestHandler RequestFinited;

        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageRequestTaskCollection");

        public MessageRequestTaskCollection(MessageContext context)
        {
            this.context = context;
        }
        /// <summary>
        /// Execs the given request
        /// </summary>
        public void Start(MessageRequest request)
        {
            // If the collection is already disposed, the task is built but never started, and no
            // event is raised.
            MessageRequestTask task = new MessageRequestTask(request);
            lock (taskList)
            {
                if (disposed)
                    return;
                taskList.Add(task);
            }
            // The state handler is attached before the thread starts, so a request that fails at
            // once is still removed.
            request.StateChanged += request_StateChanged;
            if (TaskAdded != null)
                TaskAdded(this, task);

            // The thread is started after TaskAdded, so handlers see the task before it runs.
            task.Start(context.MessageClient.IP, context.MessageClient.Port);
        }

        public void Dispose()
        {
            // Tasks are closed and removed under the lock, while TaskRemoved is raised after the
            // lock is released.
            ArrayList list = new ArrayList();
            lock (taskList)
            {
                foreach (object o in taskList)
                {
                    MessageRequestTask item = (MessageRequestTask)o;
                    item.Close();
                    list.Add(item);
                }
                taskList.Clear();
            }
            foreach (object o in list)
            {
                MessageRequestTask item = (MessageRequestTask)o;
                if (TaskRemoved != null)
                    TaskRemoved(this, item);
            }
            // Free pooled connections are closed for every task, since the pool is shared
            // statically.
            MessageRequestTask.DisposeConnectionPool();
            disposed = true;
        }

        public void Clear()
        {
            // Same as Dispose but keeps the pool and still accepts new requests.
            ArrayList list = new ArrayList();
            lock (taskList)
            {
                foreach (object o in taskList)
                {
                    MessageRequestTask item = (MessageRequestTask)o;
                    item.Close();
                    list.Add(item);
                }
                taskList.Clear();
            }
            foreach (object o in list)
            {
                MessageRequestTask item = (MessageRequestTask)o;
                if (TaskRemoved != null)
                    TaskRemoved(this, item);
            }
        }

        #region Call
        private void request_StateChanged(object sender, EventArgs e)
        {
            MessageRequest req = (MessageRequest)sender;
            MessageRequestTask tsk = req.assignedTask;
            // Ended, Error, LoginTimeout and RequestTimeout are final; the task is removed, then
            // RequestFinited and TaskRemoved fire in that order.
            if (req.State == MessageRequestState.Ended ||
              req.State == MessageRequestState.Error ||
              req.State == MessageRequestState.LoginTimeout ||
              req.State == MessageRequestState.RequestTimeout
              )
            {
                lock (taskList)
                    taskList.Remove(tsk);
                if (RequestFinited != null)
                    RequestFinited(this, req);
                if (TaskRemoved != null)
                    TaskRemoved(this, tsk);
            }
        }
        #endregion

        public void Tick()
        {
            // The pool scan is throttled inside, so calling Tick often is cheap; each task then
            // checks its own timeout.
            MessageRequestTask.CloseNotUsedConnections();
            for (int i = 0; i < taskList.Count; i++)
                ((MessageRequestTask)taskList[i]).Tick();
        }
    }

}
