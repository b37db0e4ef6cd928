/*
 * Maps one database table to a cache of row objects whose type is given by DBClass. The
 * constructor reads the column metadata from a prototype instance. Lookups (FindByID, Find,
 * FindSet, GetObjectSet) run SQL built from the field list, turn each row into an object through
 * Load, and keep one instance per id in objCache, so repeated queries return the same object. Each
 * cached object's Changed event is wired to Obj_Changed, which writes the changed column back
 * through Save and re-raises Changed on the collection. New inserts a row and then loads it
 * through FindByID, Delete and Reload drop rows from the cache, and Added, Deleted and Changed
 * report these steps to subscribers.
 */
using System;
using System.Collections;
using MySql.Data.MySqlClient;
using System.Data;
using System.Reflection;
using System.Linq;
using System.Text;
using log4net;
using System.Collections.Generic;
using System.Globalization;

namespace Weldatix.Data
{
    public abstract class DBCollection : IEnumerable
    {
        /// <summary>
        /// Copied from the prototype object in the constructor; every query and command in this
        /// class runs through it.
        /// </summary>
        protected DBase db = null;
        protected log4net.ILog log = log4net.LogManager.GetLogger("DBCollection");
        /// <summary>
        /// Parallel arrays copied from the prototype, where index i in each describes the same
        /// column. The first character of a fieldDBType entry picks the conversion in Load and the
        /// formatting in FormatDBValue: s and x for text, f for double, d for date and time, b for
        /// bytes, and anything else for integer.
        /// </summary>
        private string[] fieldDBName, fieldDBType, fieldDBDefault, fieldDBKey;
        /// <summary>
        /// Per-column substitute that Load stores when a column is DB null; when the array itself
        /// is null, Load falls through to the per-type handling in its switch instead.
        /// </summary>
        private object[] fieldDBNull;
        private string tableName;
        /// <summary>
        /// Comma-separated column lists, built once in the constructor. The normalized form
        /// prefixes each name with the table name and is the one used in every select and in the
        /// insert.
        /// </summary>
        protected string fieldDBList, fieldDBListNormalized;
        protected abstract Type DBClass { get; }

        /// <summary>
        /// Maps a row id to its loaded object so each id has a single instance; it is also the lock
        /// object for Find, FindByID, GetObjectSet and Reload.
        /// </summary>
        private Hashtable objCache = null;

        #region FieldDBFKKey
        public virtual object[] FieldDBFKKey { get { return null; } }
        #endregion

        #region FieldDBOrderBy
        public virtual string[] FieldDBOrderBy { get { return null; } }
        #endregion

        #region Events
        /// <summary>
        /// Added is raised by New, Deleted by Delete(int) and Reload but not by BulkDelete, and
        /// Changed by Obj_Changed after the column has been saved.
        /// </summary>
        public event DBObjectEventHandler Added;
        public event DBObjectEventHandler Deleted;
        public event DBObjectEventHandler Changed;
        #endregion

        #region Properties
        public DBase DB { get { return db; } }
        public string[] FieldDBName { get { return fieldDBName; } }
        public string[] FieldDBType { get { return fieldDBType; } }
        public string TableName { get { return tableName; } }
        #endregion


        #region Constructors
        /// <summary>
        /// Builds a throwaway instance of DBClass only to copy its metadata; that instance is never
        /// cached. With fields name and age on table person, fieldDBList becomes name,age and
        /// fieldDBListNormalized becomes person.name,person.age.
        /// </summary>
        protected DBCollection()
        {
            objCache = new Hashtable();

            // DBClass needs a public parameterless constructor: GetConstructor returns null
            // without one, and the Invoke call then throws.
            DBObject obj = (DBObject)DBClass.GetConstructor(new Type[] { }).Invoke(null);

            if (obj != null)
            {
                this.db = obj.DB;
                this.fieldDBName = obj.FieldDBName;
                this.fieldDBType = obj.FieldDBType;
                this.fieldDBDefault = obj.FieldDBDefault;
                this.fieldDBNull = obj.FieldDBNull;
                this.fieldDBKey = obj.FieldDBKey;
                this.tableName = obj.TableName;
            }

            fieldDBListNormalized = "";
            fieldDBList = "";

            foreach (string val in fieldDBName)
            {
                fieldDBList += val + ",";
                fieldDBListNormalized += tableName + "." + val + ",";
            }

            // Drops the trailing comma. At least one field name is required, since an empty list
            // would pass a length of -1 to Substring and throw.
            fieldDBList = fieldDBList.Substring(0, fieldDBList.Length - 1);
            fieldDBListNormalized = fieldDBListNormalized.Substring(0, fieldDBListNormalized.Length - 1);
        }

