/*
 * Queues outgoing requests (commands, RPC calls, query/answer messages, file downloads and
 * uploads) and runs them strictly one at a time. Each public send method builds a request under a
 * lock on the pending queue, raises PendingChanged and calls Evaluate. Evaluate dequeues the next
 * request only when none is current and hands it to the active task collection. When that
 * collection raises RequestFinited, the handler releases the current slot, raises MessageReceived
 * and RequestFinited and calls Evaluate again, so each completion starts the next request. The
 * Fire methods let requests report traffic and timeouts through this context's events.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Runtime;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Client.Proxy;


namespace Weldatix.Net.Internet.Client
{
    /**
     * Container of a uninterrupted message exchange with a MessageServer
     */
    public class MessageContext
    {
        #region Fields
        /// <summary>
        /// Raised after each enqueue and again when Evaluate dequeues a request, so subscribers can
        /// re-read PendingCount.
        /// </summary>
        public event EventHandler PendingChanged;
        public event MessageContextProcessedPartHandler MessagePartReceived;
        public event MessageContextProcessedPartHandler MessagePartSended;
        public event MessageContextRequestHandler MessageReceived;
        public event MessageContextNetMessageHandler NetMessageReceived;
        public event MessageContextNetMessageHandler NetMessageSended;
        public event MessageContextRequestHandler MessageTimeout;
        /// <summary>
        /// Raised after MessageReceived for the same request, once currentRequest has been released
        /// but before Evaluate starts the next one.
        /// </summary>
        public event MessageContextRequestHandler RequestFinited;

        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageContext");
        private MessageClient messageClient;
        private MessageOperator currentOperator = null;
        private bool disposed = false;
        /// <summary>
        /// Non-generic queue of MessageRequest objects waiting to run; it is also the lock object
        /// guarding the check-and-dequeue of currentRequest in Evaluate.
        /// </summary>
        private Queue pendingRequestList = new Queue();
        private MessageRequestTaskCollection activeTaskList;
        /// <summary>
        /// The single request handed to activeTaskList and not yet finished; null is what lets
        /// Evaluate start the next queued request.
        /// </summary>
        private MessageRequest currentRequest = null;
        #endregion;

        #region Properities
        public MessageOperator CurrentMessageOperator
        {
            get { return currentOperator; }
            set { currentOperator = value; }
        }
        public MessageClient MessageClient
        {
            get
            {
                return messageClient;
            }
        }

        public ProxyAccount ProxyAccount
        {
            get
            {
                return messageClient.ProxyAccount;
            }
        }

        /// <summary>
        /// Counts only queued requests: the running one has already been dequeued, so an idle
        /// context with one busy request reports 0.
        /// </summary>
        public int PendingCount
        {
            get
            {
                return pendingRequestList.Count;
            }
        }

        public byte[] ContextGUID
        {
            get { return messageClient.SessionGUID; }
        }

        public MessageRequestTaskCollection ActiveTaskList
        {
            get
            {
                return activeTaskList;
            }
        }
        #endregion;

        #region Costructors
        /// <summary>
        /// Subscribing to the collection's completion event is what chains requests: every finished
        /// request releases the slot and triggers Evaluate.
        /// </summary>
        internal MessageContext(MessageClient messageClient)
        {
            this.messageClient = messageClient;
            activeTaskList = new MessageRequestTaskCollection(this);
            activeTaskList.RequestFinited += new MessageRequestHandler(activeTaskList_RequestFinited);
        }

        #endregion;

        #region Events
        #endregion;

        #region Methods
        /// <summary>
        /// After this runs, the send methods return without queuing anything and Evaluate starts
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            currentRequest = null;
            pendingRequestList.Clear();
            activeTaskList.Dispose();
            disposed = true;
        }
        public void Tick()
        {
            activeTaskList.Tick();
        }
        public void SendCommand(int cmd, String[] args)
        {
            SendCommand(cmd, args, null);
        }
        /// <summary>
        /// Wraps the code and arguments in a CommandMessage and queues it through SendMessage as an
        /// ordinary query/answer request.
        /// </summary>
        public void SendCommand(int cmd, String[] args, object stateObj)
        {
            SendMessage(new CommandMessage(cmd, args), stateObj);
        }
        public void SendRemoteCall(string uri, string method, object[] args, MessageContextRPCHandler returnHandler)
        {
            SendRemoteCall(uri, method, args, returnHandler, null);
        }
        /// <summary>
        /// Returns silently when disposed, so returnHandler is never handed to any request in that
        /// case.
        /// </summary>
        public void SendRemoteCall(string uri, string method, object[] args, MessageContextRPCHandler returnHandler, object stateObj)
        {
            if (disposed) return;
            
            lock (pendingRequestList)
            {
                MessageRequestRPC req = new MessageRequestRPC
                    (
                        this,
                        new RPCMessage(uri, method, args),
                        returnHandler
                    );
                req.StateObj = stateObj;
                pendingRequestList.Enqueue(req);
            }

            // Raised outside the lock. On an idle context the queue goes from 0 to 1 here and back
            // to 0 in Evaluate, so PendingChanged fires twice for one call.
            if (PendingChanged != null)
                PendingChanged(this, EventArgs.Empty);

            Evaluate();
        }
        public void SendMessage(NetMessage msg, object stateObj)
        {
            if (disposed) return;


            lock (pendingRequestList)
                pendingRequestList.Enqueue(new MessageRequestQueryAnswer(this, msg, stateObj));

            if (PendingChanged != null)
                PendingChanged(this, EventArgs.Empty);

            Evaluate();
        }
        /// <summary>
        /// Differs from UploadFile only in the direction flag (true here) and in which PartDone
        /// handler is attached, which decides whether progress surfaces as MessagePartReceived or
        /// MessagePartSended.
        /// </summary>
        public void DownloadFile(String localFilePath, String remoteFilePath, object stateObj)
        {
            if (disposed) return;
            lock (pendingRequestList)
            {
                MessageRequestFileTransfert receive = new MessageRequestFileTransfert
                                              (this, localFilePath, remoteFilePath, true, stateObj);
                receive.PartDone += new MessageRequestFileTransfertHandler(receive_PartDone);
                pendingRequestList.Enqueue(receive);
            }

            if (PendingChanged != null)
                PendingChanged(this, EventArgs.Empty);

            Evaluate();
        }
        public void UploadFile(String localFilePath, String remoteFilePath, object stateObj)
        {
            if (disposed) return;
            lock (pendingRequestList)
            {
                MessageRequestFileTransfert send = new MessageRequestFileTransfert
                    (this, localFilePath, remoteFilePath, false, stateObj);
                send.PartDone += new MessageRequestFileTransfertHandler(send_PartDone);
                pendingRequestList.Enqueue(send);
            }

            if (PendingChanged != null)
                PendingChanged(this, EventArgs.Empty);

            Evaluate();
        }

        /// <summary>
        /// Order matters: MessageReceived sees the request while it is still current,
        /// RequestFinited sees the slot already released, and only then does Evaluate start the
        /// next request.
        /// </summary>
        private void activeTaskList_RequestFinited(object sender, MessageRequest req)
        {
            if (MessageReceived != null) MessageReceived(this, req);

            // Reference comparison, so a completion for a request that is not the current one
            // leaves the slot occupied.
            if (currentRequest == req) currentRequest = null;

            if (RequestFinited != null) RequestFinited(this,req);

            Evaluate();
        }

        
        /// <summary>
        /// The check and dequeue happen together under the queue lock, so two concurrent callers
        /// cannot both see an empty slot and start two requests. The start itself happens outside
        /// that lock, under a lock on activeTaskList. started stays null when a request is running,
        /// the context is disposed or the queue is empty, and then nothing is raised.
        /// </summary>
        private void Evaluate()
        {
            MessageRequest started = null;
            {
                lock (pendingRequestList)
                {
                    if (currentRequest == null && !disposed && pendingRequestList.Count > 0)
                    {
                        currentRequest = (MessageRequest)pendingRequestList.Dequeue();
                        started = currentRequest;
                    }
                }
                if (PendingChanged != null && started != null) PendingChanged(this, EventArgs.Empty);

                if (started != null)
                    lock (activeTaskList)
                    {
                        activeTaskList.Start(started);
                    }
            }
        }
        /// <summary>
        /// Unlike Dispose, this leaves disposed false, so new send calls are still accepted
        /// afterwards and the next one starts at once.
        /// </summary>
        public void Clear()
        {
            pendingRequestList.Clear();
            activeTaskList.Clear();
            if (currentRequest != null) currentRequest.Close();
            currentRequest = null;

            if (currentOperator != null)
            {
                currentOperator.Abort();
                currentOperator = null;
            }
        }
        /// <summary>
        /// The request, not this context, is passed as the event sender.
        /// </summary>
        internal void FireSendedMessage(MessageRequest req, MessageConnection conn, NetMessage msg)
        {
            if (NetMessageSended != null) NetMessageSended(req, conn, msg);
        }
        internal void FireReceivedMessage(MessageRequest req, MessageConnection conn, NetMessage msg)
        {
            if (NetMessageReceived != null)NetMessageReceived(req, conn, msg);
        }

        /// <summary>
        /// Only logs and raises the event; currentRequest stays set until the task collection
        /// reports the request finished.
        /// </summary>
        internal void FireMessageTimeout(MessageRequest req)
        {
            log.Warn("Request Timeout "+req.ToString());
            if (MessageTimeout != null) MessageTimeout(this, req);
        }

        /// <summary>
        /// The cast holds because this handler is attached only to transfer requests created in
        /// UploadFile; Percent and BytePerSecondsAvd are forwarded as read.
        /// </summary>
        private void send_PartDone(object sender, MessageConnection conn)
        {
            MessageRequestFileTransfert req = (MessageRequestFileTransfert)sender;
            if (MessagePartSended != null)
                MessagePartSended(this, req, conn, req.Percent, req.BytePerSecondsAvd);
        }

        private void receive_PartDone(object sender, MessageConnection conn)
        {
            MessageRequestFileTransfert req = (MessageRequestFileTransfert)sender;
            if (MessagePartReceived != null)
                MessagePartReceived(this, req, conn, req.Percent, req.BytePerSecondsAvd);
        }
        #endregion;
    }
}
