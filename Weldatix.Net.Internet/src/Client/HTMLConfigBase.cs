/*
 * Downloads a server list from a URL, optionally through a proxy account, and serves it as a
 * cursor over host entries. The constructors and Reload call DownloadConfig, which replaces the
 * list, fills it through the overridable ParseHtmlResponse and selects the first entry.
 * SetNextHost advances the cursor and SetFirstHost rewinds it. ServerIP resolves the current entry
 * through DNS on every read.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Net.Internet.Client
{
    public abstract class HTMLConfigBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger("HTMLConfig");

        public int ServersCount => hostList.Count;

        private string url;
        private ArrayList hostList;

        /// <summary>
        /// Index of the entry the next SetNextHost call will take, one past currentHost's index
        /// once an entry is selected.
        /// </summary>
        private int currentHostNumber = 0;
        protected HostListEntryBase currentHost;
        private ProxyAccount proxy;

        public string ServerIP => GetHostIp(currentHost.HostNameOrIp);

        public int ServerPort => currentHost.Port;

        protected HTMLConfigBase(string url) : this(url, (ProxyAccount) null)
        {
        }

        protected HTMLConfigBase(string url, ProxyAccount proxy)
        {
            this.url = url;
            this.proxy = proxy;

            DownloadConfig();
        }

        /// <summary>
        /// Reloads the configuration from the server(s)
        /// </summary>
        public void Reload()
        {
            DownloadConfig();
        }

        private void DownloadConfig()
        {
            // The list is replaced before the download, so a failed reload leaves it empty while
            // currentHost keeps its earlier entry.
            hostList = new ArrayList();

            try
            {
                WebRequest dnlConfigReq;

                if (proxy != null)
                    dnlConfigReq = proxy.GetWebRequest(url);
                else
                    dnlConfigReq = WebRequest.Create(url);

                WebResponse dnlConfigResp = dnlConfigReq.GetResponse();

                using (StreamReader stream = new StreamReader(dnlConfigResp.GetResponseStream()))
                {
                    ParseHtmlResponse(stream);
                }

                currentHostNumber = 0;

                SetNextHost();
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                // The log gets the full exception text; the rethrown exception carries only its
                // message plus the URL.
                throw new Exception(ex.Message + " (" + url + ")");
            }
        }

        private HTMLConfigBase()
        {
        }

        protected string GetHostIp(string hostNameOrIp)
        {
            IPHostEntry hostEntry = Dns.GetHostByName(hostNameOrIp);
            // Only the first resolved address is used; an empty address list yields an empty
            // string.
            if (hostEntry.AddressList.Length > 0)
                return hostEntry.AddressList[0].ToString();
            else
                return "";
        }

        protected virtual void ParseHtmlResponse(StreamReader streamReader)
        {
            string line;

            line = streamReader.ReadLine();
            // Expects a host line followed by a port line, repeated; for "a, 80, blank, b, 81"
            // only a:80 is added.
            while (line != null)
            {
                string host = line;

                if (host == "")
                    return;

                // A non-numeric or missing port line makes int.Parse throw, which DownloadConfig
                // logs and rethrows.
                int port = int.Parse(streamReader.ReadLine());
                HostListEntryBase entry = new HostListEntryBase(host, port);
                AddHost(entry);
                line = streamReader.ReadLine();
            }
        }

        protected void AddHost(HostListEntryBase host)
        {
            hostList.Add(host);
        }

        public bool SetNextHost()
        {
            if (hostList.Count == 0)
                log.Warn("Servers list empty!");

            // With two entries, the download picks index 0, one call picks index 1, and a further
            // call returns false with currentHost unchanged.
            if (hostList.Count > currentHostNumber)
            {
                currentHost = (HostListEntryBase) hostList[currentHostNumber];
                currentHostNumber++;
                return true;
            }
            else
                return false;
        }

        public void SetFirstHost()
        {
            currentHostNumber = 0;
            // Throws on an empty list; the counter is set to 0, so a following SetNextHost selects
            // entry 0 again.
            currentHost = (HostListEntryBase) hostList[currentHostNumber];
        }
    }
}
