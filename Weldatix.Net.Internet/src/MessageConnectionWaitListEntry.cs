using System;

namespace Weldatix.Net.Internet
{
    /// <summary>Connessione in attesa di uno slot attivo, con l'ora di ingresso in lista.</summary>
    public class MessageConnectionWaitListEntry
    {
        public MessageConnection conn;
        public DateTime insertTime;

        public MessageConnectionWaitListEntry(MessageConnection conn)
        {
            this.conn = conn;
            insertTime = DateTime.Now;
        }
    }
}
