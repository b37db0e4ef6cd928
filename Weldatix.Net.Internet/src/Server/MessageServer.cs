using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.History;

namespace Weldatix.Net.Internet.Server
{
	public class MessageServer
	{
		protected static ILog log = LogManager.GetLogger("MessageServer");
        private TcpListener listener;
        private string ip;
        private int port;

		private bool ancora = true;
		private Thread serverThread = null;
		private Thread tickThread = null;
        private RPCServer rpcServer = null;
		private MessageServerConfig msgServerConfig = null;
		private int sendTimeout = 60000; // in milisecondi

		public string Host
		{ 
			get{ return ip + ":" + port; }
		}

        private MailServer mailServer;
        /// <summary>Gets the mail server</summary>
        public MailServer MailServer
        {
            get { return mailServer; }
        }

        private MessageServerEngine engine;
        /// <summary>Get the engine's Server</summary>
        public MessageServerEngine Engine
        {
            get { return engine; }
        }

        private MessageServerSessionManager sessionManager;
        /// <summary>Get the session's Server</summary>
        public MessageServerSessionManager SessionManager
        {
            get { return sessionManager; }
        }

        /// <summary>Get the Server's Configuration</summary>
		public MessageServerConfig Config
		{
			get{ return msgServerConfig; }
		}

        private MessageFileCommandProvider messageFileCommandProvider;
        /// <summary>Get the file's commands manager</summary>
        public MessageFileCommandProvider MessageFileCommandProvider
        {
            get { return messageFileCommandProvider; }
        }

        /// <summary>Gets the remote procedure call server</summary>
        public RPCServer RPCServer
        {
            get { return rpcServer; }
        }

        /// <summary>Constructor</summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public MessageServer(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
            mailServer = new MailServer();

            msgServerConfig = new MessageServerConfig();

            // The engine constructor subscribes to NewConnection, so the engine always handles new
            // connections, ahead of any handler added later.
            engine = new MessageServerEngine(this);
            sessionManager = new MessageServerSessionManager(this);

            messageFileCommandProvider = new MessageFileCommandProvider();
            // Every MessageServer subscribes to the shared receiver, so each instance raises
            // FileReceived for every file it reports.
            FileTransferReceiver.Singleton.Received += new FileTransferReceiverHandler(Singleton_Received);
            rpcServer = new RPCServer();
		}

		/// <summary>Start the listener and the thread that receive clients.</summary>
        public void Start()
		{
			ancora = true;

            // A malformed ip throws here, before any thread is started.
            listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start();

			serverThread = new Thread(new ThreadStart(Run));
            // The id is assigned when the thread object is created, so a name like
            // "[12]MessageServer" is set before Start.
            serverThread.Name = "[" + serverThread.ManagedThreadId + "]MessageServer";
			serverThread.Start();

			tickThread = new Thread(new ThreadStart(Tick));
			tickThread.Name = "[" + tickThread.ManagedThreadId + "]MessageServer Tick";
			tickThread.Start();

            engine.Start();
		}

		/// <summary>Cancella il flag di continuazione del thread di listening, ma non elimina i gestori pendenti.</summary>
		public void StopListener()
		{
			// The flag is cleared before the listener is stopped, so that when the stop breaks the
			// blocked AcceptSocket call, the Run loop sees it and exits. Otherwise it would call
			// AcceptSocket again on a stopped listener, log the exception and loop without end.
			ancora = false;
			listener.Stop();
		}

		private void Tick()
		{
			while (ancora)
			{
				try
				{
					DateTime now = DateTime.Now;
					engine.Tick( now );
					sessionManager.Tick( now );
                    mailServer.Tick(now);

					// An exception from any Tick call skips this sleep, so the next round starts
					// at once. With no exception, the flag is seen only once a minute, which is
					// why End aborts this thread.
					Thread.Sleep( 60000 ); // 1 min
				}
				catch ( ThreadAbortException )
				{}
				catch ( Exception e )
				{
					log.Error( e.ToString() );
				}
			}
		}

