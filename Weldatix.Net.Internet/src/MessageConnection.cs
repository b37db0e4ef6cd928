/*
 * Frames NetMessages over a NetConnection byte stream. Send writes a 15-byte header (class ID,
 * message ID, message type, code type, protocol version, body length) and then the body from
 * GetNetBuffer. Bytes arriving through the NetConnection's Received event feed a two-state parser
 * that fills the header, then a body of the announced length, and rebuilds the message through the
 * class registry. Each message goes to MessageReceived if a handler is attached, otherwise into a
 * timestamped queue. A disconnect of the NetConnection is mirrored into this object's state.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using log4net;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet
{
    /// <summary>
    /// Which part of a frame the parser is filling; it persists between Received calls because a
    /// frame can be split across reads.
    /// </summary>
    internal enum ReceiveState
    {
        HEADER = 1,
        BODY = 2
    }
    public delegate void MessageConnectionEventHandler(object sender, MessageConnectionEventArgs args);
    public delegate void MessageConnectionHandler(object sender, NetMessage msg);

    /// <summary>
    /// Connectiuon State
    /// </summary>
    public enum MessageConnectionState
    {
        Created,     // Connection created
        Connected,   // Connection connected
        Disconnected,// Connection disconnected
        Disposed     // Connction object is disposed
    }

    public class MessageConnectionEventArgs : EventArgs
    {
        private NetMessage message;
        public NetMessage Message { get { return message; } }
        public MessageConnectionEventArgs(NetMessage message) { this.message = message; }
    }

    /// <summary>
    /// Coda dei messaggi ricevuti, con l'ora di arrivo di ciascuno.
    /// </summary>
    public class NetMessageQueue
    {
        /// <summary>
        /// Untyped queue of {message, arrival time} pairs; every access locks it, since Add is
        /// called from the connection's receive thread.
        /// </summary>
        private Queue queue = new Queue();

        public int Count { get { lock (queue) return queue.Count; } }

        internal void Add(NetMessage msg)
        {
            // The time is stamped when the message is queued, not when it is read.
            lock (queue) queue.Enqueue(new object[] { msg, DateTime.Now });
        }

        /// <summary>Estrae il primo messaggio; receivedTime riceve l'ora del suo arrivo.</summary>
        public NetMessage Get(ref DateTime receivedTime)
        {
            lock (queue)
            {
                // An empty queue returns null and leaves receivedTime as the caller set it.
                if (queue.Count == 0) return null;
                object[] entry = (object[])queue.Dequeue();
                receivedTime = (DateTime)entry[1];
                return (NetMessage)entry[0];
            }
        }
    }

    /// <summary>
    /// Connessione a messaggi sopra una NetConnection.
    /// Ogni messaggio viaggia come header (classID, messageID, tipo, codifica, versione, lunghezza)
    /// seguito dal buffer del messaggio.
    /// </summary>
    public class MessageConnection
    {
        protected static ILog log = LogManager.GetLogger("MessageConnection");
        /// <summary>
        /// Header layout: bytes 0-3 class ID, 4-7 message ID, 8 message type, 9 code type, 10
        /// protocol version, 11-14 body length; Send, the parser and OnMessage all rely on these
        /// offsets.
        /// </summary>
        private const int headerLength = 15;
        /// <summary>
        /// A body length above 64 MiB (67,108,864 bytes) or below zero closes the connection
        /// instead of allocating.
        /// </summary>
        private const int maxBodyLength = 64 * 1024 * 1024;
        /// <summary>
        /// Send builds and tags every outgoing body with this version; incoming frames are loaded
        /// with whatever version byte they carry.
        /// </summary>
        private static ProtocolVersionType protocolVersion = ProtocolVersionType.v1_1;

        private NetConnection connection;
        private MessageConnectionState state;
        private NetMessageQueue receivedMessages = new NetMessageQueue();
        private Guid session = Guid.Empty;
        /// <summary>
        /// null means not yet looked up; see MacAddress.
        /// </summary>
        private string macAddress = null;

        // stato di ricezione
        private ReceiveState receiveState = ReceiveState.HEADER;
        /// <summary>
        /// Reused for every frame; OnMessage reads class ID, message ID and type bytes from it
        /// before the next header overwrites it.
        /// </summary>
        private byte[] header = new byte[headerLength];
        private byte[] body;
        /// <summary>
        /// Bytes filled so far in the current header or body; reset to 0 at each switch between the
        /// two.
        /// </summary>
        private int received = 0;

        public event MessageConnectionEventHandler MessageReceived;
        public event MessageConnectionHandler MessageSended;
        public event EventHandler StateChanged;
        public event EventHandler ReceivedMessagesChanged;

        public MessageConnectionState State { get { return state; } }
        public NetMessageQueue ReceivedMessages { get { return receivedMessages; } }
        public object Connection { get { return connection; } }
        public Guid Session { get { return session; } set { session = value; } }
        public IPEndPoint RemoteHost { get { return connection.RemoteHost; } }

        /// <summary>Mac address della scheda di rete usata dalla connessione ("" se non c'e').</summary>
        public string MacAddress
        {
            get
            {
                // Looked up once: it is set to "" before the search, so a failed or unmatched
                // lookup is not retried on later reads.
                if (macAddress == null)
                {
                    macAddress = "";
                    try
                    {
                        // Finds the network interface owning the socket's local address; if
                        // several interfaces match, the last one wins.
                        IPAddress local = ((IPEndPoint)connection.Socket.LocalEndPoint).Address;
                        foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                            foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                                if (ua.Address.Equals(local)) macAddress = ni.GetPhysicalAddress().ToString();
                    }
                    catch (Exception ex)
                    {
                        log.Debug(ex.Message);
                    }
                }
                return macAddress;
            }
        }

        public MessageConnection(NetConnection connection)
        {
            this.connection = connection;
            // A NetConnection that is already connected starts this object as Connected, so Send
            // works without waiting for a state event.
            state = connection.State == NetConnectionState.Connected ? MessageConnectionState.Connected : MessageConnectionState.Created;
            // From here on, incoming bytes reach connection_Received on the NetConnection's
            // receive thread, and its disconnect reaches connection_StateChanged.
            connection.Received += new NetConnectioReceiveEventHandler(connection_Received);
            connection.StateChanged += new NetConnectionEventHandler(connection_StateChanged);
        }

        public void Send(NetMessage msg)
        {
            // Messages sent before connect or after disconnect are logged and dropped, not queued,
            // and the caller gets no error.
            if (state != MessageConnectionState.Connected)
            {
                log.Warn("Send on closed connection " + RemoteHost + ": " + msg);
                return;
            }
            byte[] body = msg.GetNetBuffer(protocolVersion);
            // Example: a 100-byte body gives a 115-byte buffer, header in bytes 0-14 and body from
            // byte 15; numbers are written in BitConverter's machine byte order.
            byte[] buf = new byte[headerLength + body.Length];
            // The class ID comes from the registry by runtime type, so the receiving side's
            // registry must map the same ID back to the same type.
            BitConverter.GetBytes(NetMessageRegistry.Singleton.GetClassID(msg.GetType())).CopyTo(buf, 0);
            BitConverter.GetBytes(msg.MessageID).CopyTo(buf, 4);
            buf[8] = (byte)msg.MessageType;
            buf[9] = (byte)msg.CodeType;
            buf[10] = (byte)protocolVersion;
            BitConverter.GetBytes(body.Length).CopyTo(buf, 11);
            body.CopyTo(buf, headerLength);
            try
            {
                // The whole frame goes out in one NetConnection.Send, which holds its send lock,
                // so frames from different threads do not interleave.
                connection.Send(buf, buf.Length);
            }
            catch (Exception ex)
            {
                log.Warn("Send failed " + RemoteHost + ": " + ex.Message);
                // A failed write closes the connection; MessageSended is then not raised.
                Close();
                return;
            }
            if (MessageSended != null) MessageSended(this, msg);
        }

        public void Close()
        {
            // Only asks the NetConnection to close; State becomes Disconnected when its
            // StateChanged event comes back to connection_StateChanged.
            connection.Close();
        }

        private void connection_StateChanged(object sender, NetConnectionEventArgs args)
        {
            // Only the first Disconnected event is passed on; repeats and other states are
            // ignored.
            if (args.State == NetConnectionState.Disconnected && state != MessageConnectionState.Disconnected)
            {
                state = MessageConnectionState.Disconnected;
                if (StateChanged != null) StateChanged(this, EventArgs.Empty);
            }
        }

        private void connection_Received(object sender, byte[] buffer, int len)
        {
            // One read can hold part of a header, several whole frames or the tail of a body, so
            // the loop consumes it piece by piece. Example: 20 bytes for a frame with a 5-byte
            // body fill the header with 15, the body with 5, and fire OnMessage.
            int pos = 0;
            while (pos < len)
            {
                if (receiveState == ReceiveState.HEADER)
                {
                    // Takes only what the header still lacks; a 10-byte read leaves received at 10
                    // and the loop ends until the next read brings the other 5.
                    int n = Math.Min(headerLength - received, len - pos);
                    Array.Copy(buffer, pos, header, received, n);
                    pos += n; received += n;
                    if (received == headerLength)
                    {
                        int bodyLength = BitConverter.ToInt32(header, 11);
                        // Checked before allocating, since the length field comes straight from
                        // the peer.
                        if (bodyLength < 0 || bodyLength > maxBodyLength)
                        {
                            log.Error("Bad message length " + bodyLength + " from " + RemoteHost);
                            Close();
                            // Returning drops any bytes left in this read, as the connection is
                            // being closed.
                            return;
                        }
                        // A zero-length body is allowed: the BODY branch below completes it at
                        // once with n = 0, even when the read ended with the header.
                        body = new byte[bodyLength];
                        received = 0;
                        receiveState = ReceiveState.BODY;
                    }
                }
                // Not an else: a header completed in this pass goes straight on to its body, which
                // is what lets an empty body finish without more data.
                if (receiveState == ReceiveState.BODY)
                {
                    int n = Math.Min(body.Length - received, len - pos);
                    Array.Copy(buffer, pos, body, received, n);
                    pos += n; received += n;
                    if (received == body.Length)
                    {
                        // The parser is reset before OnMessage, which still uses the header and
                        // body of the finished frame.
                        received = 0;
                        receiveState = ReceiveState.HEADER;
                        // A fresh body array is allocated for the next frame, so the loaded
                        // message may keep this one.
                        OnMessage(body);
                    }
                }
            }
        }

        private void OnMessage(byte[] body)
        {
            NetMessage msg;
            try
            {
                // An unknown class ID, a type that cannot be built (non-public parameterless
                // constructors are allowed) or a load failure only logs and drops this frame; the
                // stream stays aligned because its bytes were already consumed.
                Type t = NetMessageRegistry.Singleton.GetClassType(BitConverter.ToInt32(header, 0));
                msg = (NetMessage)Activator.CreateInstance(t, true);
                msg.FromLoad(BitConverter.ToInt32(header, 4), (NetMessageType)header[8], (NetMessageCodeType)header[9], (ProtocolVersionType)header[10], body);
            }
            catch (Exception ex)
            {
                log.Error("Cannot read message from " + RemoteHost + ": " + ex.Message);
                return;
            }

            // chi gestisce l'evento riceve il messaggio direttamente, altrimenti resta in coda
            if (MessageReceived != null) MessageReceived(this, new MessageConnectionEventArgs(msg));
            else
            {
                // Messages are queued only when no MessageReceived handler is attached at that
                // moment.
                receivedMessages.Add(msg);
                if (ReceivedMessagesChanged != null) ReceivedMessagesChanged(this, EventArgs.Empty);
            }
        }
    }
}
