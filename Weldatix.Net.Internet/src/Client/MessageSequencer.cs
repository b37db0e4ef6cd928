/*
 * Sends a queue of messages and file transfers through a MessageContext strictly one at a time.
 * Each Add, AddCommand, DownloadFile or UploadFile enqueues an entry and calls Elab, which starts
 * the next entry only while none is active and passes the sequencer itself to the context call.
 * Context events are matched to this sequencer by comparing request.StateObj with it. A reply
 * clears the active entry and starts the next one when OnReceived returns true, while an error
 * switches to Error and empties the queue. When nothing is left the state becomes Done. Subclasses
 * override OnReceived and OnReceivedPart, and can call DoStep to advance after OnReceived returned
 * false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Client.Operators;

namespace Weldatix.Net.Internet.Client
{
    /// <summary>
    /// Message entries use only Message; Download and Upload entries use only the two paths,
    /// leaving the other fields null.
    /// </summary>
    public class MessageSequencerEntry
    {
        public MessageSequencerEntryType Type;
        public NetMessage Message;
        public string LocalFilePath;
        public string RemoteFilePath;
        public MessageSequencerEntry(NetMessage Message)
        {
            this.Type = MessageSequencerEntryType.Message;
            this.Message = Message;
        }
        public MessageSequencerEntry(MessageSequencerEntryType type, string LocalFilePath, string RemoteFilePath)
        {
            this.Type = type;
            this.LocalFilePath = LocalFilePath;
            this.RemoteFilePath = RemoteFilePath;
        }
    }
    public class MessageSequencer : IDisposable
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageSequencer");

        /// <summary>
        /// Caller-supplied object kept with the sequencer; Clear sets it to null.
        /// </summary>
        protected object stateObj;
        public object StateObj
        {
            get { return this.stateObj; }
        }
        private MessageContext context;
        private Queue queue;
        /// <summary>
        /// Set for every matching reply, including failed ones, before the error check.
        /// </summary>
        private MessageRequest lastReceived;
        public MessageRequest LastReceived
        { get { return lastReceived; } }

        private MessageSequencerState state;
        public MessageSequencerState State
        {
            get { return this.state; }
            // The setter raises StateChanged only on a real change; Elab and the error paths write
            // the field directly and always raise it.
            set
            {
                if (this.state == value)
                    return;
                this.state = value;
                if (this.StateChanged != null)
                    this.StateChanged.Invoke(this, EventArgs.Empty);
            }
        }
        bool disposed = false;
        /// <summary>
        /// Non-null while one entry is outstanding; Elab does nothing until it is cleared by a
        /// reply or DoStep.
        /// </summary>
        MessageSequencerEntry activeEntry = null;
        
        public event EventHandler StateChanged;
        
        public MessageSequencer(MessageContext context):this(context, null)
        {

        }
        public MessageSequencer(MessageContext context, object stateObj)
        {
            this.queue = new Queue();
            this.context = context;
            this.stateObj = stateObj;
            this.state = MessageSequencerState.Running;
            // The context holds these handlers until Dispose removes them.
            context.MessageReceived += context_MessageReceived;
            context.MessagePartReceived += context_MessagePartReceived;
            context.MessagePartSended += context_MessagePartSended;
        }
        
        public void Dispose()
        {
            // After this, Elab and DoStep stop starting entries; the queued entries are kept.
            this.disposed = true;
            context.MessageReceived -= context_MessageReceived;
            context.MessagePartReceived -= context_MessagePartReceived;
            context.MessagePartSended -= context_MessagePartSended;

        }
        public virtual void Clear()
        {
            this.stateObj = null;
            queue.Clear();
            activeEntry = null;
            // Resets to Running without raising StateChanged, so after an error State reads
            // Running once the Error event has fired.
            this.state = MessageSequencerState.Running;
        }
        protected void Add(NetMessage msg)
        {
            // The lock only guards the enqueue; Elab runs outside it.
            lock (queue)
                queue.Enqueue(new MessageSequencerEntry(msg));
            Elab();
        }
        protected void AddCommand(int cmd, string[] args)
        {
            lock (queue)
                queue.Enqueue(new MessageSequencerEntry(new CommandMessage(cmd, args)));
            Elab();
        }
        protected void DownloadFile(string localFilePath, string remoteFilePath)
        {
            lock (queue)
                queue.Enqueue(new MessageSequencerEntry(MessageSequencerEntryType.Download, localFilePath, remoteFilePath));
            Elab();
        }
        protected void UploadFile(string localFilePath, string remoteFilePath)
        {
            lock (queue)
                queue.Enqueue(new MessageSequencerEntry(MessageSequencerEntryType.Upload, localFilePath, remoteFilePath));
            Elab();
        }
        protected void DoStep()
        {
            // Lets a subclass advance when OnReceived returned false; does nothing if no entry is
            // active.
            if (activeEntry != null && !disposed)
            {
                activeEntry = null;
                Elab();
            }
        }
        private void Elab()
        {
            if (activeEntry == null && !disposed)
            {
                if (queue.Count > 0)
                {
                    activeEntry = (MessageSequencerEntry)queue.Dequeue();
                    if (activeEntry != null)
                    {
                        // An entry of any other type is dequeued and stays active without anything
                        // being sent.
                        if (activeEntry.Type == MessageSequencerEntryType.Message)
                            context.SendMessage(activeEntry.Message, this);
                        else if (activeEntry.Type == MessageSequencerEntryType.Download)
                            context.DownloadFile(activeEntry.LocalFilePath, activeEntry.RemoteFilePath, this);
                        else if (activeEntry.Type == MessageSequencerEntryType.Upload)
                            context.UploadFile(activeEntry.LocalFilePath, activeEntry.RemoteFilePath, this);
                    }
                }
                else
                {
                    // Raised every time Elab finds the queue empty with nothing active, even when
                    // the state is already Done.
                    this.state = MessageSequencerState.Done;
                    if (this.StateChanged != null)
                        this.StateChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        protected virtual void OnError()
        {
        }
        void context_MessageReceived(MessageContext context, MessageRequest request)
        {
            // Replies are handled only while an entry is active and only for requests started by
            // this sequencer.
            if (activeEntry != null && 
                request.StateObj == this) // issame request than actived request)
            {
                lastReceived = request;
                if (request.HaveError)
                {
                    this.state = MessageSequencerState.Error;
                    if (this.StateChanged != null)
                        this.StateChanged.Invoke(this, EventArgs.Empty);
                    // The remaining entries are dropped, so the queue stops at the first failure.
                    this.Clear();
                }
                else
                    try
                    {
                        // A false result keeps the entry active until DoStep is called.
                        if (OnReceived(context, request))
                        {
                            activeEntry = null;
                            Elab();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                        // An exception from the override is also recorded as an error on the
                        // request itself.
                        request.SetError(ErrorMessageType.Generic, ex.ToString());
                        this.state = MessageSequencerState.Error;
                        if (this.StateChanged != null)
                            this.StateChanged.Invoke(this, EventArgs.Empty);
                        this.Clear();
                    }
            }
        }

        void context_MessagePartReceived(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg)
        {
            // Incoming and outgoing progress share OnReceivedPart, with received true for incoming
            // parts and false for outgoing ones.
            if (req.StateObj == this)
                OnReceivedPart(req, percent, bytePerSecondsAvg, true);
        }

        void context_MessagePartSended(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg)
        {
            if (req.StateObj == this)
                OnReceivedPart(req, percent, bytePerSecondsAvg, false);
        }
        /// <summary>
        /// Override this for extended functionality
        /// </summary>
        /// <returns>returns true if can do next step</returns>
        protected virtual bool OnReceived(MessageContext context, MessageRequest request)
        {
            // By default every reply advances to the next entry.
            return true;
        }
        protected virtual void OnReceivedPart(MessageRequest request, float percent, float bytePerSecondsAvg, bool received)
        {
        }
    }
}
