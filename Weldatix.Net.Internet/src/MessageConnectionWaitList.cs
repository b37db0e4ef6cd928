using System;
using System.Collections;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Weldatix.Net.Internet
{
    public class MessageConnectionWaitList : CollectionBase
    {
        
        /// <summary>
        /// Mean wait in milliseconds per connection taken out by Dequeue or
        /// Remove(MessageConnection); before any is taken out this is a double 0/0, which gives
        /// NaN.
        /// </summary>
        public double AvgWaitingTime
        {
            get { return totalConnectionWait / totalMessageConnectionCount; }
        }
        
        private double totalConnectionWait = 0;
        
        private long   totalMessageConnectionCount = 0;

        public MessageConnectionWaitList()
        {
        }

        /// <summary>
        /// Adds the milliseconds since the entry was inserted; for example, one inserted 250 ms ago
        /// adds 250 to the total and 1 to the count.
        /// </summary>
        private void UpdateStats(MessageConnectionWaitListEntry entry)
        {
            totalConnectionWait += DateTime.Now.Subtract(entry.insertTime).TotalMilliseconds;
            totalMessageConnectionCount ++;
        }

        public void Add(MessageConnection conn)
        {
            // Every locked method takes the same List object, so these methods exclude one
            // another.
            lock(List) 
            {
                List.Add(new MessageConnectionWaitListEntry(conn));
            }
        }

        public void Remove(MessageConnection conn)
        {
            lock(List) 
            {
                // Returning right after the first match removes only that entry and ends the loop
                // before it sees the changed list.
                foreach ( MessageConnectionWaitListEntry entry in List )
                {
                    if ( entry.conn == conn )
                    {
                        UpdateStats(entry);
                        List.Remove(entry);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the entry out without updating the wait statistics.
        /// </summary>
        public void Remove(MessageConnectionWaitListEntry messageConnectionWaitListEntry)
        {
            List.Remove( messageConnectionWaitListEntry );
        }

        public bool Contains(MessageConnection conn)
        {
            lock(List) 
            {
                foreach ( MessageConnectionWaitListEntry entry in List )
                {
                    if ( entry.conn == conn )
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        public MessageConnection Dequeue()
        {
            MessageConnectionWaitListEntry entry;
            lock(List) 
            {
                // Add appends and this takes index 0, so connections leave in arrival order; an
                // empty list returns null.
                if ( List.Count > 0 )
                {
                    entry = (MessageConnectionWaitListEntry)List[0];
                    UpdateStats(entry);
                    List.RemoveAt(0);
                    return entry.conn;
                } else return null;
            }
        }


        /// <summary>
        /// Hides the CollectionBase method, so a call through a base-typed reference skips closing
        /// the connections; entries dropped here are left out of the statistics.
        /// </summary>
        public new void Clear()
        {
            lock(List) 
            {
                foreach(MessageConnectionWaitListEntry entry in List)
                {
                    entry.conn.Close();
                }
				
                List.Clear();
            }
        }
    }
}
