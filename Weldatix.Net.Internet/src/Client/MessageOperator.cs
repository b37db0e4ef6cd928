/*
 * Runs a subclass's queued work (messages, commands, RPC calls, HTTP queries, file transfers and
 * bulk steps) one entry at a time over a MessageContext. Subclasses enqueue through the protected
 * Add methods. Each of those calls Elab, which dequeues only when no entry is active and
 * dispatches it with this operator as the state object. Context and HTTP replies are matched back
 * by that state object. OnReceived, OnHttpReceived or OnBulk then decides whether the entry is
 * finished; if so the active entry is cleared and Elab runs again. Start must follow setting
 * MessageContext, because it creates the queue and subscribes to the context's events.
 */
using System;
using System.Collections;

namespace Weldatix.Net.Internet.Client {
	public class MessageOperator : IDisposable {
		#region fields
        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageOperator");
		private bool disposed = false;

		/// <summary>
		/// The entry currently dispatched and awaiting completion; while it is non-null Elab
		/// dispatches nothing, and null means the next queued entry may start.
		/// </summary>
		private MessageOperatorEntry activeEntry = null;
		private object handler;

		private MessageContext context;
		private Queue queue;
		/// <summary>
		/// Set to the matching request by context_MessageReceived and reset to null by the HTTP
		/// callback, since an HTTP reply carries no MessageRequest.
		/// </summary>
		private MessageRequest lastReceived;
		private MessageOperatorState state;
		#endregion

		#region methods
		internal object Handler {
			get { return handler; }
			set { handler = value; }
		}

