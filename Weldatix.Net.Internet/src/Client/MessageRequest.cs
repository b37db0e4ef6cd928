/*
 * Base for one exchange tracked by a MessageContext. It holds the message ID, lifecycle state,
 * error details, the caller's state object and the last activity time. Subclasses implement
 * Process to send, Receive to handle incoming messages and Abort; they call ActionDone to refresh
 * LastActionTime.
 */
using System;

namespace Weldatix.Net.Internet.Client {
	public abstract class MessageRequest {
		#region fields
		/// <summary>
		/// Set by Close before it calls Abort, so an override can tell a final close from an abort
		/// that may retry.
		/// </summary>
		protected bool closed = false;

		private Weldatix.Net.Internet.Messages.ErrorMessageType errorType = Weldatix.Net.Internet.Messages.ErrorMessageType.None;
		private MessageContext context = null;

		private DateTime lastActionTime;
		internal MessageRequestTask assignedTask = null;
		private int messageID;
		
		private MessageRequestState state;

		private string errorDescription;

		private object stateObj;
		#endregion
		#region methods
		public DateTime LastActionTime { 
			get { return lastActionTime; }
		}
		public int MessageID {
			get { return messageID; }
		}
		public MessageContext Context {
			get { return context; }
		}
		public Weldatix.Net.Internet.Messages.ErrorMessageType ErrorType {
			get { return errorType; }
		}
		public string ErrorDescription {
			get { return errorDescription; }
		}
		public bool HaveError {
			// Any of three states counts as an error. SetError alone does not make this true;
			// State must also change.
			get {
				return state == MessageRequestState.Error || state == MessageRequestState.LoginTimeout || state == MessageRequestState.RequestTimeout;
			}
		}
		public MessageRequestState State { 
			get { return state; }
			set {
				if(state != value) {
					state = value;
					if(StateChanged != null)
						StateChanged(this, EventArgs.Empty);
				}
			}
		}

		public object StateObj { 
			get { return stateObj; }
			set { stateObj = value; }
		}

		public bool HaveCommandResponse {
			get {
				// False for any other request type, and while Response is still null.
				return (this is MessageRequestQueryAnswer) && ((MessageRequestQueryAnswer)this).Response is Weldatix.Net.Internet.Messages.CommandMessage;
			}
		}
		public event EventHandler StateChanged;

		public MessageRequest(MessageContext context, int messageID) {
			this.context = context;
			this.messageID = messageID;
			state = MessageRequestState.Created;
			stateObj = null;
			lastActionTime = DateTime.Now;
		}

		public abstract void Process(MessageConnection conn);
		public abstract void Receive(MessageConnection conn, NetMessage msg, bool closeConnection);
		public abstract bool Abort();
		public void ActionDone() {
			lastActionTime = DateTime.Now;
		}
		public void FireSendedMessage(MessageConnection conn, NetMessage msg) {
			context.FireSendedMessage(this, conn, msg);
		}
		public void FireReceiveMessage(MessageConnection conn, NetMessage msg) {
			context.FireReceivedMessage(this, conn, msg);
		}
		public void SetError(Weldatix.Net.Internet.Messages.ErrorMessageType errorType, string desc) {
			this.errorType = errorType;
			errorDescription = desc;
		}
		/// <summary>
		/// Order matters: closed is set first for Abort, and the error details are stored before
		/// State changes, so StateChanged listeners see the "Closed" description. Abort's return
		/// value is ignored here.
		/// </summary>
		public void Close() {
			closed = true;
			Abort();
			SetError(Weldatix.Net.Internet.Messages.ErrorMessageType.Generic, "Closed");
			State = MessageRequestState.Error;
		}

		public override string ToString() {
			// For example "MessageRequestRPC ID=5 S=Ended", using the runtime type name.
			return this.GetType().Name + " ID=" + messageID + " S=" + State;
		}
		#endregion
	}
}