        /// <summary>Main Thread. Here the code that receive the client</summary>
        public void Run()
		{
			while ( ancora )
			{
				try
				{
                    Socket s = listener.AcceptSocket();
                   if (s.Connected)
                   {
                       // A SendTimeout of 0 means no timeout. Only that case gets the 60000 ms
                       // default, and a value already set on the socket is kept.
                       if (s.SendTimeout == 0) s.SendTimeout = sendTimeout;
                       NetConnection conn = new NetConnection(s);
                       conn.HelloMsg = "Synolin Server 1.0";
                       MessageConnection msgConn = new MessageConnection(conn);
                       // The MessageConnection already exists here. A failed handshake closes the
                       // socket and raises no event.
                       if (!conn.WaitSync(false))
                       {
                           log.Debug(Host + " refuse connection, bad magic header ip: " + conn.RemoteHost);
                           conn.Close();
                           continue;
                       }

                       // la gestione della connessione/disconnessione viene fatta all'esterno
                       // questo perche' se di gestione si tratta, questa viene fatta su threads speciali con
                       // code apposite.
                       if (NewConnection != null) NewConnection(this, msgConn);
                   }
				}
                catch (System.Net.Sockets.SocketException se)
                {
                    // Winsock code 10004 is an interrupted blocking call. Because the loop tests
                    // ancora next, it ends only if the flag was cleared before the stop.
                    if (se.ErrorCode == 10004) // il metodo listener.accept() è stato chiamato su un listener stoppato
                    {                          // una specie di eccezzione thread aborted
                        log.Error("Blocking function accept socket aborted.");
                    }
                    else
                    {
                        log.Error(se.ToString());
                    }
                }
				catch ( ThreadAbortException )
				{}
				catch ( Exception e )
				{
					log.Error( e.ToString() );
				}
			}
		}

		/// <summary>Stop the listener and all threads.</summary>
		public void End()
		{
            engine.End();
            sessionManager.End();
			ancora = false;
			
			// A thread with a suspend pending is resumed before the abort.
			if ( serverThread != null && ( serverThread.ThreadState == ThreadState.SuspendRequested || serverThread.ThreadState == ThreadState.SuspendRequested ) )
			{
				serverThread.Resume();
			}
			try
			{
				// Any exception from Abort is swallowed, so shutdown still goes on to the tick
				// thread and the listener.
				if ( serverThread != null ) serverThread.Abort();
			}
			catch
			{}
			serverThread = null;


			if ( tickThread != null && ( tickThread.ThreadState == ThreadState.SuspendRequested || tickThread.ThreadState == ThreadState.SuspendRequested ) )
			{
				tickThread.Resume();
			}
			try
			{
				if ( tickThread != null ) tickThread.Abort();
			}
			catch
			{}
			tickThread = null;

			// The null check lets End run even if Start was never called. The engine and sessions
			// are ended before this in every case.
			if ( listener != null ) listener.Stop();
			listener = null;
		}

        #region Message Handlers

        /// <summary>Notify a new connection from a barcode client.</summary>
        public event MessageServerNewConnectionHandler NewConnection;
		internal void FireMessageReceived( MessageConnection conn, NetMessage msg )
		{
			if ( ReceiveMessage != null ) ReceiveMessage( this, conn, msg );

			// A CommandMessage raises both events, ReceiveMessage first.
			if ( msg is CommandMessage ) if ( ReceiveCommand != null ) ReceiveCommand( this, conn, (CommandMessage)msg );
		}

        /// <summary>Notify a message received from a barcode client.</summary>
        public event MessageServerReceiveCommandHandler ReceiveCommand;
        /// <summary>Notify a message received from a barcode client.</summary>
        public event MessageServerReceiveHandler ReceiveMessage;

        /// <summary>Invia a tutti i client che soddisfano il findhandler l'messaggio msg</summary>
        /// <param name="msg">messaggio da inviare</param>
        /// <param name="findHandler">criterio di ricezione</param>
        public void Send(NetMessage msg, MessageTaskManagerFindHandler findHandler, bool onlyPermanent)
		{
			engine.ActiveTasks.Send(msg, findHandler, onlyPermanent);
		}

        #endregion