        /// <summary>
        /// Works like the parameterless constructor, except that Activator.CreateInstance builds
        /// the prototype with args choosing the constructor. Load still creates row objects through
        /// the parameterless constructor, so DBClass needs one anyway.
        /// </summary>
        protected DBCollection(object[] args)
        {
            objCache = new Hashtable();

            DBObject obj = (DBObject)Activator.CreateInstance(DBClass, args);

            if (obj != null)
            {
                this.db = obj.DB;
                this.fieldDBName = obj.FieldDBName;
                this.fieldDBType = obj.FieldDBType;
                this.fieldDBDefault = obj.FieldDBDefault;
                this.fieldDBNull = obj.FieldDBNull;
                this.fieldDBKey = obj.FieldDBKey;
                this.tableName = obj.TableName;
            }

            fieldDBListNormalized = "";
            fieldDBList = "";

            foreach (string val in fieldDBName)
            {
                fieldDBList += val + ",";
                fieldDBListNormalized += tableName + "." + val + ",";
            }

            fieldDBList = fieldDBList.Substring(0, fieldDBList.Length - 1);
            fieldDBListNormalized = fieldDBListNormalized.Substring(0, fieldDBListNormalized.Length - 1);
        }
        #endregion


        #region Enumerator
        public IEnumerator GetEnumerator()
        {
            return new DBCollectionEnumerator(this);
        }
        public int Count
        {
            get
            {
                // Counts rows in the table with a fresh query on every read, so the result can
                // differ from the number of cached objects.
                return Convert.ToInt32(db.ExecuteScalar("select count(*) from " + tableName));
            }
        }

        #endregion


        /// <summary>
        /// Hook run after an object is loaded or refreshed by Find, FindByID, GetObjectSet and
        /// Update, but not by the in-place refresh inside Reload(); the base version does nothing.
        /// </summary>
        protected virtual void OnLoad(DBObject obj)
        { }

        /// <summary>
        /// Reads the cache without taking its lock.
        /// </summary>
        public bool IsObjectInCache(int id)
        {
            return objCache.ContainsKey(id);
        }

        /// <summary>
        /// Reload the table content from the database, updating objects already loaded and loading new ones.
        /// Objects deleted form the table are deleted from the collection, creating Delete events.
        /// </summary>
        public void Reload()
        {
            // Any exception is logged and swallowed, so callers see no failure and the cache may
            // be left only partly refreshed.
            try
            {
                lock (objCache)
                {
                    List<int> ids = new List<int>();
                    // Column 0 is the id, so the fields start at column 1 and the in-place Load is
                    // called with withID set to true.
                    IDataReader reader = db.ExecuteReader("select id, " + fieldDBListNormalized + " from " + tableName);
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        ids.Add(id);
                        
                        // Cached objects are overwritten field by field without calling Loaded or
                        // OnLoad. Ids not yet cached are loaded through FindByID, which runs its
                        // own query and adds them to the cache.
                        if( objCache.ContainsKey(id) )
                            this.Load(reader, (DBObject)objCache[id], true);
                        else
                            this.FindByID(id);
                    }

                    // Ids to drop are collected first because removing Hashtable entries while
                    // enumerating its keys would invalidate the enumeration.
                    List<int> idsDelete = new List<int>();
                    foreach (int id in objCache.Keys)
                        if (!ids.Contains(id))
                            idsDelete.Add(id);

                    foreach (int id in idsDelete)
                    {
                        // Each vanished object leaves the cache before its Deleted() call and the
                        // event, the same order Delete(int) uses.
                        DBObject obj = (DBObject)objCache[id];
                        objCache.Remove(id);
                        obj.Deleted();
                        if (Deleted != null)
                            Deleted(this, new DBObjectEventArgs(obj));
                    }
                }
            }
            catch (Exception exc)
            {
                log.Error(exc.ToString());
            }
        }