		public MessageContext MessageContext {
			get { return context; }
			set { context = value; }
		}
		public MessageRequest LastReceived {
			get { return lastReceived; }
		}
		public MessageOperatorState State {
			get { return state; }
			// Hooks fire only on a real change, with _OnStateChanged running before StateChanged.
			// Code that writes the field directly (Start, Clear, the error paths) bypasses this.
			set { 
				if(state != value) {
					state = value;
					_OnStateChanged();
					if(StateChanged != null)
						StateChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler StateChanged;
		
		public MessageOperator() {
			state = MessageOperatorState.Init;
		}
		/// <summary>
		/// Precondition: MessageContext is set. Every Add method locks the queue created here, so
		/// none may be called before Start. Running is written to the field, so no StateChanged is
		/// raised.
		/// </summary>
		internal void Start() {
			queue = new Queue();
			state = MessageOperatorState.Running;

			context.MessageReceived += new MessageContextRequestHandler(context_MessageReceived);
			context.MessagePartReceived += new MessageContextProcessedPartHandler(context_MessagePartReceived);
			context.MessagePartSended += new MessageContextProcessedPartHandler(context_MessagePartSended);

			OnStarting();
		}
		protected virtual void OnStarting() {

		}
        protected virtual void _OnStateChanged()
        {

        }

		/// <summary>
		/// Setting disposed makes Elab and DoStep stop dispatching. Removing fresh delegates works
		/// because delegate equality compares target and method.
		/// </summary>
		public void Dispose() {
			disposed = true;

			context.MessageReceived -= new MessageContextRequestHandler(context_MessageReceived);
			context.MessagePartReceived -= new MessageContextProcessedPartHandler(context_MessagePartReceived);
			context.MessagePartSended -= new MessageContextProcessedPartHandler(context_MessagePartSended);
		}
		/// <summary>
		/// Drops pending and active entries and writes Init straight to the field, so no
		/// StateChanged is raised; the error paths call this after notifying.
		/// </summary>
		public virtual void Clear() {
			queue.Clear();
			activeEntry = null;
			state = MessageOperatorState.Init;
		}
		/// <summary>
		/// Unlike Clear, goes through the State property, so Aborted raises _OnStateChanged and
		/// StateChanged.
		/// </summary>
		public virtual void Abort() {
			queue.Clear();
			activeEntry = null;
			State = MessageOperatorState.Aborted;
		}
		

		/// <summary>
		/// Enqueues an entry with no payload, then tries to dispatch. Like every Add method, it
		/// enqueues under the lock and calls Elab outside it, so the entry just waits if another is
		/// active.
		/// </summary>
		protected void AddBulk() {
			lock(queue)
				queue.Enqueue(new MessageOperatorEntry());
			Elab();
		}
		protected void Add(NetMessage msg) {
			lock(queue)
				queue.Enqueue(new MessageOperatorEntry(msg));
			Elab();
		}
		protected void AddCommand(int cmd, string[] args) {
			lock(queue)
				queue.Enqueue(new MessageOperatorEntry(new Weldatix.Net.Internet.Messages.CommandMessage(cmd, args)));
			Elab();
		}
		protected void AddRemoteCall(string uri, string method, object[] args) {
			Weldatix.Net.Internet.Messages.RPCMessage msg;
			lock(queue) {
				msg = new Weldatix.Net.Internet.Messages.RPCMessage(uri, method, args);
				queue.Enqueue(new MessageOperatorEntry(msg));
			}
			Elab();
		}
		protected void AddHttpQuery(Weldatix.Net.Internet.HTTP.HttpQueryQueue httpQueue, string uri, string method, object[] args) {
			Weldatix.Net.Internet.HTTP.HttpQuery msg;
			lock(queue) {
				msg = new Weldatix.Net.Internet.HTTP.HttpQuery(httpQueue, uri, method, args);
				queue.Enqueue(new MessageOperatorEntry(msg));
			}
			Elab();
		}

		protected void DownloadFile(string localFilePath, string remoteFilePath) {
			lock(queue)
				queue.Enqueue(new MessageOperatorEntry(MessageOperatorEntryType.Download, localFilePath, remoteFilePath));
			Elab();
		}
		protected void UploadFile(string localFilePath, string remoteFilePath) {
			lock(queue)
				queue.Enqueue(new MessageOperatorEntry(MessageOperatorEntryType.Upload, localFilePath, remoteFilePath));
			Elab();
		}
		
		/// <summary>
		/// Lets a subclass finish the active entry itself, for example after OnReceived or OnBulk
		/// returned false, and move on to the next one.
		/// </summary>
		protected void DoStep() {
			if(activeEntry != null && !disposed) {
				activeEntry = null;
				Elab();
			}
		}
		/// <summary>
		/// Example: with A and B queued and nothing active, the first call dequeues A and
		/// dispatches it. Adds made while A is active find idle false and return. A reply that
		/// completes A clears activeEntry and calls Elab, which dispatches B. After B completes,
		/// the queue is empty and State becomes Done.
		/// </summary>
		private void Elab() {
			MessageOperatorEntry entry = null;
			bool idle;
			lock(queue) {
				// Count, Dequeue and the claim of the active entry happen under the queue lock
				// that the Add methods use.
				idle = activeEntry == null && !disposed;
				if(idle && queue.Count > 0)
					entry = activeEntry = (MessageOperatorEntry)queue.Dequeue();
			}
			if(idle) {
				if(entry != null) {
					if(activeEntry != null) {
						if(activeEntry.Type == MessageOperatorEntryType.Message)
							context.SendMessage(activeEntry.Message, this);
						else if(activeEntry.Type == MessageOperatorEntryType.Download)
							context.DownloadFile(activeEntry.LocalFilePath, activeEntry.RemoteFilePath, this);
						else if(activeEntry.Type == MessageOperatorEntryType.Upload)
							context.UploadFile(activeEntry.LocalFilePath, activeEntry.RemoteFilePath, this);
						else if(activeEntry.Type == MessageOperatorEntryType.Bulk) {
							// A true result completes the bulk step synchronously and recurses to
							// the next entry. False leaves it active until DoStep.
							if(OnBulk()) {
								activeEntry = null;
								Elab();
							}
						} else if(activeEntry.Type == MessageOperatorEntryType.HttpQuery) {
							// The reply comes back through http_MessageReceived with this operator
							// as its state argument.
							activeEntry.httpQuery.Queue.SendRemoteCall(activeEntry.httpQuery.Uri, activeEntry.httpQuery.Method, activeEntry.httpQuery.Args, new Weldatix.Net.Internet.HTTP.HttpObjectQueryCallback(http_MessageReceived), this);
						}
					}
				} else {
					// Reached only when idle with an empty queue; the property raises events only
					// the first time Done is set.
					State = MessageOperatorState.Done;
				}
			}
		}


		protected virtual void OnError() {
		}

		protected virtual bool OnBulk() {
			return true;
		}

		/// <summary>
		/// The context raises this for every request, so only replies whose StateObj is this
		/// operator, arriving while an entry is active, are handled. On error the field is written
		/// directly so OnError runs before the hooks. Clear then resets to Init, so StateChanged
		/// handlers still read Error.
		/// </summary>
		private void context_MessageReceived(MessageContext context, MessageRequest request) {
			if(activeEntry != null && request.StateObj == this) {
				lastReceived = request;
				if(request.HaveError) {
					state = MessageOperatorState.Error;
					OnError();
					_OnStateChanged();
					if(StateChanged != null)
						StateChanged(this, EventArgs.Empty);
					Clear();
				} else {
					try {
						// True completes the entry and advances the queue; false keeps it active
						// until DoStep or a later reply.
						if(OnReceived(context, request)) {
							activeEntry = null;
							Elab();
						}
					} catch(Exception ex) {
                        log.Error(ex.ToString());
						// An exception from the subclass is logged, recorded on the request and
						// then handled like an error reply.
						request.SetError(Weldatix.Net.Internet.Messages.ErrorMessageType.Generic, ex.ToString());
						state = MessageOperatorState.Error;
						OnError();
						_OnStateChanged();
						if(StateChanged != null)
							StateChanged(this, EventArgs.Empty);
						Clear();
					}
				}
			}
		}

		/// <summary>
		/// The parameter named state shadows the field, hence this.state below. The error handling
		/// mirrors context_MessageReceived.
		/// </summary>
		private void http_MessageReceived(object result, object state, Weldatix.Net.Internet.HTTP.HttpObjectQueryRequestState queryState, bool error) {
			if(activeEntry != null && state == this) {
				lastReceived = null;
				if(error) {
					this.state = MessageOperatorState.Error;
					OnError();
					_OnStateChanged();
					if(StateChanged != null)
						StateChanged(this, EventArgs.Empty);
					Clear();
				} else {
					try {
						if(OnHttpReceived(result, queryState)) {
							activeEntry = null;
							Elab();
						}
					} catch(Exception ex) {
						log.Error(ex.ToString());
						this.state = MessageOperatorState.Error;
						OnError();
						_OnStateChanged();
						if(StateChanged != null)
							StateChanged(this, EventArgs.Empty);
						Clear();
					}
				}
			}
		}

		/// <summary>
		/// Progress events are not filtered by StateObj, so overrides see parts of every request on
		/// the context; the flag is true for incoming and false for outgoing.
		/// </summary>
		private void context_MessagePartReceived(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg) {
			OnReceivedPart(req, percent, bytePerSecondsAvg, true);
		}
		private void context_MessagePartSended(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg) {
			OnReceivedPart(req, percent, bytePerSecondsAvg, false);
		}

		/// <summary>
		/// The default treats every reply as completing its entry.
		/// </summary>
		protected virtual bool OnReceived(MessageContext context, MessageRequest request) {
			return true;
		}
		protected virtual bool OnHttpReceived(object result, Weldatix.Net.Internet.HTTP.HttpObjectQueryRequestState queryState) {
			return true;
		}
		protected virtual void OnReceivedPart(MessageRequest request, float percent, float bytePerSecondsAvg, bool received) {
		}
		#endregion
	}
}