        #region Login Handling
        /// <summary>Notify a login request from a barcode client.</summary>
        public event MessageServerLoginHandler LoginRequest;
        /// <summary>
        /// With no handler attached, every login is accepted and the user name is the login as
        /// given.
        /// </summary>
        internal LoginSessionResult FireLoginRequest(MessageConnection conn, string login, string password, string macAddress, byte loginMode, out string user)
        {
            if ( LoginRequest != null ) 
                return LoginRequest( this, conn, login, password, macAddress, loginMode, out user );
            user = login;
            return LoginSessionResult.OK;
        }
        #endregion

        #region RPC Handling
        /// <summary>Notify a RPC from a barcode client.</summary>
        public event MessageServerRPCHandler RemoteProcedureCall;
        internal void FireRPCReceived(MessageConnection conn, RPCMessage msg)
        {
            // The event only notifies. The call always goes to rpcServer, and a response is always
            // sent back on the same connection.
            if (RemoteProcedureCall != null) RemoteProcedureCall(this, conn, msg.Uri, msg.Method, msg.Args);
            object res = rpcServer.Call(msg.Uri, msg.Method, msg.Args);
            conn.Send( new RPCMessageResponse(msg, res) );
        }
        #endregion

        #region File Handling
        /// <summary>Notify a message received from a barcode client.</summary>
        public event MessageServerFileHandler FileReceived;
        private void Singleton_Received(object sender, MessageConnection conn, string file)
        {
            if (FileReceived != null) FileReceived(this, conn, file);
        }

