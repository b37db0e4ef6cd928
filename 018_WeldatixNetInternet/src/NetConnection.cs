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
}
