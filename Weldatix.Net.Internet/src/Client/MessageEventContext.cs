/*
 * Keeps a standing connection to the server at the client's IP and port and handles messages the
 * server pushes on it. Start launches a thread running Run, which connects a SmartTcpClient, wraps
 * its socket in NetConnection and MessageConnection, checks sync, sends ServerRequest and then
 * waits on this object's monitor. The handshake continues in conn_MessageReceived: ServerReady is
 * answered with PermanentConnectionReq, PermanentConnectionAck sets Connected, and login requests
 * are answered with credentials from FireLoginRequest. Setting State to Disconnected or Error arms
 * a one-shot timer for retryTime and waits on the same monitor; the timer's PulseAll wakes every
 * waiter and Run's loop reconnects. Dispose clears the flags, stops the timer and pulses all
 * waiters.
 */
using System;
using System.Threading;
using System.Runtime;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Net.Internet.Client
{
    using Server;
    using System.Net.Sockets;

    /**
     * The MessageEventContext is basically a thread that always wait for incoming message
     * If connection is down the thread try to reconnect evety restartTime millisecond
     * For better performace the thread wait for a message using a Monitor class.
     * Every thread safe method should pulse the thread so it that can brocast incoming message
     *
     */
    public class MessageEventContext : IDisposable
    {
        #region Fields
        /// <summary>
        /// Raised synchronously inside the State setter, before any retry wait begins.
        /// </summary>
        public event EventHandler StateChanged;
        protected static log4net.ILog log = log4net.LogManager.GetLogger("MessageEventContext");
        private RPCServer rpcServer = null;
        private MessageClient messageClient;
        private MessageEventContextState state;
        private SmartTcpClient client;
        private bool started = false;
        private MessageConnection conn;
        /// <summary>
        /// Loop flag for Run; only Dispose clears it.
        /// </summary>
        private bool ancora = true;
        private string errorDesc = "";
        /// <summary>
        /// Receive timeout in milliseconds applied to each new SmartTcpClient.
        /// </summary>
        private int receiveTimeout = 20000;
        /// <summary>
        /// Delay in milliseconds (100000, that is 100 s) before a dropped or failed connection is
        /// retried; the State setter arms the timer with it as a one-shot.
        /// </summary>
        private int retryTime = 100000;
        /// <summary>
        /// Its callback only pulses this object's monitor; it is disarmed at the start of every
        /// connection attempt.
        /// </summary>
        private Timer timer = null;
        private bool disposed = false;
        /// <summary>
        /// When true, monitor waits are skipped; set by Dispose and by a failed sync check, after
        /// which Run ends for good.
        /// </summary>
        private bool closed = false;
        private Thread thread = null;
        #endregion;

        #region Properities
        public byte[] ContextGUID
        {
            get { return messageClient.SessionGUID; }
        }
        public MessageEventContextState State
        {
            get
            {
                return state;
            }
            set
            {
                // Assigning the current value raises no event and causes no wait.
                if (state != value)
                {
                    state = value;
                    if (StateChanged != null)
                        StateChanged(this, EventArgs.Empty);
                    // wait for time if error state
                    if (State == MessageEventContextState.Disconnected || State == MessageEventContextState.Error)
                    {
                        if (disposed == false)
                        {
                            // A period of -1 makes the timer fire once, after retryTime.
                            timer.Change(retryTime, -1); // Dopo retryTime fa timeout
                            if (!closed)
                            {
                                lock (this)
                                {
                                    // Blocks whichever thread assigned the state, which can be the
                                    // Run thread or a connection event handler, until OnTimeout or
                                    // Dispose pulses.
                                    Monitor.Wait(this);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion;

        #region Constructors
        /// <summary>
        /// The thread is created but not started, and the timer is created disarmed; nothing
        /// happens until Start is called.
        /// </summary>
        public MessageEventContext(MessageClient messageClient)
        {
            this.messageClient = messageClient;
            rpcServer = messageClient.RpcServer;

            state = MessageEventContextState.Disconnected;
            thread = new Thread(new ThreadStart(Run));
            thread.Name = "[" + thread.ManagedThreadId + "]MessageEventContext";
            timer = new Timer(new TimerCallback(OnTimeout), this, Timeout.Infinite, Timeout.Infinite);
        }
        
        #endregion;

        #region Events
        #endregion;

        #region Methods
        /// <summary>
        /// Flags are cleared before PulseAll, so any thread woken in Run or in the State setter
        /// finds ancora false and leaves the loop. The connection is closed only if it is still
        /// connected.
        /// </summary>
        public void Dispose()
        {
            started = false;
            disposed = true;
            ancora = false;
            closed = true;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
            timer.Dispose();
            lock (this) Monitor.PulseAll(this);
            if (conn != null)
                if (conn.State == MessageConnectionState.Connected)
                    conn.Close();
        }

	    /// <summary>
	    /// The started flag keeps repeated calls from starting the thread twice.
	    /// </summary>
	    public void Start()
	    {
            if (started) return;
            started = true;
            ancora = true;
            closed = false;
		    thread.Start();
        }
        /// <summary>
        /// Runs on a timer thread; PulseAll wakes both the Run thread parked after the handshake
        /// and any thread waiting in the State setter.
        /// </summary>
        private void OnTimeout(object obj)
        {
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }
        private void Run()
        {
            while (ancora)
            {
                try
                {
                    // A missing or empty address ends the thread with no retry.
                    if (messageClient.IP == null) return;
                    if (messageClient.IP.Length == 0) return;

                    // Cancels a pending retry pulse before the new attempt.
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    
                    State = MessageEventContextState.Connecting;
                    if (!messageClient.ProxyAccount.Enable)
                    {
                        client = new SmartTcpClient();
                        client.ReceiveTimeout = receiveTimeout;
                        client.Connect(messageClient.IP, messageClient.Port);
                    }
                    else
                    {
                    }

                    NetConnection netConn = new NetConnection(client.Socket);

                    conn = new MessageConnection(netConn);
                    // Each attempt creates a new MessageConnection and subscribes these handlers
                    // to it.
                    conn.MessageReceived += new MessageConnectionEventHandler(conn_MessageReceived);
                    conn.MessageSended += new MessageConnectionHandler(conn_MessageSended);
                    conn.StateChanged += new EventHandler(conn_StateChanged);

                    // A failed sync sets closed before Error, so the setter does not wait, and the
                    // return ends the thread without retrying.
                    if (!netConn.WaitSync(true))
                    {
                        log.Debug(messageClient.IP + ":" + messageClient.Port+" bad connection type ");
                        netConn.Close();
                        closed = true;
                        errorDesc = messageClient.IP + ":" + messageClient.Port + " bad connection type ";
                        State = MessageEventContextState.Error;
                        return;
                    }

                    // First handshake message; the rest of the exchange is driven by
                    // conn_MessageReceived.
                    if (!closed) conn.Send(new SystemMessage(ContextGUID, SystemMessageType.ServerRequest));
                    // Parks Run while the connection lives; a pulse from the timer or Dispose
                    // resumes the loop, which reconnects unless ancora is false.
                    lock (this) if (!closed) Monitor.Wait(this);
                }
                catch (SocketException)
                {
                    // Error makes the setter arm the retry timer and block this thread for up to
                    // retryTime before the loop tries again.
                    errorDesc = "Network error: Cannot connect to server (" + messageClient.IP + ":" + messageClient.Port + ")";
                    State = MessageEventContextState.Error;
                }
                catch (Exception ex)
                {
                    errorDesc = "Request Task Client: " + ex.ToString();
                    State = MessageEventContextState.Error;
                }
            }
        }

        private void conn_StateChanged(object sender, EventArgs e)
        {
            // Both a disconnect and a disposal are reported as Disconnected, which arms the retry.
            if (conn.State == MessageConnectionState.Disconnected || conn.State == MessageConnectionState.Disposed)
            {
                State = MessageEventContextState.Disconnected;
            }
        }

        private void conn_MessageReceived(object sender, MessageConnectionEventArgs args)
        {
            try
            {			
			    log.Debug("Receive Message: "+ args.Message);
                // Dispatches on the message's runtime type; message kinds not matched here are
                // ignored.
                if (args.Message is SystemMessage)
                {
				    SystemMessage m = (SystemMessage)args.Message;
                    if (m.SystemType == SystemMessageType.ServerReady)
                    {
                        // Server ready chiedo se old ok permanent
                        conn.Send(new SystemMessage(ContextGUID, SystemMessageType.PermanentConnectionReq));
                    }
                    else if (m.SystemType == SystemMessageType.PermanentConnectionAck)
                    {
                        State = MessageEventContextState.Connected;
                    }
                    else if (m.SystemType == SystemMessageType.ServerLoginReq)
                    {
                        // Defaults used if no subscriber fills them: empty user and password and
                        // level 0, sent as the string "0".
                        String user = "", pass = "";
                        byte level = 0;
                        messageClient.FireLoginRequest(ref user, ref pass, ref level);
                        conn.Send(new SystemMessage(ContextGUID, SystemMessageType.ServerLoginAck,user,pass,conn.MacAddress,level.ToString()));
                    }
                    else if (m.SystemType == SystemMessageType.ServerLoginError)
                    {
                        errorDesc = "Login error:"+m.Params[0];
                        conn.Close();
                        State = MessageEventContextState.Error;
                    }
                }
                else if (args.Message is ErrorMessage)
                {
                    ErrorMessage m = (ErrorMessage)args.Message;
                    // An ErrorMessage closes the connection only when it is a Response.
                    if (args.Message.MessageType == NetMessageType.Response)
                    {
                        errorDesc = m.ErrorType + " " + m.ErrorDescription;
                        conn.Close();
                        State = MessageEventContextState.Error;                      
                    }
                }
                else if (args.Message is RPCMessage)
                {
                    RPCMessage rpcMsg = (RPCMessage)args.Message;
                    // The call's result is not sent back to the server.
                    object ret = rpcServer.Call(rpcMsg.Uri, rpcMsg.Method, rpcMsg.Args);
                }

            }
            catch (System.IO.IOException ex)
            {
                log.Error(ex.ToString());
                errorDesc = "Generic error: "+ex.ToString(); 
                conn.Close();
                State = MessageEventContextState.Error;
            } 
            catch (Exception ex)
            {
                // Other exceptions are only logged; the connection and state stay as they were.
                log.Error(ex.ToString());
            }
        }

        private void conn_MessageSended(object sender, NetMessage msg)
        {
        }
        #endregion;
    }
}
