using System.Net.Sockets;
using log4net;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet
{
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
}
