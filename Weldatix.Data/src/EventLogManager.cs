/*
 * Keeps one EventLogger per DBase behind a lazily created process-wide instance. GetLogger builds
 * a logger the first time a database is asked for and returns that same logger afterwards, so each
 * database's application ID is chosen once per process.
 */
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using log4net;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace Weldatix.Data
{
    class EventLogManager
    {
        //-- START: Singleton Pattern Implementation -----        
        private static EventLogManager singleton = null;
        public static EventLogManager Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new EventLogManager();

                return singleton;
           }
        }       
        //-- END: Singleton Pattern Implementation -------------------------

        private Dictionary<DBase, EventLogger> list = new Dictionary<DBase, EventLogger>();

        public EventLogManager()
        {
        }


        public EventLogger GetLogger(DBase db)
        {
            if (!list.ContainsKey(db))
                list.Add(db, new EventLogger(db));

            return list[db];
        }


    }
}