        #endregion
	}

    #region Server Management Class

    public class MessageServerConfig
    {
        private int maxPendingConnections = 10;
        public int MaxPendingConnections
        {
            get { return maxPendingConnections; }
            set { maxPendingConnections = value; }
        }

        private int maxActiveConnections = 10;
        /// <summary>Massimo numero di connessioni attive contemporanee</summary>
        public int MaxActiveConnections
        {
            get { return maxActiveConnections; }
            set { maxActiveConnections = value; }
        }

        private int sessionTimeout = 1;
        /// <summary>Massimo numero di giorni di inattività per la sessione</summary>
        public int SessionTimeout
        {
            get { return sessionTimeout; }
            set { sessionTimeout = value; }
        }

        private bool networkActive = true;
        /// <summary>Attiva o no l'esecuzione dei task ed il listen delle richieste.</summary>
        public bool NetworkActive
        {
            get { return networkActive; }
            set { networkActive = value; }
        }
    }
    #endregion

    #region MessageServerEngine

    /// <summary>
    /// Motore di gestione delle connessioni ai client.
    /// Include un pipeline dove si inseriscono i client appena conessi in attesa di una gestione.
    /// Tali connessioni rimangono in questo thread fino a quando non vengono trasferite in un thread
    /// di gestione.
    /// </summary>
    public class MessageServerEngine
	{
		// FIELDS --------------------------------------------


        private MessageServer server;
		private MessageTaskManager activeTasks;
		private MessageConnectionWaitList pendingRequests;

        /// <summary>Task attivi gestiti dal motore</summary>
        public MessageTaskManager ActiveTasks
        {
            get { return activeTasks; }
        }

        /// <summary>Connessioni in attesa di uno slot attivo</summary>
        public MessageConnectionWaitList PendingRequests
        {
            get { return pendingRequests; }
        }

		/// <summary>
		/// Costruttore di default. Incapsula un oggetto motore per ogni server attivo.
		/// </summary>
        public MessageServerEngine(MessageServer server)
		{
			this.server = server;

			activeTasks = new MessageTaskManager( server );
			
			pendingRequests = new MessageConnectionWaitList();

            server.NewConnection += new MessageServerNewConnectionHandler(server_NewConnection);
		}

		/// <summary>Avvia la gestione delle connessioni</summary>
        public void Start()
		{
			activeTasks.Start();
		}

		/// <summary>Elimina tutte le connessioni gestite</summary>
        public void End()
		{
			activeTasks.End();
			// Waiting connections are dropped from the list without being closed and without
			// PendingRemoved.
			lock( pendingRequests )
			{
				pendingRequests.Clear();
			}
		}

		public void Tick( DateTime now )
		{
			activeTasks.Tick( now );
		}

        #region Events

        public event MessageServerEnginePendingHandler PendingDropped;
        public event MessageServerEnginePendingHandler PendingAdded;
        public event MessageServerEnginePendingHandler PendingRemoved;

        public event MessageServerEngineTaskReceiveHandler TaskReceived;
        public event MessageServerEngineTaskHandler TaskAdded;
        public event MessageServerEngineTaskHandler TaskRemoved;

		#endregion

        #region Events Callbacks

		/// <summary>
		/// Codice di gestione del evento di nuova conessione
		/// </summary>
        private void server_NewConnection(MessageServer sender, MessageConnection conn)
        {
			// Both limits are checked on every new connection. With the default of 10, the
			// eleventh waiting connection is refused with ServerFull. Eval runs in both branches,
			// so free active slots are filled at once.
			if ( pendingRequests.Count < server.Config.MaxPendingConnections && server.Config.NetworkActive )
			{
                // This is attached before the connection enters the wait list, so a client that
                // disconnects while still waiting is taken out of it.
                conn.StateChanged += new EventHandler(conn_StateChanged);

				lock( pendingRequests )
				{
					pendingRequests.Add( conn );
				}
				if ( PendingAdded != null ) PendingAdded( this, conn );
			}
			else
			{
				log.Debug( "Too many connections. Pending: " +  pendingRequests.Count + "/"  + server.Config.MaxPendingConnections + " active: " +  activeTasks.ActiveCount + "/" + server.Config.MaxActiveConnections );
				if ( PendingDropped != null ) PendingDropped( this, conn );
				conn.Send( new ErrorMessage( -1, ErrorMessageType.ServerFull, "Too many connections" ) );
			}

			Eval();
        }

		/// <summary>
		/// Codice di gestione del evento di chiusura di una connessione
		/// </summary>
		private void conn_StateChanged( object sender, EventArgs e )
		{
			MessageConnection conn = sender as MessageConnection;
			if ( conn.State == MessageConnectionState.Disconnected || conn.State == MessageConnectionState.Disposed ) 
                Remove( conn );
		}

		/// <summary>
		/// Rimuove la connessione dalla wait list o dal tasks manager se in attesa o attiva
		/// </summary>
		private void Remove( MessageConnection conn )
		{
            // This handler runs for both Disconnected and Disposed. Detaching it on the first of
            // them makes Remove run once per connection. Removing a new delegate works because
            // delegates with the same target and method compare equal.
            conn.StateChanged -= new EventHandler(conn_StateChanged);

			if ( pendingRequests.Contains( conn ) )
			{
				lock( pendingRequests )
				{
					pendingRequests.Remove( conn );
					if ( PendingRemoved != null ) PendingRemoved( this, conn );
				}
			}
			else
			{   // eventi separati
				// A connection that is not waiting is taken to be active and is handed to the task
				// manager.
				MessageTask task = activeTasks.ConnectionClosed( conn );
                if (TaskRemoved != null) TaskRemoved(this, task);
			}
			
			Eval();
		}

        internal void FireTaskRemoved(MessageTask task)
        {
            if (TaskRemoved != null) TaskRemoved(this, task );
        }


		/// <summary>
		/// Gestione delle connessioni attive e pipeline:
		/// Verifica se ci sono connessioni attive da gestire
		/// </summary>
		private void Eval()				
		{
			MessageConnection conn = null;	
			MessageTask	task = null;
            // While NetworkActive is false, nothing is promoted and waiting connections stay
            // queued. With MaxActiveConnections 10, 8 active tasks and 5 waiting, 2 are promoted
            // and 3 keep waiting.
            if (server.Config.NetworkActive)
			while (
				activeTasks.ActiveCount < server.Config.MaxActiveConnections &&  // non sono pieno
				pendingRequests.Count > 0						// e ci sono connessioni libere da serverlizzare
				)
			{
				lock( pendingRequests )
				{
					conn = pendingRequests.Dequeue();
				}
				if ( PendingRemoved != null ) PendingRemoved( this, conn );

				task = activeTasks.Add( conn );

				// The task is added in any case. TaskAdded is raised only if the connection is
				// still connected after Add.
				if ( task.Connection.State == MessageConnectionState.Connected )
                if (TaskAdded != null) TaskAdded(this, task);
			}			
		}

        public void FireTaskReceived(MessageTask task, NetMessage msg)
        {
            if ( TaskReceived != null ) TaskReceived( this, task, msg );
        }

        /// <summary>
        /// The first entry whose remote host text matches is returned. If none matches, an
        /// exception is thrown rather than null returned.
        /// </summary>
        public MessageConnectionWaitListEntry GetPendingTask(string remoteHost)
        {
            MessageConnectionWaitListEntry pendingTask = null;

            foreach( MessageConnectionWaitListEntry cur in pendingRequests)
                if( cur.conn.RemoteHost.ToString().CompareTo(remoteHost) == 0)
                {
                    pendingTask = cur;
                    break;
                }
            if( pendingTask == null)
                throw new Exception("Wrong pending task id (" + remoteHost + ")");
            return pendingTask;

        }
        /// <summary>
        /// This takes the entry out of the wait list without raising PendingRemoved, detaching
        /// StateChanged or calling Eval, so freed room is used only at the next Eval.
        /// </summary>
        public void DropPendingTask( MessageConnectionWaitListEntry pendingTask)
        {
            pendingRequests.Remove( pendingTask);
        }

        #endregion

        protected static ILog log = LogManager.GetLogger("MessageServerEngine");
    }
	#endregion

    #region MessageServerSession
    /// <summary>
    /// Informazioni di persistenza relativi ad un client.
    /// </summary>
    public class MessageServerSession
    {
        private Guid clientGUID;
        private string user = ""; // dell'utente del barcode
        /// <summary>
        /// Mac address del barcode
        /// </summary>
        private string macAddress = "";
        private IPEndPoint remoteHost;
        private DateTime lastSessionAccess;
        private MessageConnection conn = null;
        private MessageNetStats msgReceived;
        private MessageNetStats msgSended;
        private object tag = null;
        private object stats = null; // qui metto un record che conta il numero di task di un dato tipo x il client

        /// <summary> Oggetto specifico per il server da associare alla sessione (può essere null)</summary>
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>Oggetto di Stats specifico per il plugin</summary>
        public object Stats
        {
            get { return stats; }
            set
            {
                stats = value;
            }
        }

        /// <summary>
        /// Indirizzo mac del barcode
        /// </summary>
        public String MacAddress
        {
            get { return macAddress; }
            set 
            { 
                macAddress = value; 
            }
        }
        /// <summary>
        /// Statistiche dei messaggi ricevuti nella sessione
        /// </summary>
        public MessageNetStats MessageReceived
        {
            get { return msgReceived; }
        }
        /// <summary>
        /// Statistiche dei messaggi inviati nella sessione
        /// </summary>
        public MessageNetStats MessageSended
        {
            get { return msgSended; }
        }

        /// <summary>
        /// Host remoto: l'ultimo host dal quale è stato connesso
        /// </summary>
        public IPEndPoint RemoteHost
        {
            get { return remoteHost; }
            set { remoteHost = value; }
        }

        /// <summary>
        /// Timestamp dell'ultima attività del client
        /// </summary>
        public DateTime LastSessionAccess
        {
            get { return lastSessionAccess; }
        }

        /// <summary>
        /// GUID del client
        /// </summary>
        public Guid ClientGUID
        {
            get { return clientGUID; }
        }

        /// <summary>
        /// Username associato alla sessione
        /// </summary>
        public String User
        {
            get { return user; }
            set
            {
                user = value;
            }
        }

        /// <summary>
        /// The session counts as accessed from its creation, so a session that is never used still
        /// has a valid LastSessionAccess.
        /// </summary>
        public MessageServerSession(Guid clientGUID)
        {
            this.clientGUID = clientGUID;

            lastSessionAccess = DateTime.Now;
            msgReceived = new MessageNetStats();
            msgSended = new MessageNetStats();
        }

        public void Close()
        {
            // This closes only the last connection passed to Access. Before any Access it does
            // nothing.
            if (conn != null) conn.Close();
        }

        public void Access(MessageConnection conn)
        {
            this.conn = conn;
            lastSessionAccess = DateTime.Now;
        }

        public void Received(NetMessage msg)
        {
            // The access time moves on every received or sent message, as well as on Access.
            lastSessionAccess = DateTime.Now;
            msgReceived.Add(msg);
        }

        public void Sended(NetMessage msg)
        {
            lastSessionAccess = DateTime.Now;
            msgSended.Add(msg);
        }
    }
    #endregion
}
