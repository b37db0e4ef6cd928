/*
 * Database-backed event log: EventLogger writes Event rows to the log table and reads, lists and
 * deletes them. Each EventLogger takes a fresh application ID when built, one above the highest in
 * the table, so each logger instance's entries form a separate run. Debug, Info, Warning and Error
 * all funnel into Add, which drops events below LogLevel, records a stack trace as the source,
 * creates the row through the inherited New and raises EventAdded. Queries and deletes select
 * event types with a bitmask whose bit n stands for type n+1.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using log4net;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace Weldatix.Data
{
    /// <summary>
    /// Carries the Event just added to EventAdded handlers.
    /// </summary>
    public class EventEventArgs : EventArgs
    {
        private Event ev = null;

        public Event Event
        {
            get { return ev; }
        }

        public EventEventArgs(Event ev)
        {
            this.ev = ev;
        }
    }

    /// <summary>
    /// Describes an earlier run: its application ID and the time of its first log entry.
    /// </summary>
    public class OldEventLogger
    {
        private int id;
        private DateTime dateStart;

        public int ID { get { return id; } }
        public DateTime StartDate { get { return dateStart; } }

        public OldEventLogger(int id, DateTime dateStart)
        {
            this.id = id;
            this.dateStart = dateStart;
        }
    }

    public class EventLogger : DBCollection
    {
        private static EventLogger singleton = null;

        protected override Type DBClass { get { return typeof(Event); } }

        /// <summary>
        /// The EventAdded event is fired every time an event is added to the DB log
        /// </summary>
        public event EventEventHandler EventAdded;
        /// <summary>
        /// Compared as an integer against each EventType in Add; the constructor starts it at
        /// Level.DEBUG.
        /// </summary>
        private Level logLevel;
        private int applicationID = 0;

        public int ApplicationID
        {
            get { return applicationID; }
        }

        public Level LogLevel
        {
            get {return logLevel;}
            set {logLevel = value;}
        }


        /// <summary>
        /// Example: if the highest application_id is 7 this logger takes 8; a NULL maximum (empty
        /// table) or no row gives 1. The reader is closed in finally even when the query throws.
        /// </summary>
        public EventLogger(DBase db)
        {
            this.db = db;
            this.logLevel = Level.DEBUG;

            IDataReader reader = null;
            try
            {
                reader = db.ExecuteReader("select max(application_id) from log");

                if (reader.Read())
                {
                    if (reader.GetValue(0)!=DBNull.Value)
                        applicationID = reader.GetInt32(0) + 1;
                    else
                        applicationID = 1;
                }
                else
                    applicationID = 1;
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        /// <summary>
        /// Restricts the search to this logger's own run.
        /// </summary>
        public Event[] FindEvents(int filterMask, EventOrder order)
        {
            return FindEvents(applicationID, filterMask, order);
        }

        /// <summary>
        /// Returns the events of the given application whose types match the filter mask
        /// </summary>
        public Event[] FindEvents(int appID, int filterMask, EventOrder order)
        {
            string where = "";
            string orderby = "";

            if (order == EventOrder.DATE_LAST)
                orderby = "dt_ins desc";
            else if (order == EventOrder.DATE_OLD)
                orderby = "dt_ins";

            bool firstOr = true;

            where = "application_id = " + appID;

            // Example: mask 0x05 has bits 0 and 2 set, giving " and (type=1 or type=3)". A mask of
            // zero or less adds " and 1=2", so no rows match.
            if (filterMask > 0)
            {
                where += " and (";

                for (int type = 0; type < 4; type++)
                {
                    if ((filterMask & (0x01 << type)) != 0)
                    {
                        if (!firstOr)
                            where += " or ";
                        else
                            firstOr = false;

                        where += "type=" + (type + 1);
                    }
                }

                where += ")";
            }
            else
                where += " and 1=2";

            IDataReader reader = null;

            try
            {
                // Selects id followed by the inherited field list; GetObjectSet turns the rows
                // into objects, and a null result is passed back as null.
                reader = db.ExecuteReader("select id," + this.fieldDBList + " from log where " + where + " order by " + orderby);

                DBObject[] list = this.GetObjectSet(reader);

                if (list != null)
                {
                    Event[] eventSet = new Event[list.Length];
                    for (int i = 0; i < list.Length; i++)
                        eventSet[i] = (Event)list[i];

                    return eventSet;
                }
                else
                    return null;
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        public OldEventLogger[] GetOldApplicationList()
        {
            ArrayList list = new ArrayList();

            IDataReader reader = null;

            try
            {
                // The inner query opens a second reader while this one is still open; each is
                // closed in its own finally.
                reader = db.ExecuteReader("select distinct application_id from log order by application_id desc");

                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    // The current run is left out of the list.
                    if (id == applicationID)
                        continue;

                    IDataReader reader2 = null;
                    try
                    {
                        // The earliest dt_ins of that run becomes its start date; a run that
                        // returns no row is not added.
                        reader2 = db.ExecuteReader("select dt_ins from log where application_id=" + id + " order by dt_ins limit 1");
                        if (reader2.Read())
                            list.Add(new OldEventLogger(id, reader2.GetDateTime(0)));
                    }
                    finally
                    {
                        db.CloseReader(reader2);
                    }
                }

                // Null rather than an empty array when there are no earlier runs.
                if (list.Count > 0)
                    return (OldEventLogger[])list.ToArray(typeof(OldEventLogger));
                else
                    return null;
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        public void Clear(int filterMask, ClearMode mode)
        {
            Clear(filterMask, mode, applicationID);
        }
        /// <summary>
        /// Unlike FindEvents, a mask of zero or less adds no type condition, so rows of every type
        /// are deleted; a positive mask with none of the low four bits set gives " and 1=2" and
        /// deletes nothing. Example: mask 0x02 gives " and (type=2)".
        /// </summary>
        public void Clear(int filterMask, ClearMode mode, int appID)
        {
            string typeFilter = "";
            if (filterMask > 0)
            {
                for (int type = 0; type < 4; type++)
                    if ((filterMask & (0x01 << type)) != 0)
                        typeFilter += (typeFilter.Length == 0 ? " and (" : " or ") + "type=" + (type + 1);
                typeFilter = typeFilter.Length > 0 ? typeFilter + ")" : " and 1=2";
            }

            // ALL ignores the application ID, CURRENT deletes only appID's run, PREVIOUS deletes
            // every run numbered below it, and any other mode does nothing.
            if (mode == ClearMode.ALL)
                db.ExecuteCommand("delete from log where 1=1" + typeFilter);
            else if (mode == ClearMode.CURRENT)
                db.ExecuteCommand("delete from log where application_id=" + appID + typeFilter);
            else if (mode == ClearMode.PREVIOUS)
                db.ExecuteCommand("delete from log where application_id<" + appID + typeFilter);
        }

        private void Add(EventType type, string message)
        {
            // Event types whose integer value is below LogLevel's are dropped silently, with no
            // row and no event.
            if ((int)type < (int)this.logLevel)
              return;

            Event ev;
            // Alternating column names and values, all as strings; dt_ins is not supplied here.
            object[] fieldVals = new string[] { "application_id", Convert.ToString(applicationID), "source", GetStackTrace(), "type", Convert.ToString((int)type), "message", message };
            ev = (Event)New(fieldVals);

            // Raised only after the row has been created, carrying the new Event.
            if (EventAdded != null)
                EventAdded(this, new EventEventArgs(ev));
        }

        public void Debug(string message)
        {
            Add(EventType.DEBUG, message);
        }

        public void Info(string message)
        {
            Add(EventType.INFO, message);
        }

        public void Warning(string message)
        {
            Add(EventType.WARNING, message);
        }

        public void Error(string message)
        {
            Add(EventType.ERROR, message);
        }

        /// <summary>
        /// Frames 0 to 2 are skipped; when reached through Add from Debug, Info, Warning or Error
        /// those are this method, Add and the public logging method, so the text starts at their
        /// caller. Passing true asks for file and line details where symbols are available.
        /// </summary>
        protected string GetStackTrace()
        {
            StringBuilder stackTrace = new StringBuilder();

            StackTrace st = new StackTrace(true);

            for (int i = st.FrameCount, n = 3; n < i; n++)
            {
                StackFrame sf = st.GetFrame(n);
                stackTrace.Append(sf.ToString());
            }
            return stackTrace.ToString();
        }

    }


    /// <summary>
    /// Table: log
    /// Event
    /// id
    /// application_id int
    /// source varchar(100)
    /// type int(11)
    /// dt_ins timestamp
    /// message
    /// </summary>
    public class Event : DBObject
    {
        /// <summary>
        /// The arrays are parallel: application_id and type are ints, source and message use code
        /// x, which GetState hands back as read, and dt_ins is a date.
        /// </summary>
        public override string[] FieldDBName { get { return new string[] { "application_id", "source", "type", "dt_ins", "message" }; } }
        public override string[] FieldDBType { get { return new string[] { "i", "x", "i", "d", "x" }; } }
        public override string[] FieldDBDefault { get { return new string[] { "0", "Server", "1", "NOW()", "" }; } }
        /// <summary>
        /// Uses dt_ins as the key instead of the default id.
        /// </summary>
        public override string[] FieldDBKey { get { return new string[] { "dt_ins" }; } }
        public override string TableName { get { return "log"; } }

        public string Source
        {
            get { return (string)GetState("source"); }
        }

        public EventType Type
        {
            // The cast relies on GetState returning a boxed int for type code i.
            get { return (EventType)GetState("type"); }
        }

        public DateTime InsertDate
        {
            get { return (DateTime)GetState("dt_ins"); }
        }

        public string Message
        {
            get { return (string)GetState("message"); }
        }

        public override string ToString()
        {
            // Milliseconds are appended separately because the default DateTime text omits them.
            return InsertDate.ToString() + "." + InsertDate.Millisecond + "\t" + Type.ToString() + "\t" + Message;
        }
    }
}
