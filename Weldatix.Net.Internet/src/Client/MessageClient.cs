/*
 * Runs a messaging client that keeps a default MessageContext plus one extra context for each
 * started operator, along with a MailClient and an RPCServer. A background thread ticks every
 * context and then the mail client about once a second until Dispose stops it. Plain messages,
 * commands and remote calls all go through the default context. Each operator gets its own
 * context, which is unhooked, disposed and removed when the operator reaches Done, Error or
 * Aborted. Context events are passed on as client events, and task additions or removals recompute
 * the request counts that switch State between Ready and Working.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Client.Operators;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Net.Internet.Client
{

    #region MessageClient

    public class MessageClient : IDisposable
    {
		/// <summary>
		/// Created by the constructor; the setter can swap it for another instance at any time.
		/// </summary>
		private RPCServer rpcServer = null;

		/// <summary>
		/// Once set, SendMessage, SendRemoteCall and StartOperator return silently without doing
		/// anything.
		/// </summary>
		private bool disposed = false;
        private string ip;
        private int port;
        private bool receiveEvent = false;
        private Proxy.ProxyAccount proxyAccount = null;
        private byte[] sessionGUID;
        /// <summary>
        /// Holds the default context first, then one context per running operator; adds and removes
        /// take a lock on this list.
        /// </summary>
        ArrayList contextList = new ArrayList();
        private MessageContext defaultContext;
        private MessageEventContext messageEventContext;

        private Thread thread;

        /// <summary>
        /// Set by Tick only after its loop ends; Dispose spins on this flag to wait for the thread.
        /// </summary>
        private bool threadFinited = false;
        /// <summary>
        /// Loop flag for Tick; IsRunning exposes it and mc_MessageReceived drops messages once it
        /// is false.
        /// </summary>
        private bool ancora = true;

        /// <summary>
        /// Cached totals over all contexts, refreshed only by CheckActiveRequest.
        /// </summary>
        private int activeRequestCount = 0;
        private int pendingRequestCount = 0;

        private MailClient mailClient;

        private MessageClientState state = MessageClientState.Ready;

        /// <summary>
        /// Returns a new array on each call, so callers iterate a snapshot rather than the live
        /// list.
        /// </summary>
        public MessageContext[] ContextList { get { return (MessageContext[])contextList.ToArray(typeof(MessageContext)); } }
        public MessageContext DefaultContext { get { return defaultContext; } }

        /// <summary>
        /// Attiva ricezione per messaggi spontanei dal server.
        /// </summary>
        public bool ReceiveEvent
        {
            get { return receiveEvent; }
            set
            {
                // The event context is created only on the first switch to true; setting false
                // later keeps the existing one and does not stop it. It starts only in
                // SetServerHost, so set this before choosing the host.
                if (receiveEvent != value)
                {
                    receiveEvent = value;
                    if (receiveEvent && messageEventContext == null) messageEventContext = new MessageEventContext(this);
                }
            }
        }

		public RPCServer RpcServer
		{
			get { return rpcServer; }
			set { rpcServer = value; }
		}


		/// <summary>
		/// Richieste in funzione
		/// </summary>
        public int ActiveRequestCount { get { return activeRequestCount; } }
		
		/// <summary>
		/// Richieste in attesa (accodate)
		/// </summary>
        public int PendingRequestCount { get { return pendingRequestCount; } }

        /// <summary>
        /// Delegates to the mail client, which the constructor always creates.
        /// </summary>
        public bool HaveEmailRequest { get { return mailClient.IsSending; } }

        public MessageEventContext MessageEventContext { get { return messageEventContext; } }

        public MessageClientState State
        {
            get { return state; }
            set
            {
                // StateChanged fires only when the value actually changes, so repeated Ready or
                // Working assignments from CheckActiveRequest stay quiet.
                if (state != value)
                {
                    state = value;
                    if (StateChanged != null) StateChanged(this, new EventArgs());
                }
            }
        }
        public string IP { get { return ip; } }
        public int Port { get { return port; } }
        /// <summary>
        /// For ip "server" and port 5000 this gives "server:5000".
        /// </summary>
        public string Host { get { return ip + ":" + port; } }

        public MailClient MailClient { get { return mailClient; } }

        public byte[] SessionGUID { get { return sessionGUID; } }
        public bool IsRunning { get { return ancora; } }
        public ProxyAccount ProxyAccount { get { return proxyAccount; } }

        #region Events

        public event MessageClientLoginHandler LoginRequest;
        public event MessageClientFileTransfertHandler FileTransfert;
        public event MessageClientFileMirrorHandler FileMirrorPartTransfert;

        public event ClientFileMirrorOperatorLocalPathResolverHandler FileMirrorLocalPathResolver;

        
        //Messaggi ricevuti
        public event MessageClientReceiveHandler MessageReceived;
        public event MessageClientReceiveHandler MessageErrorReceived;

        public event MessageClientNetMessageHandler NetMessageReceived;
        public event MessageClientNetMessageHandler NetMessageSended;

        public event EventHandler StateChanged;

        public event EventHandler ActiveRequestCountChanged;
        #endregion

        #region Context events
        public event MessageClientContextHandler ContextAdded;
        public event MessageClientContextHandler ContextRemoved;

        public event MessageRequestTaskCollectionHandler TaskAdded;
        public event MessageRequestTaskCollectionHandler TaskRemoved;

        public event MessageClientOperatorHandler OperatorStarted;
        public event MessageClientOperatorHandler OperatorStateChanged;

        #endregion

        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageClient");

        /// <summary>
        /// The default context and the mail client are created before the thread starts, because
        /// Tick calls into both from its first pass.
        /// </summary>
        public MessageClient()
        {
			rpcServer = new RPCServer();

            proxyAccount = new ProxyAccount();
            // A random 16-byte identifier for this client instance; Dispose sends it with the
            // close-connection request.
            sessionGUID = Guid.NewGuid().ToByteArray();

			
            defaultContext = AddContext();

            

            mailClient = new MailClient(this);

            // The name embeds the new thread's own managed id, so it can be told apart in logs.
            thread = new Thread(new ThreadStart(Tick));
            thread.Name = "[" + thread.ManagedThreadId + "]" + "MessageClient";
            thread.Start();
        }

        /// <summary>
        /// Shuts down in order: close request, stop the loop, wait for the thread, then dispose
        /// contexts. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                log.Debug("MessageClient Disposing");
                try
                {
                    // Goes through SendMessage and the default context while the tick loop is
                    // still running; the one-second pause leaves time for it before the loop is
                    // stopped. Failures are only logged, so shutdown always continues.
                    SendMessage(new Weldatix.Net.Internet.Messages.SystemMessage(sessionGUID, SystemMessageType.CloseConnectionReq), null);
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }

                // The loop finishes its current pass, including its one-second sleep, before
                // setting threadFinited, so the busy wait below can last about a second. Calling
                // Dispose from code running on the tick thread would wait forever.
                ancora = false;

                //Attende chiusura thread
                do { } while (!threadFinited);

                // Disposes every context still in the list, including the default one; the event
                // context is separate and is handled next.
                foreach (MessageContext ctx in contextList) ctx.Dispose();
                if (messageEventContext != null) messageEventContext.Dispose();

                disposed = true;
                // Set after disposed is true, so StateChanged handlers already see the client as
                // disposed.
                this.State = MessageClientState.Disposed;
                log.Debug("MessageClient Disposed"); 
            }
        }

        /// <summary>
        /// Only stores the endpoint; contexts read it from the client.
        /// </summary>
        public void SetServerHost(string ip, int port)
        {
            this.ip = ip;
            this.port = port;

            if (receiveEvent)
            {
                // Runs on every call while ReceiveEvent is on, so changing host calls Start again
                // on the same event context.
                messageEventContext.Start();
            }
        }

        
        /// <summary>
        /// Each pass ticks the contexts by index, then the mail client, then sleeps. An exception
        /// is logged and skips the rest of that pass, including the sleep, so the next pass starts
        /// at once.
        /// </summary>
        private void Tick()
        {
            while (ancora)
            {
                try
                {
                    // Count is read on each iteration, so a context added during a pass is ticked
                    // in that same pass.
                    for (int i = 0; i < contextList.Count; i++) ((MessageContext)contextList[i]).Tick();
                    
                    mailClient.Tick();

                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }
            }
            threadFinited = true;        
        }

        /// <summary>
        /// Creates a context, subscribes the client's relay handlers, and watches its task list so
        /// the request counts and State follow every task change.
        /// </summary>
        private MessageContext AddContext()
        {
            MessageContext ma = new MessageContext(this);

            ma.MessageReceived += new MessageContextRequestHandler(mc_MessageReceived);
            ma.NetMessageSended += new MessageContextNetMessageHandler(mc_NetMessageSended);
            ma.NetMessageReceived += new MessageContextNetMessageHandler(mc_NetMessageReceived);
            
            ma.MessagePartReceived += new MessageContextProcessedPartHandler(mc_MessagePartReceived);
            ma.MessagePartSended += new MessageContextProcessedPartHandler(mc_MessagePartSended);

            ma.MessageTimeout += new MessageContextRequestHandler(mc_MessageTimeout);

            ma.ActiveTaskList.TaskAdded += new MessageRequestTaskCollectionHandler(ActiveTaskList_TaskAdded);
            ma.ActiveTaskList.TaskRemoved += new MessageRequestTaskCollectionHandler(ActiveTaskList_TaskRemoved);

            lock (contextList) { contextList.Add(ma); }

            // Raised after the context is in the list, so handlers already see it in ContextList.
            if (ContextAdded != null) ContextAdded(this, ma);
            return ma;
        }

        public void Clear()
        {
            // Works on a snapshot of the list; each context clears itself.
            MessageContext[] mcs = (MessageContext[])contextList.ToArray(typeof(MessageContext));
            for (int i = 0; i < mcs.Length; i++)
            {
                mcs[i].Clear();
            }
        }

        /// <summary>
        /// Matches the exact runtime type only, so operators of a derived type are not aborted.
        /// </summary>
        public void ClearOperators(Type type)
        {
            MessageContext[] mcs = (MessageContext[])contextList.ToArray(typeof(MessageContext));
            foreach (MessageContext ctx in mcs)
            {
                if (ctx.CurrentMessageOperator != null)
                {
                    if (ctx.CurrentMessageOperator.GetType() == type)
                    {
                        ctx.CurrentMessageOperator.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Compares by reference; an operator not bound to any context is ignored.
        /// </summary>
        public void ClearOperator(MessageOperator op)
        {
            MessageContext[] mcs = (MessageContext[])contextList.ToArray(typeof(MessageContext));
            foreach (MessageContext ctx in mcs)
            {
                if (ctx.CurrentMessageOperator != null)
                {
                    if (ctx.CurrentMessageOperator == op)
                    {
                        ctx.CurrentMessageOperator.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Sums active and pending counts over all contexts. For example, 1 active task in the
        /// default context and 2 in an operator context give 3. If the total equals the cached
        /// value, no event fires and the pending count is not refreshed.
        /// </summary>
        private void CheckActiveRequest()
        {
            int count = 0;
            int pendCount = 0;
            lock (contextList)
            {
                foreach (MessageContext mc in contextList)
                {
                    count += mc.ActiveTaskList.Count;
                    pendCount += mc.PendingCount;
                }
            }

            if (count != activeRequestCount)
            {
                activeRequestCount = count;
                pendingRequestCount = pendCount;

                if (ActiveRequestCountChanged != null) ActiveRequestCountChanged(this, new EventArgs());
            }
            // State follows the active count alone: zero means Ready, anything else Working.
            if (activeRequestCount == 0)
                this.State = MessageClientState.Ready;
            else
                this.State = MessageClientState.Working;

        }

        public void SendCommand(int cmd, string[] args)
        {
            this.SendCommand(cmd, args, null);
        }
        public void SendCommand(int cmd, string[] args, object stateObj)
        {
            // Commands are sent like any other message, through the default context.
            SendMessage(new CommandMessage(cmd, args), stateObj);
        }

        public void SendMessage(NetMessage msg, object stateObj)
        {
            if (disposed) return;
            // Always uses the default context; operator contexts never carry these messages.
            defaultContext.SendMessage(msg, stateObj);
        }

        public void SendRemoteCall(string uri, string method)
        {
            // Passes null for arguments, return handler and state object.
            SendRemoteCall(uri, method, null, null, null);
        }
        public void SendRemoteCall(string uri, string method, MessageContextRPCHandler returnHandler)
        {
            SendRemoteCall(uri, method, null, returnHandler, null);
        }

        public void SendRemoteCall(string uri, string method, object[] args, MessageContextRPCHandler returnHandler)
        {
            SendRemoteCall(uri, method, args, returnHandler, null);
        }
        public void SendRemoteCall(string uri, string method, object[] args, MessageContextRPCHandler returnHandler, object stateObj)
        {
            if (disposed) return;
            // After Dispose the call is dropped, so returnHandler is never invoked.
            defaultContext.SendRemoteCall(uri, method, args, returnHandler, stateObj);
        }

        public void StartOperator(MessageOperator op)
        {
            this.StartOperator(op, null);
        }
        /// <summary>
        /// Gives the operator its own context so its replies are handled apart from the default
        /// traffic. All wiring, including the state-change subscription, is done before Start, so
        /// the first transition is not missed.
        /// </summary>
        public void StartOperator(MessageOperator op, MessageClientOperatorHandler opStateChangedHandler)
        {
            if (disposed) return;
            
            //Ogni operator viene gestito da un contesto a se', in modo da rendere gestibili le rispote in modo asincrono
            MessageContext mc = AddContext();
            mc.CurrentMessageOperator = op;

            op.Handler = opStateChangedHandler;
            op.MessageContext = mc;
            op.StateChanged += new EventHandler(op_StateChanged);

            // Only mirror operators report parts; other operator types get no PartArrived relay.
            if (op is FileMirrorOperator) ((FileMirrorOperator)op).PartArrived += new EventHandler(cf_PartArrived);

            if (OperatorStarted != null) OperatorStarted(this, op);
            op.Start();
        }

        /// <summary>
        /// Calls the operator's own handler first, then OperatorStateChanged, and tears down its
        /// context only on a terminal state.
        /// </summary>
        private void op_StateChanged(object sender,EventArgs e)
        {
            MessageOperator op = (MessageOperator)sender;
            if (op.Handler != null)
            {
                if (op.Handler is MessageClientOperatorHandler) ((MessageClientOperatorHandler)op.Handler)(this, op);
            }

            if (OperatorStateChanged != null) OperatorStateChanged(this,op);

            if (op.State == MessageOperatorState.Done ||
                op.State == MessageOperatorState.Error ||
				op.State == MessageOperatorState.Aborted)
            {
	            // A new delegate with the same target and method compares equal, so this removes
	            // the subscription added in StartOperator.
	            op.StateChanged -= new EventHandler(op_StateChanged);

                if (op is FileMirrorOperator) ((FileMirrorOperator)op).PartArrived -= new EventHandler(cf_PartArrived);

                op.MessageContext.MessageReceived -= new MessageContextRequestHandler(mc_MessageReceived);
                op.MessageContext.NetMessageSended -= new MessageContextNetMessageHandler(mc_NetMessageSended);
                op.MessageContext.NetMessageReceived -= new MessageContextNetMessageHandler(mc_NetMessageReceived);

                op.MessageContext.MessagePartReceived -= new MessageContextProcessedPartHandler(mc_MessagePartReceived);
                op.MessageContext.MessagePartSended -= new MessageContextProcessedPartHandler(mc_MessagePartSended);

                op.MessageContext.MessageTimeout -= new MessageContextRequestHandler(mc_MessageTimeout);

                // The context is disposed before it leaves the list, and ContextRemoved fires last
                // with the already disposed context.
                op.MessageContext.Dispose();
                lock (contextList)
                {
                    contextList.Remove(op.MessageContext);
                }
                if (ContextRemoved != null) ContextRemoved(this, op.MessageContext);
            }
        }

        /// <summary>
        /// Mirror Down
        /// </summary>
        public void MirrorFolderClient(string localPath, string remotePath, string filter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler)
        {
            // Same as the full overload with no confirm handler.
            MirrorFolderClient(localPath, remotePath, filter, clearLocal, opStateChangedHandler, null);

        }
        public void MirrorFolderClient(string localPath, string remotePath, string filter, string excludeFilter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler)
        {
            MirrorFolderClient(localPath, remotePath, filter, excludeFilter, clearLocal, opStateChangedHandler, null);

        }
        public void MirrorFolderClient(string localPath, string remotePath, string filter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler, ClientFileMirrorOperatorConfirmHandler confirmHandler)
        {
            // Uses "~" as the exclude filter when none is given.
            MirrorFolderClient(localPath, remotePath, filter, "~", clearLocal, opStateChangedHandler, confirmHandler);
        }

        public void MirrorFolderClient(string localPath, string remotePath, string filter, string excludeFilter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler, ClientFileMirrorOperatorConfirmHandler confirmHandler)
        {
            // The resolver goes through cf_LocalPathResolver, so a handler attached to
            // FileMirrorLocalPathResolver later still applies to running operators.
            ClientFileMirrorOperator cf = new ClientFileMirrorOperator(localPath, remotePath, filter, excludeFilter, clearLocal);
            cf.LocalPathResolver += new ClientFileMirrorOperatorLocalPathResolverHandler(cf_LocalPathResolver);
            if (confirmHandler != null) cf.Confirm += confirmHandler;
            StartOperator(cf, opStateChangedHandler);
        }

        /// <summary>
        /// Mirror Up
        /// </summary>
        public void MirrorFolderServer(string localPath, string remotePath, string filter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler)
        {
            // This direction takes no exclude filter and no confirm handler.
            ServerFileMirrorOperator cf = new ServerFileMirrorOperator(localPath, remotePath, filter, clearLocal);
            StartOperator(cf, opStateChangedHandler);
        }

        /// <summary>
        /// DELTA UP
        /// </summary>
        public void MirrorFolderServerDelta(string localPath, string remotePath, string filter, bool clearLocal, bool createRemoteDir, MessageClientOperatorHandler opStateChangedHandler)
        {
            // The extra flag createRemoteDir is passed straight to the operator.
            ServerFileDeltaMirrorOperator cf = new ServerFileDeltaMirrorOperator(localPath, remotePath, filter, clearLocal, createRemoteDir);
            StartOperator(cf, opStateChangedHandler);
        }

        public void DownloadFileList(string[] getCustomFileListArgs, string localPath, string filter, string excludeFilter, bool clearLocal, MessageClientOperatorHandler opStateChangedHandler)
        {
            // The custom list arguments go to the operator as given.
            DownloadFileListOperator cf = new DownloadFileListOperator(getCustomFileListArgs, localPath, filter, excludeFilter, clearLocal);
            StartOperator(cf, opStateChangedHandler);
        }



        #region Handled

        /// <summary>
        /// Handlers may overwrite the credentials and mode through ref; with no subscriber the
        /// caller's values come back unchanged.
        /// </summary>
        public void FireLoginRequest(ref string user, ref string password, ref byte loginMode)
        {
            if (LoginRequest != null) LoginRequest(this, ref user, ref password, ref loginMode);
        }

        private void mc_MessageReceived(MessageContext context, MessageRequest request)
        {
            // Messages arriving after Dispose has begun are dropped.
            if (!ancora) return;
            // A request with an error raises MessageErrorReceived first, then MessageReceived as
            // well.
            if (request.HaveError)
            {
                if (MessageErrorReceived != null) MessageErrorReceived(this, request);
            }
            if (MessageReceived != null) MessageReceived(this, request);
        }

        private void mc_NetMessageReceived(MessageRequest req, MessageConnection conn, NetMessage msg)
        {
            //Riscontro mail
            if (msg is SystemMessage)
            {
                SystemMessage sMsg = (SystemMessage)msg;
                // An EMailAck system message tells the mail client its current send has ended; the
                // message is still relayed below.
                if (sMsg.SystemType == SystemMessageType.EMailAck)
                {
                    mailClient.OnEnd();
                }
            }

            if (NetMessageReceived != null) NetMessageReceived(this, req, conn, msg);
        }

        private void mc_NetMessageSended(MessageRequest req, MessageConnection conn, NetMessage msg)
        {
            if (NetMessageSended != null) NetMessageSended(this, req, conn, msg);
        }

        private void mc_MessagePartReceived(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg)
        {
            // Every received part is reported as a Download, with the request cast to
            // MessageRequestFileTransfert.
            if (FileTransfert != null) FileTransfert(this, MessageClientFileTransfertType.Download, (MessageRequestFileTransfert)req, conn);
        }

        /// <summary>
        /// Sent parts raise no client event.
        /// </summary>
        private void mc_MessagePartSended(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg)
        {
        }


        private void mc_MessageTimeout(MessageContext context, MessageRequest request)
        {
            //MAIL
            if (request.StateObj == mailClient)
            {
                mailClient.RequestTimeout();
            }
        }

        void cf_PartArrived(object sender, EventArgs e)
        {
            // The sender is passed on as a FileMirrorOperator, or null if it is not one.
            if (FileMirrorPartTransfert != null) FileMirrorPartTransfert(this, sender as FileMirrorOperator );
        }

        private string cf_LocalPathResolver(string localFilePath, ref bool isValid)
        {
            // With no subscriber the path resolves to null and isValid is left as the operator set
            // it.
            if (FileMirrorLocalPathResolver != null) return FileMirrorLocalPathResolver(localFilePath, ref isValid);
            else return null;
        }

        void ActiveTaskList_TaskAdded(MessageRequestTaskCollection taskColl, MessageRequestTask task)
        {
            // Counts are refreshed before relaying, so TaskAdded handlers read current values.
            CheckActiveRequest();
            if (TaskAdded != null) TaskAdded(taskColl, task);
        }

        void ActiveTaskList_TaskRemoved(MessageRequestTaskCollection taskColl, MessageRequestTask task)
        {
            // Timed-out requests are logged before the counts are recomputed.
            if (task.Request.State == MessageRequestState.RequestTimeout)
            {
                log.Warn("Request aborted for timeout: " + task.Request.ToString());
            }
            CheckActiveRequest();

            if (TaskRemoved != null) TaskRemoved(taskColl, task);
        }

        #endregion
    }
    #endregion
}
