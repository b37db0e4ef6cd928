/*
 * Tracks logged-in client sessions for a message server, keyed by the client GUID carried in
 * system messages, and raises events as sessions start, relog, time out or close. Two hashtables
 * hold the state: sessionMap maps each GUID to its session, and sessionIdMap maps the same GUID to
 * a small integer id for admin lookup and listing. Every read or change of either map is done
 * under a lock on sessionMap. Login flows through LoginSession, which uses IsValidConnection and
 * the server's login handler. Periodic Tick calls expire idle sessions, and Received and Sended
 * pass traffic to the matching session.
 */
using System;
using System.Collections;
using System.Threading;

using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;

using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Server
{
	public class MessageServerSessionManager
	{
		protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageServerSessionManager");
		private MessageServer server;
		/// <summary>
		/// Maps each session's ClientGUID to the integer id from GetNextId; it is kept in step with
		/// sessionMap and guarded by sessionMap's lock.
		/// </summary>
		private Hashtable sessionMap;
		private Hashtable sessionIdMap;
		private int maxId;

		public int Count
		{
			get
			{
				return sessionMap.Count;
			}
		}

		public MessageServer Server
		{
			get
			{
				return server;
			}
		}

		public MessageServerSessionManager(MessageServer server)
		{
			this.server = server;

			sessionMap = new Hashtable();
			sessionIdMap = new Hashtable();
			maxId = 0;
		}

		/// <summary>
		/// Only sessionMap is emptied here; no session is closed and no event is raised.
		/// </summary>
		public void End()
		{
			sessionMap.Clear();
		}

		/// <summary>
		/// Expires every session idle for more than Config.SessionTimeout minutes. For example,
		/// with a timeout of 30 and a last access 31 minutes before now, the session is removed.
		/// </summary>
		public void Tick(DateTime now)
		{
			try
			{
				// Expired sessions are gathered first and removed in a second pass, because
				// removing from a Hashtable while enumerating it invalidates the enumerator.
				ArrayList delSessionMap = new ArrayList();
				lock(sessionMap)
				{
					foreach(MessageServerSession session in sessionMap.Values)
					{
						if(now.Subtract(session.LastSessionAccess).TotalMinutes > server.Config.SessionTimeout)
							delSessionMap.Add(session);
					}

					foreach(MessageServerSession session in delSessionMap)
					{
						log.Debug("Remove session "+session.ClientGUID+", "+session.User);

						// Each session leaves both maps before SessionTimeout is raised, so
						// handlers no longer find it by GUID or id.
						if(sessionMap.Contains(session.ClientGUID)) sessionMap.Remove(session.ClientGUID);
						if(sessionIdMap.Contains(session.ClientGUID)) sessionIdMap.Remove(session.ClientGUID);
					
						log.Debug("Timeout event");
						if(SessionTimeout != null) SessionTimeout(this, session);

						log.Debug("Close");
						session.Close();

						log.Debug("Remove session "+session.ClientGUID+", "+session.User+" DONE");
					}
				}
			}
			catch(Exception ex)
			{
				// A throw from a handler or Close is logged and swallowed, and it also skips the
				// remaining expired sessions until the next tick.
				log.Error(ex.ToString());
			}
		}

		/// <summary>
		/// Check if server have a session
		/// </summary>
		public bool HaveSession(MessageConnection conn, SystemMessage msg)
		{
			MessageServerSession session;
			// Only the lookup is locked, so Access and the SessionRelogged handlers run outside
			// the lock.
			lock(sessionMap)
				session = (MessageServerSession)sessionMap[new Guid(msg.Session)];

			if(session == null) return false;
			else
			{
				session.Access(conn);
				if(SessionRelogged != null) SessionRelogged(this, session);
				return true;
			}
		}

		/// <summary>
		/// Login session, if exists raise session manually closed for the old one,
		/// then raise session started
		/// </summary>
		/// <remarks>
		/// Sequence diagram for login
		/// 
		///						server			client
		///	
		///		SessionRequest		    --->
		///				
		///						<---			SessionLoginRequest
		///		
		///		LoginAck			    --->
		///				
		///						<---			SessionReady
		/// </remarks>
		public LoginSessionResult LoginSession(MessageConnection conn, SystemMessage msg)
		{
			lock(sessionMap)
			{
				// The MAC address (Params[2]) and the login type (Params[3]) are optional and
				// default to "" and 0. A non-numeric Params[3] makes byte.Parse throw to the
				// caller.
				string mac = (msg.Params.Length >= 3 ? msg.Params[2] : "");
				byte loginType = (msg.Params.Length >= 4 ? byte.Parse(msg.Params[3]) : (byte)0);

				// A connection that fails the check is reported as UserConnected, and the login
				// handler is never called.
				if(!IsValidConnection(msg.Params[0], conn.RemoteHost.Address.ToString(), mac)) 
					return LoginSessionResult.UserConnected;

				string userLogged;
				LoginSessionResult res = server.FireLoginRequest(conn, msg.Params[0], msg.Params[1], mac, loginType, out userLogged);
				
				if(res == LoginSessionResult.OK)
				{
					MessageServerSession session = new MessageServerSession(new Guid(msg.Session));
					session.User = userLogged;
					session.RemoteHost = conn.RemoteHost;
					session.Access(conn);
					session.MacAddress = mac;

					Guid sessionInternalId = new Guid(msg.Session);
					// A second login with the same GUID replaces the stored session and gives it a
					// new numeric id. Before that, SessionManuallyClosed is raised for the old
					// entry.
					if(sessionMap.ContainsKey(sessionInternalId))
					{
						log.Warn("overriting session "+ sessionInternalId);
						if(SessionManuallyClosed != null) SessionManuallyClosed(this, (MessageServerSession)sessionMap[sessionInternalId]);
					}

					sessionMap[sessionInternalId] = (session);
					sessionIdMap[sessionInternalId] = GetNextId();

					if(SessionStarted != null) SessionStarted(this, session);
					
				}
				return res;
			}
		}

		/// <summary>
		/// Returns false if a ValidateConnection handler rejects the connection. If the MAC is
		/// empty it returns true. Otherwise it returns false when any session of the same user that
		/// has a MAC came from another IP or MAC.
		/// </summary>
		public bool IsValidConnection(string userid, string ip, string macAddress)
		{		
			bool bIsValid = true;
			if (ValidateConnection != null)
				if (!ValidateConnection(userid, ip, macAddress))
				{
					log.Error("User connected to another server");
					return false;
				}

			if(macAddress == "") return true;
			lock(sessionMap)
			{
				foreach(MessageServerSession session in sessionMap.Values)
				{
					if(session.User != userid) 
						continue;
					else if(session.MacAddress == "") 
					{
						continue;	// Could happens if only smartclients are connected
					}
					if(ip != session.RemoteHost.Address.ToString() || macAddress!= session.MacAddress)
					{
						bIsValid = false;
					}
				}
			}
			if(!bIsValid)
			{
				log.Error("!!!!!!!!! ATTEMPT TO CONNECT FROM A NON VALID CLIENT: " + userid + " " + ip + " " + macAddress);
				return false;
			}
			return true;
		}

		public MessageServerSession GetSession(Guid sessionGUID)
		{
			lock(sessionMap)
				return (MessageServerSession)sessionMap[sessionGUID];
		}

		public IEnumerator SessionRecordList(MessageServerSessionManageRecordListHandler filter)
		{
			// The records are copied into a new list, so the returned enumerator is not affected
			// by later map changes. A null filter includes every session.
			ArrayList sessionList = new ArrayList();

			SessionRecord sr;
			lock(sessionMap)
			foreach(MessageServerSession session in sessionMap.Values)
			{
				if(filter != null && !filter(session)) continue;

				sr = new SessionRecord();
				sr.sessionId = (int)sessionIdMap[session.ClientGUID];
				sr.session = session;
				sessionList.Add(sr);
			}

			return sessionList.GetEnumerator();
		}

		/// <summary>
		/// Finds the GUID with a linear scan of sessionIdMap and throws if no entry has the id.
		/// </summary>
		public MessageServerSession GetSession(int Id)
		{
			Guid gid = Guid.Empty;
			lock(sessionMap)
			{
				foreach(DictionaryEntry de in sessionIdMap)
					if((int)de.Value == Id)
					{
						gid = (Guid)de.Key;
						break;
					}

				// Ids start at 0, so id 0 is valid; only an unmatched id leaves gid empty.
				if(gid == Guid.Empty) throw new Exception("Wrong session id");
				return (MessageServerSession)sessionMap[gid];
			}
		}

		public void Received(Guid sessionGUID, NetMessage msg)
		{
			MessageServerSession session;
			
			lock(sessionMap)
			{
				session = (MessageServerSession)sessionMap[sessionGUID];
			}
			
			// Traffic for a GUID with no session is ignored.
			if(session != null)
			{
				session.Received(msg);
				if(SessionMsgReceived != null) SessionMsgReceived(this, session, msg);
			}
		}

		public void Sended(Guid sessionGUID, NetMessage msg)
		{
			MessageServerSession session;
			
			lock(sessionMap)
				session = (MessageServerSession)sessionMap[sessionGUID];
			
			if(session != null)
			{
				session.Sended(msg);
				if(SessionMsgSended != null) SessionMsgSended(this, session, msg);
			}
		}
		
		public void Drop(int sessionId)
		{
			// GetSession takes the same lock again. Monitor locks are re-entrant, so this does not
			// block.
			lock(sessionMap)
			{
				MessageServerSession session = GetSession(sessionId);
				sessionIdMap.Remove(session.ClientGUID);
				sessionMap.Remove(session.ClientGUID);
				
				// Drop raises SessionManuallyClosed, while Close raises SessionClosed. Both remove
				// the maps' entries first and close the session last.
				if(SessionManuallyClosed != null) SessionManuallyClosed(this, session);
				
				session.Close();
			}
		}

		public void Close(MessageServerSession session)
		{
			lock(sessionMap)
			{
				sessionIdMap.Remove(session.ClientGUID);
				sessionMap.Remove(session.ClientGUID);

				if(SessionClosed != null) SessionClosed(this, session);

				session.Close();
			}
		}

		/// <summary>
		/// Numeric ids rise from 0 and are never reused.
		/// </summary>
		private int GetNextId()
		{
			int i = maxId;
			maxId++;
			return i;
		}
		public event MessageServerSessionManagerHandler SessionRelogged;
		/// <summary>
		/// Session started
		/// </summary>
		public event MessageServerSessionManagerHandler SessionStarted;
		/// <summary>
		/// Session timeouted
		/// </summary>
		public event MessageServerSessionManagerHandler SessionTimeout;
		/// <summary>
		/// Session closed
		/// </summary>
		public event MessageServerSessionManagerHandler SessionClosed;
		/// <summary>
		/// Session closed manually
		/// </summary>
		public event MessageServerSessionManagerHandler SessionManuallyClosed;

		public event MessageServerSessionManagerMessageHandler SessionMsgReceived;
		public event MessageServerSessionManagerMessageHandler SessionMsgSended;

		public event MessageServerSessionManageConection ValidateConnection;
	}
}
