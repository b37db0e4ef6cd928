using System;
using System.Collections.Generic;
using System.Net;
using log4net;

namespace Weldatix.Net.Internet.HTTP
{
    /* 
     * This is a trivial Server selector for HTTP downloads.
     */
    public class TrivialServerSelector
    {
        private ILog log = LogManager.GetLogger("Trivial Server Selector"); //!<@ Log handler
        private List<Uri> urlList = new List<Uri>(); //!<@ List of servers to check
        /// <summary>
        /// -1 means no check has run yet, and any of the getters will start one.
        /// </summary>
        private int bestServerId = -1; //!<@ the best server

        /*
        * Best server to use.
        */
        public string BestServer
        {
            get
            {
                // The first read runs a blocking check over the network. With an empty list the
                // index stays -1 and the list access throws.
                if (bestServerId == -1)
                    this.StartCheck();
                return this.urlList[bestServerId].Host;
            }
        }
        /*
    * Inner URI of the Best server to use.
    */
        public Uri BestServerUri
        {
            get
            {
                if (bestServerId == -1)
                    this.StartCheck();
                return this.urlList[bestServerId];
            }
        }
        /*
        * Best server number.
        */
        public int BestServerNr
        {
            get
            {
                if (bestServerId == -1)
                    this.StartCheck();
                return this.bestServerId;
            }
        }

        /*
         * The constructor
         */
        public TrivialServerSelector()
        {
        }
        /*
         * Add a server.
         */
        public void AddUrl(String urlToTest)
        {
            urlList.Add(new Uri(urlToTest));
        }
        /*
         * Start to check what server is working and choose the best one.
         */
        public void StartCheck()
        {
            if (urlList.Count == 0)
            {
                log.Error("Url list is empty");
                return;
            }
            this.bestServerId = -1;
            // Servers are tried in the order they were added, and the first one to answer at all
            // wins, whatever its speed.
            for (int i = 0; i < urlList.Count; i++)
            {
                try
                {
                    WebClient client = new WebClient();
                    byte[] data = new WebClient().DownloadData(urlList[i]);
                    this.bestServerId = i;
                    break;
                }
                catch (Exception e)
                {
                    log.Error("Server: " + urlList[i] + " gievs error: " + e.ToString());
                }
            }
            // When nothing answers, the first server is still returned, so callers always get an
            // entry even if it cannot be reached.
            if (this.bestServerId == -1)
            {
                log.Error("Non of the server has respond. I will return the first in the list as the best");
                this.bestServerId = 0;
            }
            log.Info("Best server switched to: " + this.BestServerUri);
        }

    }
}
