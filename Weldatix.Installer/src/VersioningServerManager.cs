/*
 * Chooses a versioning server by trying an ordered list of candidates until one serves the
 * configuration file. The constructor turns the login mode and user into a query string and fills
 * the list from the application manager's selector URL or, failing that, its region. GetHTMLConfig
 * walks the list in order, passing each full URL and the proxy to HTMLConfig.Init, and keeps the
 * first URL that succeeds as ServerUrl. ServerUrl stays null until GetHTMLConfig has succeeded, so
 * GetHTMLConfig must be called before ServerUrl is read.
 */
namespace Weldatix.Installer
{
    using System;
    using System.Collections.Generic;
    using log4net;
    using Weldatix.Net.Internet.Client.Proxy;

    /// <summary>
    /// One candidate server; its fields are set only by the constructor.
    /// </summary>
    class VerServer
    {
        public string Url {
            get { return url; }
        }

        public string ConfigFileName 
        {
            get { return configFile; }
        }

       public string GetConfigFullUrl()
        {
            // This is plain concatenation, so url must end with a separator. For example, url
            // "A/", configFile "net", dynamic true and getParams "vUserid=7" give
            // "A/net.ashx?vUserid=7"; dynamic false with empty params gives "A/net.xml".
            return url + configFile + (dynamic ? ".ashx" : ".xml")   +   (getParams!=""?"?"+getParams:"");            
        }
    

        private string url;
        private string configFile;
        private bool dynamic;
        private string getParams = "";
        public VerServer(string url, string configFileName, bool dynamic, string getParams)
        {
            this.url = url;
            this.configFile = configFileName;
            this.dynamic = dynamic;
            this.getParams = getParams;
       }
    }


    public class VersioningServerManager
    {
      

        /// <summary>
        /// Candidates are tried in insertion order, and the first one that works wins.
        /// </summary>
        List<VerServer> serversList;
        private string configFileName;
        ProxyAccount proxy;
        string getParams;
        public string ServerUrl
         {
            get { return currentServerUrl; }
        }
        string currentServerUrl=null;
           

        /// <summary>
        /// <para>[EN] - Class for manage the Url Address of the Versioning Server called  </para> 
        /// <para>[IT] - Classe per gestire l'indirizzo Url dei Server di versionamento  </para> 
        /// <para>[ES] - Clase para gestionar la dirección Url de los Servidores de Versionamiento  </para> 
        /// </summary>
        /// <param name="configFileName"></param>
        public VersioningServerManager(string configFileName)
            : this(configFileName, null, "", LoginMode.Normal)
        {
        }

        /// <summary>
        /// The user value goes into the query unencoded; the one-argument constructor passes an
        /// empty user, which gives "vUserid=".
        /// </summary>
        public VersioningServerManager(string configFileName, ProxyAccount proxy, string user, LoginMode loginMode)
        {
            this.configFileName = configFileName;
            serversList = new List<VerServer>();
            this.proxy = proxy;

            // Every mode except Facebook uses the vUserid parameter.
            switch (loginMode)
            {
                case LoginMode.Facebook:
                    getParams = "fbUserId=" + user;
                    break;
                default:
                    getParams = "vUserid=" + user;
                    break;
            }
            // A server selector named in net.xml replaces the fixed list.
            if (LoadingForm.Singleton.ApplicationManager.ServerSelectorUrl != null) {
                serversList.Add (new VerServer (LoadingForm.Singleton.ApplicationManager.ServerSelectorUrl, configFileName, true, getParams));
            } else if (LoadingForm.Singleton.ApplicationManager.Region == Regions.China) {
                // Dynamic entries carry the user query; static .xml fallbacks get empty params, so
                // their URLs have no query string.
                serversList.Add (new VerServer ("http://203.0.113.10/SynolinServerSelector2/", configFileName, true, getParams));
                serversList.Add (new VerServer ("http://203.0.113.10/Synolin/Installer/", configFileName, false, ""));
            } else {
                serversList.Add (new VerServer ("http://tesla.vendor.example/SynolinServerSelector2/", configFileName, true, getParams));
                serversList.Add (new VerServer ("http://203.0.113.11/SynolinServerSelector2/", configFileName, true, getParams));
                serversList.Add (new VerServer ("http://203.0.113.12/SynolinServerSelector2/", configFileName, true, getParams));
                serversList.Add (new VerServer ("http://farad.vendor.example/SynolinServerSelector2/", configFileName, true, getParams));
                serversList.Add (new VerServer ("http://farad.vendor.example/Synolin/Installer/", configFileName, false, ""));
                serversList.Add (new VerServer ("http://203.0.113.11/Synolin/Installer/", configFileName, false, ""));
            }
        }


        
        public void GetHTMLConfig()
        {
            foreach (VerServer s in serversList)
            {
                // The loop stops at the first server whose config loads; later servers are not
                // contacted.
                if (HTMLConfig.Init(s.GetConfigFullUrl(),proxy))
                {
                    currentServerUrl = s.Url;
                    break;
                }
            }
            // Null here means every candidate failed.
            if (currentServerUrl==null)
            {
                log.Error("Can not download HTMLConfig file");
                throw new Exception("Can not download HTMLConfig file");
            }

        }

        static ILog log = LogManager.GetLogger("Installer");
    }
}