        /// <summary>
        /// Fixes the decimal separator to a point when FormatDBValue writes f columns, whatever the
        /// thread culture is.
        /// </summary>
        private static CultureInfo en_cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en");

        /// <summary>
        /// Creates a new DBClass instance and fills it from the reader's current row. With withID,
        /// column 0 holds the id and field i is read from column i+1. Without it, field i is read
        /// from column i, which matches the select in FindByID that leaves out the id.
        /// </summary>
        private DBObject Load(IDataReader reader, bool withID)
        {
            int add = 0;
            object val;

            DBObject obj = (DBObject)DBClass.GetConstructor(new Type[] { }).Invoke(null);

            if (withID)
            {
                obj.SetStateRow("id", reader.GetValue(0));
                add = 1;
            }

            for (int i = 0; i < fieldDBName.Length; i++)
            {
                // When a substitute array exists, a DB null stores fieldDBNull[i] and skips the
                // type switch; otherwise the switch stores null, except for d columns.
                if (reader.IsDBNull( i + add) && fieldDBNull!=null)
                {
                    obj.SetStateRow(fieldDBName[i], fieldDBNull[i]);
                    continue;
                }

                // Switches on the first character of the type code, so an empty type string would
                // throw here.
                switch (fieldDBType[i][0])
                {
                    case 's':
                    case 'x':
                        val = reader.GetValue(i + add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetString(i + add));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    case 'f':
                        val = reader.GetValue(i + add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetDouble(i + add));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    // A d column read as DB null becomes DateTime.MinValue rather than null.
                    case 'd':
                        val = reader.GetValue(i + add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetDateTime(i + add));
                        else
                            obj.SetStateRow(fieldDBName[i], DateTime.MinValue);
                        break;
                    case 'b':
                        val = reader.GetValue(i + add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], (byte[])val);
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    // Every code not listed, including i, is read as a 32-bit integer through
                    // Convert.ToInt32, which throws for values outside the Int32 range.
                    default:
                        val = reader.GetValue(i + add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], Convert.ToInt32(val));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Refreshes an existing object in place instead of creating one. Here add is the running
        /// column index: it starts at 1 when column 0 holds the id and at 0 otherwise, and it
        /// advances at the end of each pass through the switch.
        /// </summary>
        private void Load(IDataReader reader, DBObject obj, bool withID)
        {
            int add = 0;
            object val;

            if (withID)
                add = 1;

            for (int i = 0; i < fieldDBName.Length; i++)
            {
                if (reader.IsDBNull( add) && fieldDBNull!=null)
                {
                    obj.SetStateRow(fieldDBName[i], fieldDBNull[i]);
                    continue;
                }

                switch (fieldDBType[i][0])
                {
                    case 's':
                    case 'x':
                        val = reader.GetValue(add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetString(add));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    case 'f':
                        val = reader.GetValue(add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetDouble(add));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    case 'd':
                        val = reader.GetValue(add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], reader.GetDateTime(add));
                        else
                            obj.SetStateRow(fieldDBName[i], DateTime.MinValue);
                        break;
                    case 'b':
                        val = reader.GetValue(add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], (byte[])val);
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                    default:
                        val = reader.GetValue(add);
                        if (val != System.DBNull.Value)
                            obj.SetStateRow(fieldDBName[i], Convert.ToInt32(val));
                        else
                            obj.SetStateRow(fieldDBName[i], null);
                        break;
                }

                add++;
            }
        }

        private void Save(DBObject obj, string field)
        {
            int i;

            for (i = 0; i < fieldDBName.Length; i++)
            {
                if (fieldDBName[i] == field)
                {
                    switch (fieldDBType[i][0])
                    {
                        case 'b':
                            db.ExecuteCommand("update " + tableName + " set " + field + "=@p0 where id=" + obj.ID, new object[] { obj.GetState(field, true) });
                            break;
                        default:
                            db.ExecuteCommand("update " + tableName + " set " + field + "=" + FormatDBValue(field, obj.GetState(field, true)) + " where id=" + obj.ID);
                            break;
                    }
                }
            }

            obj.Saved();
        }

        /// <summary>
        /// Turns a value into SQL literal text according to the named column's type code. A null
        /// value gives NULL, and a name that matches no column gives an empty string.
        /// </summary>
        internal string FormatDBValue(string field, object val)
        {
            if (val == null) return "NULL";

            for (int i=0; i<this.fieldDBName.Length; i++)
                if (fieldDBName[i] == field)
                {
                    switch (fieldDBType[i][0])
                    {
                        case 's':
                            return DBase.FormatString(val.ToString());

                        case 'f':                            
                            // Empty text becomes 0; otherwise the en culture is used, so 3.5 is
                            // written as 3.5 and not as 3,5.
                            return  (val.ToString().Length > 0) ? Convert.ToString(val, en_cultureInfo) : "0";

                        case 'i':                            
                            return (val.ToString().Length > 0) ? val.ToString() : "0";

                        case 'x':
                            return DBase.FormatString(val.ToString());

                        case 'd':
                            if (val is DateTime)
                            {
                                DateTime d = (DateTime)val;

                                // The parts are not zero-padded: month 3, day 7 and hour 9 appear
                                // as 3, 7 and 9 inside the quoted text.
                                return "'" + string.Format("{0}-{1}-{2} {3}:{4}:{5}", d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second) + "'";
                            }
                            else
                                return DBase.FormatString(val.ToString());
                        case 'b':
                            // The bytes are not inlined. The value's text is quoted and handed to
                            // the MySQL function LOAD_FILE, which reads a file at that path on the
                            // server.
                            return "LOAD_FILE(" + DBase.FormatString(val.ToString()) + ")";
                        default:
                            return val.ToString();
                    }
                }

            return "";
        }

        /// <summary>
        /// Gives a column's declared default as SQL text. Defaults for f, s and x columns are
        /// quoted through DBase.FormatString, and all others are used exactly as written. A name
        /// that matches no column gives an empty string.
        /// </summary>
        private string FormatDBValueDefault(string field)
        {
            for (int i = 0; i < this.fieldDBName.Length; i++)
                if (fieldDBName[i] == field)
                {
                    switch (fieldDBType[i][0])
                    {
                        case 'f':
                            return DBase.FormatString(fieldDBDefault[i]);
                        case 's':  
                        case 'x':
                            return DBase.FormatString(fieldDBDefault[i]);
                        default:
                            return fieldDBDefault[i];
                    }
                }

            return "";
        }

        public DBObject New()
        {
            // Passes a single pair whose name is empty, so every column takes its default unless
            // some field is named with the empty string.
            return New("", null);
        }

        public DBObject New(string field, object field_val)
        {
            return New(new object[] { field, field_val });
        }

        /// <summary>
        /// fieldValCouple is read as name and value pairs, with names at even positions and values
        /// at odd ones. Columns are written in declared order, each taken from the first pair that
        /// names it or else from its default. With fields name and age and the pairs {age, 5},
        /// values becomes the name default followed by 5.
        /// </summary>
        public DBObject New(object[] fieldValCouple)
        {
            string values = "";
            bool found;
            for (int i = 0; i < fieldDBName.Length; i++)
            {
                found = false;
                if (fieldValCouple != null)
                {
                    for (int j = 0; j < fieldValCouple.Length; j += 2)
                    {
                        if (fieldDBName[i] == (string)fieldValCouple[j])
                        {
                            values += FormatDBValue(fieldDBName[i], fieldValCouple[j + 1]) + ",";
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                    values += FormatDBValueDefault(fieldDBName[i]) + ",";
            }

            values = values.Substring(0, values.Length - 1);

            // The insert and GetLastID share one dedicated connection, since MySQL reports the
            // last inserted id per connection. The connection is closed in finally even when the
            // insert fails.
            MySqlConnection conn = db.OpenNewConnection("New item for: " + tableName);
            try
            {
                db.ExecuteCommand("insert into " + tableName + " (" + fieldDBListNormalized + ") values(" + values + ")",conn);
                int id = (int)db.GetLastID(conn);
                // Loads and caches the new row through FindByID before Added fires, so handlers
                // receive the cached instance.
                DBObject obj = FindByID(id);
                
                if (Added != null)
                    Added(this, new DBObjectEventArgs(obj));

                return obj;
            }
            finally
            {
                db.Close(conn);
            }
        }

        /// <summary>
        /// Wraps one field and its value into a pair array for Find(object[]).
        /// </summary>
        protected DBObject Find(string field, string val)
        {
            object[] fieldVals = new string[] { field, val };
            return Find(fieldVals);
        }

        /// <summary>
        /// Joins name and value pairs with and. A null value becomes is NULL, and other values go
        /// through FormatDBValue. An empty array gives 1=1 so the where clause still parses. For
        /// {name, x, age, null} the result is name= followed by the formatted x, then and age is
        /// NULL. A null array, or an odd length, throws.
        /// </summary>
        internal string GetWhere(object[] fieldVals)
        {
            string where = "";
            if (fieldVals.Length == 0) return "1=1";

            for (int i = 0; i < fieldVals.Length; i += 2)
            {
                if (i > 0) where += " and ";
                where += fieldVals[i].ToString() + (fieldVals[i + 1] == null ? " is NULL" : "=" + FormatDBValue(fieldVals[i].ToString(), fieldVals[i + 1]));
            }

            return where;
        }

        /// <summary>
        /// Returns the object for the first matching row only, or null when no row matches. If that
        /// row's id is already cached, the cached object is returned as it is, without reloading
        /// its fields from the row.
        /// </summary>
        protected DBObject Find(object[] fieldVals)
        {
            lock(objCache)
            {
                IDataReader reader = null;
                try
                {
                    reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName + " where " + GetWhere(fieldVals));

                    if (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        DBObject obj = (DBObject)objCache[id];
                        if (obj == null)
                        {
                            // A new object is loaded, hooked to Obj_Changed so later edits are
                            // written back, stored in the cache, and then passed to Loaded() and
                            // OnLoad. The same sequence appears in the ordered Find, in FindByID
                            // and in GetObjectSet.
                            obj = this.Load(reader, true);
                            obj.SetState("id", id);
                            obj.Changed += new DBObjectEventHandler(Obj_Changed);
                            objCache[id] = obj;
                            obj.Loaded();
                            this.OnLoad(obj);
                        }
                        return obj;
                    }
                    else
                        return null;
                }
                finally
                {
                    // The reader is closed even when Load throws or no row matches.
                    db.CloseReader(reader);
                }
            }
        }

        /// <summary>
        /// Like Find(object[]), but orderBy is appended as raw SQL and decides which matching row
        /// comes first.
        /// </summary>
        protected DBObject Find(object[] fieldVals, string orderBy)
        {
            lock (objCache)
            {
                IDataReader reader = null;
                try
                {
                    reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName + " where " + GetWhere(fieldVals) + " order by " + orderBy);

                    if (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        DBObject obj = (DBObject)objCache[id];
                        if (obj == null)
                        {
                            obj = this.Load(reader, true);
                            obj.SetState("id", id);
                            obj.Changed += new DBObjectEventHandler(Obj_Changed);
                            objCache[id] = obj;
                            obj.Loaded();
                            this.OnLoad(obj);
                        }
                        return obj;
                    }
                    else
                        return null;
                }
                finally
                {
                    db.CloseReader(reader);
                }
            }
        }

        /// <summary>
        /// Checks the cache first and queries only on a miss. The select leaves out id, so Load
        /// reads fields from column 0 and the id is set from the argument. Returns null and caches
        /// nothing when the row does not exist.
        /// </summary>
        public virtual DBObject FindByID(int id)
        {
            lock (objCache)
            {
                DBObject obj = (DBObject)objCache[id];
                if (obj == null)
                {
                    IDataReader reader = null;
                    try
                    {
                        reader = db.ExecuteReader("select " + fieldDBListNormalized + " from " + tableName + " where id=" + id);
                        
                        if (reader.Read())
                        {
                            obj = this.Load(reader, false);
                            obj.SetState("id", id);
                            obj.Changed += new DBObjectEventHandler(Obj_Changed);
                            objCache[id] = obj;
                            obj.Loaded();
                            this.OnLoad(obj);
                        }
                        else
                            return null;
                    }
                    finally
                    {
                        db.CloseReader(reader);
                    }
                }
                return obj;
            }
        }

        public void Reload(DBObject obj)
        {
            // Alias for Update.
            this.Update(obj);
        }

        /// <summary>
        /// Refreshes an object from its row in place, then calls Loaded and OnLoad. Unlike the
        /// lookups, it does not lock the cache, and a missing row raises DBException.
        /// </summary>
        public void Update(DBObject obj)
        {
            IDataReader reader = null;
            try
            {
                reader = db.ExecuteReader("select " + fieldDBListNormalized + " from " + tableName + " where id=" + obj.ID);

                if (reader.Read())
                {
                    this.Load(reader, obj, false);
                    obj.Loaded();
                    this.OnLoad(obj);
                }
                else
                    throw new DBException("cannot find object for update: " + obj.ID.ToString());
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        public DBObject[] FindSet(object[] fieldVals, string orderBy)
        {
            IDataReader reader = null;
            try
            {
                // An empty orderBy becomes ID, while a null orderBy leaves the query unordered; a
                // null fieldVals selects every row.
                if (orderBy != null && orderBy.Length == 0)
                    orderBy = "ID";

                if (fieldVals != null)
                {
                    if (orderBy != null)
                        reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName + " where " + GetWhere(fieldVals) + " order by " + orderBy);
                    else
                        reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName + " where " + GetWhere(fieldVals));
                }
                else
                {
                    if (orderBy != null)
                        reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName + " order by " + orderBy);
                    else
                        reader = db.ExecuteReader("select id," + fieldDBListNormalized + " from " + tableName);
                }

                // Errors are logged and turned into null, and GetObjectSet also returns null when
                // no row matches, so callers get null in both cases.
                return (DBObject[])GetObjectSet(reader);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                return null;
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        public DBObject[] FindSet(string where, string orderBy)
        {
            return FindSet(where, orderBy, -1);
        }

        /// <summary>
        /// where and orderBy are appended as raw SQL text, and a limit of -1 leaves the row count
        /// unbounded. Any exception is logged together with the built command and turned into a
        /// null result.
        /// </summary>
        public DBObject[] FindSet(string where, string orderBy, int limit)
        {
            IDataReader reader = null;
            string cmd = "";

            try
            {
                if (where != null)
                {
                    if (orderBy != null)
                        cmd = "select id," + fieldDBListNormalized + " from " + tableName + " where " + where + " order by " + orderBy;
                    else
                        cmd = "select id," + fieldDBListNormalized + " from " + tableName + " where " + where;
                }
                else
                {
                    if (orderBy != null)
                        cmd = "select id," + fieldDBListNormalized + " from " + tableName + " order by " + orderBy;
                    else
                        cmd = "select id," + fieldDBListNormalized + " from " + tableName;
                }

                if (limit != -1)
                    cmd += " limit " + limit;

                reader = db.ExecuteReader(cmd);

                return (DBObject[])GetObjectSet(reader);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString() + " " + cmd);
                return null;
            }
            finally
            {
                db.CloseReader(reader);
            }
        }

        /// <summary>
        /// Copies the result into an array whose element type is DBClass, so callers can cast it to
        /// an array of the concrete row type. A null result, meaning an error or no rows, passes
        /// through as null.
        /// </summary>
        public Array FindTypedSet(object[] fieldVals, string orderBy)
        {
            DBObject[] objs = FindSet(fieldVals, orderBy);
            if (objs != null)
            {
                Array list = Array.CreateInstance(this.DBClass, objs.Length);

                objs.CopyTo(list, 0);

                return list;
            }
            else
                return null;
        }

        public Array FindTypedSet(string where, string orderBy)
        {
            return FindTypedSet(where, orderBy, -1);
        }

        /// <summary>
        /// Same typed copy as the pair-based version, but over a raw where clause with an optional
        /// limit.
        /// </summary>
        public Array FindTypedSet(string where, string orderBy, int limit)
        {
            DBObject[] objs = FindSet(where, orderBy, limit);
            if (objs != null)
            {
                Array list = Array.CreateInstance(this.DBClass, objs.Length);

                objs.CopyTo(list, 0);

                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Reads all remaining rows under the cache lock, reusing cached objects by id and loading
        /// the rest; the reader must hold the id in column 0. Returns null instead of an empty
        /// array when there are no rows.
        /// </summary>
        protected DBObject[] GetObjectSet(IDataReader reader)
        {
            lock (objCache)
            {
                ArrayList list = new ArrayList();
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    DBObject obj = (DBObject)objCache[id];
                    if (obj == null)
                    {
                        obj = this.Load(reader, true);
                        obj.SetState("id", id);
                        obj.Changed += new DBObjectEventHandler(Obj_Changed);
                        objCache[id] = obj;
                        obj.Loaded();
                        this.OnLoad(obj);
                    }
                    list.Add(obj);
                }

                if (list.Count == 0)
                    return null;

                return (DBObject[])list.ToArray(typeof(DBObject));
            }
        }

        /// <summary>
        /// Like Delete(int), but without raising Deleted. FindByID runs first, so an uncached row
        /// is loaded and cached only to be removed. An id with no row changes nothing and returns
        /// null.
        /// </summary>
        public DBObject BulkDelete(int id)
        {
            DBObject obj = FindByID(id);

            if (obj != null)
            {
                // The cache entry is removed before the delete command runs, so if the command
                // fails the object is already out of the cache while its row remains.
                objCache.Remove(id);
                db.ExecuteCommand("delete from " + tableName + " where id=" + id);
                obj.Deleted();
            }

            return obj;
        }

        /// <summary>
        /// Removes the object from the cache and the table, calls its Deleted() and then raises the
        /// collection's Deleted event. Returns the removed object, or null if the id has no row.
        /// </summary>
        public DBObject Delete(int id)
        {
            DBObject obj = FindByID(id);

            if (obj != null)
            {
                objCache.Remove(id);
                db.ExecuteCommand("delete from " + tableName + " where id=" + id);
                obj.Deleted();
                if (this.Deleted != null)
                    this.Deleted(this, new DBObjectEventArgs(obj));
            }

            return obj;
        }

        protected void Delete(object[] whereFieldVals)
        {
            // Finds every match ordered by ID and deletes each one through Delete(int), so Deleted
            // fires once per row. Nothing happens when no row matches, because FindSet then
            // returns null.
            DBObject[] objs = FindSet(whereFieldVals, "ID");
            if (objs != null)
            {
                foreach (DBObject obj in objs)
                    Delete(obj.ID);
            }
        }

        /// <summary>
        /// Attached to every object the collection loads. e.Param names the changed field, Save
        /// writes that column, and only after that is Changed re-raised on the collection.
        /// </summary>
        private void Obj_Changed(object sender, DBObjectEventArgs e)
        {
            this.Save((DBObject)sender, e.Param);

            if (Changed != null)
                Changed(this, e);
        }
    }
}
