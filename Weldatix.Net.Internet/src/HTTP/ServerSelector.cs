using System;
using System.Collections.Generic;
using System.Net;

namespace Weldatix.Net.Internet.HTTP
{
    /// <summary>
    /// Sceglie il server HTTP da usare fra quelli dati: il migliore e' quello con meno errori
    /// segnalati (a parita', il primo della lista).
    /// </summary>
    public class ServerSelector
    {
        private List<IPAddress> servers;
        private Dictionary<IPAddress, int> errors = new Dictionary<IPAddress, int>();

        public ServerSelector(IPAddress[] servers)
        {
            this.servers = new List<IPAddress>(servers);
            foreach (IPAddress ip in servers) errors[ip] = 0;
        }

        public IPAddress BestServer
        {
            get { return GetAnotherServer(new List<IPAddress>()); }
        }

        public void ReportServerError(IPAddress server)
        {
            lock (errors)
                if (errors.ContainsKey(server)) errors[server]++;
        }

        /// <summary>Il migliore fra i server non ancora provati, null se li ha provati tutti.</summary>
        public IPAddress GetAnotherServer(List<IPAddress> triedServers)
        {
            IPAddress best = null;
            lock (errors)
                foreach (IPAddress ip in servers)
                    if (!triedServers.Contains(ip) && (best == null || errors[ip] < errors[best])) best = ip;
            return best;
        }
    }
}
