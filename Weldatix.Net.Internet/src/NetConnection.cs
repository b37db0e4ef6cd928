/*
 * Wraps a connected socket: a blocking handshake, then a background thread that reads raw bytes
 * and hands each chunk to Received. WaitSync must run first, since only it starts that thread. The
 * server sends the 4-byte magic header, a 4-byte length and a UTF-8 hello text, then expects the
 * magic header back; the client reads and checks these and answers with the magic header. Close
 * acts once, raising StateChanged with Disconnected, which MessageConnection listens to.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;

namespace Weldatix.Net.Internet
{
    public enum NetConnectionState
    {
        Created,     // Socket creato ma non connesso (netClient)
        Connected,   // Socket connesso
        Disconnected // Socket disconnesso
    }

    public delegate void NetConnectionEventHandler(object sender, NetConnectionEventArgs args);
    public delegate void NetConnectioReceiveEventHandler(object sender, byte[] buffer, int len);

    public class NetConnectionEventArgs : EventArgs
    {
        private NetConnectionState state;
        public NetConnectionState State { get { return state; } }
        public NetConnectionEventArgs(NetConnectionState state) { this.state = state; }
    }

    /// <summary>
    /// Socket di una connessione: handshake iniziale (WaitSync), poi un thread che riceve i byte
    /// e li passa a chi e' registrato su Received (MessageConnection).
    /// Handshake: il server manda magic header + HelloMsg, il client risponde con il magic header.
    /// </summary>
    public class NetConnection
    {
        protected static ILog log = LogManager.GetLogger("NetConnection");
        private static readonly byte[] magicHeader = Encoding.ASCII.GetBytes("WXNI");
        /// <summary>
        /// 20 seconds, in milliseconds as Socket.ReceiveTimeout takes it, allowed for each
        /// handshake read.
        /// </summary>
        private const int syncTimeout = 20000;

        private Socket socket;
        private IPEndPoint remoteHost;
        private NetConnectionState state;
        private string helloMsg = "";
        private Thread thread;
        private object sendLock = new object();

        public event NetConnectioReceiveEventHandler Received;
        public event NetConnectionEventHandler StateChanged;

        public string HelloMsg { get { return helloMsg; } set { helloMsg = value; } }
        public IPEndPoint RemoteHost { get { return remoteHost; } }
        public Socket Socket { get { return socket; } }
        public NetConnectionState State { get { return state; } }

        public NetConnection(Socket socket)
        {
            this.socket = socket;
            remoteHost = (IPEndPoint)socket.RemoteEndPoint;
            state = socket.Connected ? NetConnectionState.Connected : NetConnectionState.Created;
        }

        /// <summary>Scambia il magic header; se va a buon fine parte la ricezione.</summary>
        public bool WaitSync(bool isClient)
        {
            // The handshake overrides the receive timeout; afterwards the client restores the
            // earlier value and the server sets 0, meaning no timeout.
            int oldTimeout = socket.ReceiveTimeout;
            try
            {
                socket.ReceiveTimeout = syncTimeout;
                if (isClient)
                {
                    // Client side: magic, then hello length and text, each read in full; a short
                    // or wrong read returns false.
                    if (!ReadMagic()) return false;
                    byte[] len = ReadExactly(4);
                    int helloLen = BitConverter.ToInt32(len, 0);
                    // Caps the hello text at 1024 bytes so a bad length cannot force a large
                    // allocation; a negative length is refused.
                    if (helloLen < 0 || helloLen > 1024) return false;
                    // If the peer closes mid-read, ReadExactly returns null and the conversion
                    // throws, which the catch below turns into false.
                    helloMsg = Encoding.UTF8.GetString(ReadExactly(helloLen));
                    Send(magicHeader, magicHeader.Length);
                }
                else
                {
                    // Server side: magic, length and text go in one buffer and one Send. Example:
                    // hello "ok" gives 4 + 4 + 2 = 10 bytes.
                    byte[] hello = Encoding.UTF8.GetBytes(helloMsg);
                    byte[] buf = new byte[magicHeader.Length + 4 + hello.Length];
                    magicHeader.CopyTo(buf, 0);
                    BitConverter.GetBytes(hello.Length).CopyTo(buf, magicHeader.Length);
                    hello.CopyTo(buf, magicHeader.Length + 4);
                    Send(buf, buf.Length);
                    // A wrong or missing reply fails the handshake; WaitSync does not close the
                    // socket on failure.
                    if (!ReadMagic()) return false;
                }
            }
            catch (Exception ex)
            {
                log.Debug("Sync failed " + remoteHost + ": " + ex.Message);
                return false;
            }
            // Only reached on success; after a failed handshake the 20-second timeout stays set.
            socket.ReceiveTimeout = isClient ? oldTimeout : 0;

            thread = new Thread(new ThreadStart(Run));
            // A background thread, so the reader does not keep the process alive.
            thread.IsBackground = true;
            thread.Name = "[" + thread.ManagedThreadId + "]NetConnection " + remoteHost;
            thread.Start();
            return true;
        }

        private bool ReadMagic()
        {
            byte[] magic = ReadExactly(magicHeader.Length);
            // null means the peer closed before all bytes arrived.
            if (magic == null) return false;
            for (int i = 0; i < magic.Length; i++) if (magic[i] != magicHeader[i]) return false;
            return true;
        }

        private byte[] ReadExactly(int len)
        {
            byte[] buf = new byte[len];
            int read = 0;
            while (read < len)
            {
                // Loops because Receive may return fewer bytes than asked; 0 means the peer
                // closed.
                int n = socket.Receive(buf, read, len - read, SocketFlags.None);
                if (n <= 0) return null;
                read += n;
            }
            return buf;
        }

        private void Run()
        {
            // The same buffer is reused for every read and only n bytes of it are valid, so a
            // Received handler must copy what it keeps, as MessageConnection does.
            byte[] buffer = new byte[65536];
            // Runs until Close sets Disconnected or a read fails.
            while (state == NetConnectionState.Connected)
            {
                int n;
                try
                {
                    n = socket.Receive(buffer);
                }
                catch (SocketException se)
                {
                    // timeout di ricezione: la connessione e' ancora buona
                    if (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock) continue;
                    // Only a receive timeout or would-block keeps the loop going; any other socket
                    // error ends it.
                    break;
                }
                catch (Exception)
                {
                    break;
                }
                if (n <= 0) break;
                try
                {
                    // A handler exception is logged and reading continues with the next chunk.
                    if (Received != null) Received(this, buffer, n);
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }
            }
            // Every exit of the loop ends here, so a peer close or read error always leads to
            // Close and its StateChanged event.
            Close();
        }

        public void Send(byte[] buffer, int len)
        {
            // Serializes whole writes so concurrent callers' bytes do not interleave; the inner
            // loop is needed because Socket.Send can write fewer bytes than asked.
            lock (sendLock)
            {
                int sent = 0;
                while (sent < len)
                    sent += socket.Send(buffer, sent, len - sent, SocketFlags.None);
            }
        }

        public void Close()
        {
            // The check-and-set under the lock lets only the first caller shut the socket and
            // raise StateChanged.
            lock (this)
            {
                if (state == NetConnectionState.Disconnected) return;
                state = NetConnectionState.Disconnected;
            }
            // Errors from a socket that is already broken or closed are ignored.
            try { socket.Shutdown(SocketShutdown.Both); } catch { }
            try { socket.Close(); } catch { }
            if (StateChanged != null) StateChanged(this, new NetConnectionEventArgs(state));
        }
    }
}
