/*
 * Base for table-backed records: each instance keeps its column values in a Hashtable keyed by
 * column name, seeded by the constructor with defaults chosen from the subclass's FieldDBName and
 * FieldDBType arrays. Reads go through GetState, which may re-query single columns flagged in
 * FieldDBIsVariabile. Writes go through SetState, which stores the value, calls the
 * OnPropertyChanged hook and raises Changed. The EnableChanges flag both suppresses Changed and
 * forces reads from the local state, and the internal Loaded, Free, Saved and Deleted methods
 * forward to overridable hooks.
 */
using System;
using System.Collections;
using log4net;

namespace Weldatix.Data
{
    public abstract class DBObject
    {
        /// <summary>
        /// When false, Changed is not raised and GetState reads only the cached state, so no
        /// database re-queries happen.
        /// </summary>
        private bool enableChanges;
        private static log4net.ILog log = log4net.LogManager.GetLogger("dbobject");

        public abstract string[] FieldDBName { get; }
        public abstract string[] FieldDBType { get; }
        public abstract string[] FieldDBDefault { get; }
        public abstract string TableName { get; }
        /// <summary>
        /// The cast assumes state["id"] holds an int; a freshly constructed object has -1 here.
        /// </summary>
        public int ID { get { return (int)state["id"]; } }

        #region Virtual properties

        public virtual object[] FieldDBNull { get { return null; } }
        /// <summary>
        /// Parallel to FieldDBName; a true entry makes GetState fetch that column from the database
        /// on each read, and a null array turns this off for every field.
        /// </summary>
        public virtual bool[] FieldDBIsVariabile { get { return null; } }
        public virtual string[] FieldDBKey { get { return new string[] { "id" }; } }

        #endregion


        /// <summary>
        /// Called from the base constructor, so an override runs before the subclass's own
        /// constructor body and must not rely on the subclass's fields.
        /// </summary>
        protected virtual DBase GetDB()
        {
            return DBase.Singleton;
        }

        public DBase DB { get { return db; } }

        public event DBObjectEventHandler Changed;

        protected DBase db = null;
        protected Hashtable state = null;

        protected DBObject()
        {
            db = GetDB();

            enableChanges = true;

            state = new Hashtable();

            state["id"] = -1;
            // FieldDBType is indexed in step with FieldDBName, so both arrays need the same
            // length; type codes other than s, i, f and d (such as x) get no entry and read back
            // as null.
            for (int i = 0; i < FieldDBName.Length; i++)
            {
                switch (FieldDBType[i])
                {
                    case "s":
                        state[FieldDBName[i]] = "";
                        break;
                    case "i":
                    case "f":
                        state[FieldDBName[i]] = 0;
                        break;
                    case "d":
                        state[FieldDBName[i]] = null;
                        break;
                }
            }
        }

        public bool EnableChanges
        {
            set
            {
                enableChanges = value;
            }
            get
            {
                return enableChanges;
            }
        }

        /// <summary>
        /// Maps EnableChanges onto forceLocalRead: while changes are disabled, flagged columns are
        /// served from the cache instead of re-queried.
        /// </summary>
        public object GetState(string name)
        {
            if (enableChanges)
                return GetState(name,false);
            else
                return GetState(name,true);
        }

        public object GetState(string name, bool forceLocalRead)
        {
            // Re-querying needs both a variable-field list and a non-forced read; otherwise the
            // cached value is returned with no check that the name exists.
            if (!forceLocalRead && this.FieldDBIsVariabile != null)
            {
                int index = -1 ;
                for (int i = 0; i < FieldDBName.Length; i++)
                    if (FieldDBName[i] == name)
                    {
                        index = i;
                        break;
                    }

                if (index == -1)
                    throw new Exception("Field: " + name + " does not exist in " + TableName + " table!");

                if (FieldDBIsVariabile != null && FieldDBIsVariabile[index] == true)
                {
                    // Reads the one column for this row's id; the conversion below is picked by
                    // the first character of the field's type code.
                    object val = db.ExecuteScalar("select " + name + " from " + this.TableName + " where id = " + ID);
                    switch (FieldDBType[index][0])
                    {
                        case 's':
                        case 'x':
                            if (val != System.DBNull.Value)
                                return val;
                            else
                                return null;
                        case 'f':
                            if (val != System.DBNull.Value)
                                return Convert.ToDouble(val.ToString());
                            else
                                return null;
                        // Unlike the other types, a NULL date yields DateTime.MinValue rather than
                        // null.
                        case 'd':
                            if (val != System.DBNull.Value)
                                return DateTime.Parse(val.ToString());
                            else
                                return DateTime.MinValue;
                        // Any other type code, including i, is converted to int.
                        default:
                            if (val != System.DBNull.Value)
                                return Convert.ToInt32(val);
                            else
                                return null;
                    }
                }
            }

            return state[name];
        }

        /// <summary>
        /// Stores the value without calling the hook or raising Changed, unlike SetState.
        /// </summary>
        internal void SetStateRow(string name, object val)
        {
            state[name] = val;
        }                

        /// <summary>
        /// Returns true only when the value differed and SetState ran. Example: state holds 1.5 as
        /// a double and val is 1.5f; object.Equals fails on the differing types, but
        /// Convert.ToSingle(1.5) equals 1.5f, so false is returned and nothing fires.
        /// </summary>
        public bool SetState_DoCheck(string name, object val)
        {
            if (object.Equals(val, state[name]))
                return false;

            if (val != null && val.GetType() == typeof(float))
                if (val.Equals(Convert.ToSingle(state[name])))
                    return false;

            SetState(name, val);
            return true;
        }

        /// <summary>
        /// The state is updated before the hook and the event, so handlers that read the field
        /// locally already see the new value.
        /// </summary>
        public void SetState(string name, object val)
        {
            state[name] = val;
            OnPropertyChanged(name, val);
            FireChanged(name);
        }

        #region manage class event code

        internal void Loaded()
        {
            this.OnLoaded();
        }

        protected virtual void OnLoaded()
        { }

        internal void Free()
        {
            this.OnFree();
        }

        protected virtual void OnFree()
        { }

        internal void Saved()
        {
            this.OnSaved();
        }

        protected virtual void OnSaved()
        { }

        internal void Deleted()
        {
            this.OnDeleted();
        }

        protected virtual void OnDeleted()
        { }

        #endregion

        /// <summary>
        /// Skipped entirely while EnableChanges is false, so changes made in that time are never
        /// announced.
        /// </summary>
        protected void FireChanged(string name)
        {
            if (enableChanges)
                if (this.Changed != null)
                    this.Changed(this, new DBObjectEventArgs(this, name));
        }

        protected virtual void OnPropertyChanged(string name, object val)
        { }

    }

}
