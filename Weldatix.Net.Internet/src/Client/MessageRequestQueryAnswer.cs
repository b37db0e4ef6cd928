/*
 * Plain request and answer: Process sends the request, and Receive keeps the first Response-type
 * message, marks the request Ended and closes the connection if asked. Other message types are
 * ignored. Abort always returns true.
 */
namespace Weldatix.Net.Internet.Client
{
	public class MessageRequestQueryAnswer : MessageRequest {
		#region fields
		private NetMessage request;
		private NetMessage response;
		#endregion
		#region methods
		public NetMessage Request {
			get { return request; }
		}
		public NetMessage Response {
			get { return response; }
		}
		/// <summary>
		/// The request's own MessageID becomes this exchange's ID.
		/// </summary>
		public MessageRequestQueryAnswer(MessageContext context, NetMessage request) : base(context, request.MessageID) {
			this.request = request;
		}
		public MessageRequestQueryAnswer(MessageContext context, NetMessage request, object stateObj) : base(context, request.MessageID) {
			this.request = request;
			StateObj = stateObj;
		}
		public override void Process(MessageConnection conn) {
			ActionDone();
			conn.Send(request);
		}
		public override void Receive(MessageConnection conn, NetMessage msg, bool closeConnection) {
			if(msg.MessageType == NetMessageType.Response) {
				ActionDone();
				response = msg;
				State = MessageRequestState.Ended;
				if(closeConnection)
					conn.Close();
			}
		}
		public override bool Abort() {
			return true;
		}
		public override string ToString() {
			// For example "QA " plus the request text, then "->" and the response once one exists.
			return "QA " + request.ToString() + (response != null ? "->" + response.ToString() : "");
		}
		#endregion
	}
}
