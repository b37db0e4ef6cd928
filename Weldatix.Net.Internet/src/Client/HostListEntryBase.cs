namespace Weldatix.Net.Internet.Client
{
    /// <summary>Un server della lista scaricata da HTMLConfigBase: host (o ip) e porta.</summary>
    public class HostListEntryBase
    {
        private string hostNameOrIp;
        private int port;

        public string HostNameOrIp { get { return hostNameOrIp; } }
        public int Port { get { return port; } }

        public HostListEntryBase(string hostNameOrIp, int port)
        {
            this.hostNameOrIp = hostNameOrIp;
            this.port = port;
        }
    }
}
