/*
 * Sends an RPC request and, on a Response-type message, stores it, marks the request Ended and
 * passes the return object to the supplied handler.
 */
using System;

namespace Weldatix.Net.Internet.Client
{
	public class MessageRequestRPC : MessageRequest {
		#region fields
		protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageRequestRPC");
		private NetMessage request;
		private NetMessage response;

		private MessageContextRPCHandler returnHandler;
		#endregion
		#region methods
		public NetMessage Request {
			get { return request; }
		}
		public NetMessage Response {
			get { return response; }
		}
		public MessageRequestRPC(MessageContext context, NetMessage request, MessageContextRPCHandler returnHandler) : base(context, request.MessageID) {
			this.request = request;
			this.returnHandler = returnHandler;
		}
		public override void Process(MessageConnection conn) {
			ActionDone();
			conn.Send(request);
		}
		public override void Receive(MessageConnection conn, NetMessage msg, bool closeConnection) {
			if(msg.MessageType == NetMessageType.Response) {
				ActionDone();
				response = msg;
				// State and connection are settled before the handler runs, so it sees a finished
				// request.
				State = MessageRequestState.Ended;
				if(closeConnection)
					conn.Close();
				// A response that is not an RPCMessageResponse still ends the request without
				// calling the handler. Handler exceptions are logged and not passed to the caller
				// of Receive.
				try {
					if(returnHandler != null && msg is Weldatix.Net.Internet.Messages.RPCMessageResponse)
						returnHandler(Context, this, ((Weldatix.Net.Internet.Messages.RPCMessageResponse)msg).ReturnObj);
				} catch(Exception ex) {
					log.Error(ex.ToString());
				}
			}
		}
		public override bool Abort() {
			return true;
		}
		#endregion
	}
}
