/*
 * Handles one client connection on the server: it drains the connection's incoming queue and sends
 * each message to the session manager, the mail server, the file transfer objects or the server's
 * events, according to its type. The constructor subscribes to the connection's events. Init must
 * then be called to handle messages that were queued before the subscription. The ServerRequest
 * and ServerLoginAck handshake binds the connection to a session GUID, and later traffic is
 * reported to the session manager under that GUID. Active outgoing file transfers are kept in
 * fileSendList, so that incoming file parts can be matched to them by message id.
 */
using System;
using System.Collections;

using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Server
{
	public class MessageTask
	{
		protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageTask");

		/// <summary>
		/// Shared by every task, so ids are unique across tasks. The first id is 0.
		/// </summary>
		private static int maxId = -1;

		public DateTime LastReceived
		{
			get
			{
				return lastReceived;
			}
		}

		public bool IsPermanent
		{
			get
			{
				return isPermanent;
			}
		}

		//isPermanent
		public event EventHandler IsPermanentChanged;

		public int ReceivedCount
		{
			get
			{
				return receivedCount;
			}
		}

		public MessageConnection Connection
		{
			get
			{
				return conn;
			}
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Passed by ref to ReceivedMessages.Get, which updates it as each message is taken.
		/// </summary>
		private DateTime lastReceived;
		private MessageServer server;
		private MessageConnection conn;
		private int id;

		//isPermanent
		private bool isPermanent = false;
		/// <summary>
		/// Outgoing transfers that are still running; each is removed by sender_Finited when it
		/// ends.
		/// </summary>
		private ArrayList fileSendList = new ArrayList();
		private int receivedCount = 0;

		public MessageTask(MessageServer server, MessageConnection conn)
		{
			this.conn = conn;
			this.server = server;
			id = GetNextId();


			lastReceived = System.DateTime.Now;

			conn.MessageSended += new MessageConnectionHandler(conn_MessageSessionSended);
			conn.ReceivedMessagesChanged += new EventHandler(conn_ReceivedMessagesChanged);
		}
		//isPermanent
		public void Init()
		{
			//manually call if messages pending
			if(conn.ReceivedMessages.Count > 0)conn_ReceivedMessagesChanged(conn, EventArgs.Empty);
		}

		public void Close()
		{
			conn.Close();
		}

		public void Send(NetMessage msg)
		{
			conn.Send(msg);
		}

		/// <summary>
		/// Loops until the queue is empty, so one change notification handles every pending
		/// message.
		/// </summary>
		private void conn_ReceivedMessagesChanged(object source, EventArgs e)
		{
			DateTime now = System.DateTime.Now;
			
			while(conn.ReceivedMessages.Count > 0)
			{
				NetMessage msg = null;
				try
				{
					// The count is raised before Get, so a message counts even if taking or
					// handling it throws.
					receivedCount++;
					msg = conn.ReceivedMessages.Get(ref lastReceived);

					//non logghiamo richieste server che sono
					//troppo frequenti
					if(msg is SystemMessage)
					{
						SystemMessage sm = (SystemMessage)msg;
						
						if(sm.SystemType != SystemMessageType.EMailReq &&
							sm.SystemType != SystemMessageType.ServerRequest)
							log.Debug("Receive message2: " + msg);
					}
					else
					{
						log.Debug("Receive message1: " + msg);
					}

					// cross internalFramework callback
					server.Engine.FireTaskReceived(this, msg);

					if(msg is SystemMessage)
					{
						SystemMessage sm = (SystemMessage)msg;
						
						if(sm.SystemType == SystemMessageType.ServerRequest)
						{
							// Send server session ready
							if(server.SessionManager.HaveSession(conn, sm))
							{
								conn.Session = new Guid(sm.Session);
								server.SessionManager.Received(conn.Session, msg);

								conn.Send( 
									new SystemMessage(
										sm.Session,
										SystemMessageType.ServerReady
										)
									);
							}
							// Send server login request
							else
							{
								conn.Send( 
									new SystemMessage(
										sm.Session,
										SystemMessageType.ServerLoginReq
										)
									);
							}
							
						}
						else if(sm.SystemType == SystemMessageType.ServerLoginAck)
						{
							// OK binds the session and replies ServerReady, and each known failure
							// sends ServerLoginError with a reason. Any other result sends no
							// reply.
							LoginSessionResult re = server.SessionManager.LoginSession(conn, sm);
							if(re == LoginSessionResult.OK)
							{
								conn.Session = new Guid(sm.Session);;
								server.SessionManager.Received(conn.Session, msg);
								conn.Send(new SystemMessage(sm.Session, SystemMessageType.ServerReady));
							}
							else if(re == LoginSessionResult.UserUnknown)
							{
								conn.Send(new SystemMessage(
									sm.Session,
									SystemMessageType.ServerLoginError,
									new string[] { "Bad user" }
									));
							}
							else if(re == LoginSessionResult.PasswordWrong)
							{
								conn.Send(new SystemMessage(
									sm.Session,
									SystemMessageType.ServerLoginError,
									new string[] { "Bad password" }
									));
							}
							else if(re == LoginSessionResult.UserConnected)
							{
								conn.Send(new SystemMessage(
									sm.Session,
									SystemMessageType.ServerLoginError,
									new string[] { "User connected from another client" }
									));
							}
						}
						else if(sm.SystemType == SystemMessageType.FileSendRequest)
						{
							// Params[1], Params[0] and Params[2] (parsed as an int) configure the
							// transfer. It is listed before Start so that parts arriving for it
							// can be matched.
							FileTransferSender sender = new FileTransferSender(
								conn,
								sm.Params[1],
								sm.Params[0],
								Convert.ToInt32(sm.Params[2])
								);

							sender.Finited +=new FileTransferSenderHandler(sender_Finited);
							fileSendList.Add(sender);

							sender.Start();
						}
						else if(sm.SystemType == SystemMessageType.EMailReq)
						{
							server.MailServer.RequestMail(conn, sm.Params[0]);
							conn.Send(new SystemMessage(sm.Session, SystemMessageType.EMailAck, new string[] { "" + sm.MessageID } ) );
						}
						else if(sm.SystemType == SystemMessageType.EMailDoneNotify)
						{
							server.MailServer.SendMailDone(conn, sm.Params[0]);
							conn.Send(new SystemMessage(sm.Session, SystemMessageType.EMailDoneAck, new string[] { "" + sm.MessageID } ) );
						}
						//isPermanent
						else if(sm.SystemType == SystemMessageType.PermanentConnectionReq)
						{
							// Only sets the flag and raises IsPermanentChanged; nothing in this
							// class reads it.
							isPermanent = true;
							if(IsPermanentChanged != null) IsPermanentChanged(this, EventArgs.Empty);
							conn.Send(new SystemMessage(
								sm.Session,
								SystemMessageType.PermanentConnectionAck,
								new string[] { }
								));
						}
						else if(sm.SystemType == SystemMessageType.CloseConnectionReq)
						{
							// The session is looked up by the message's GUID and closed through
							// the manager, which raises SessionClosed.
							MessageServerSession session = server.SessionManager.GetSession(new Guid(sm.Session));
							server.SessionManager.Close(session);
						}

					} 
					else if(msg is FilePartMessage)
					{
						server.SessionManager.Received(conn.Session, msg);

						bool found = false;

						// Parts whose MessageID matches an active sender go to that sender. Any
						// others go to the shared FileTransferReceiver.
						foreach(FileTransferSender sender in fileSendList)
						{
							if(sender.MessageID == msg.MessageID)
							{
								
								sender.MessageReceived((FilePartMessage)msg);
								found = true;
								break;
							}
						}

						if(!found) FileTransferReceiver.Singleton.Receive(conn, (FilePartMessage)msg);
					}
					else if(msg is FileCommandMessage)
					{
						FileCommandMessage fcm = (FileCommandMessage)msg;
						server.SessionManager.Received(conn.Session, msg);
						server.MessageFileCommandProvider.OnReceive(conn, fcm);
					}
					else if(msg is RPCMessage)
					{
						server.SessionManager.Received(conn.Session, msg);
						server.FireRPCReceived(conn, (RPCMessage)msg);
					}
					else if(msg is EMailMessage)
					{
						server.SessionManager.Received(conn.Session, msg);
						server.MailServer.Send(((EMailMessage)msg).EMail);
						// The ack uses the GUID already bound to the connection, not a GUID from
						// the message.
						conn.Send(new SystemMessage(conn.Session.ToByteArray(), SystemMessageType.EMailAck));
					}
					else
					{
						server.SessionManager.Received(conn.Session, msg);
						server.FireMessageReceived(conn, msg);
					}
				}
				catch(Exception ex)
				{
					if(msg != null)
					{
						log.Error(msg.MessageID + " "+ ex.ToString());
						conn.Send(new ErrorMessage(msg.MessageID ,ErrorMessageType.Generic, ex.ToString()) );
					}
					else log.Error(ex.ToString());
				}
			}
		}

		private void conn_MessageSessionSended(object sender, NetMessage msg)
		{
			// Before login binds a session the GUID is empty, so sends are not reported.
			if(conn.Session != Guid.Empty)
				server.SessionManager.Sended(conn.Session, msg);

		}

		/// <summary>
		/// Ends a file transfer. On error it logs and sends an ErrorMessage with the transfer's
		/// message id; otherwise it sends FileSendFinited.
		/// </summary>
		private void sender_Finited(FileTransferSender sender, MessageConnection conn, bool error, string errorDesc)
		{
			fileSendList.Remove(sender);
			
			if(error)
			{
				log.Error(errorDesc);
				conn.Send(new ErrorMessage(sender.MessageID, ErrorMessageType.Generic, errorDesc));
			}
			else
			{
				conn.Send(new SystemMessage(
					conn.Session.ToByteArray(), 
					SystemMessageType.FileSendFinited));
			}
		}

		private static int GetNextId()
		{
			// After int.MaxValue the counter wraps to 0 instead of overflowing.
			if(maxId == int.MaxValue)
				maxId = 0;
			else
				maxId ++;

			return maxId;
		}
	}
}
