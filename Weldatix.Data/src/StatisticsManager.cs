using System;
using System.Collections.Generic;
using System.Data;
using log4net;

namespace Weldatix.Data {
	/// <summary>
	/// Helper class to mantain the last parameter information about statistics
	/// </summary>
	class StatEntry {
		private int id;
		private string name;
		private Object val;
		private bool checkInDB;

		public int Id {
			get { return id; }
		}

		public string Name {
			get { return name; }
		}

		public Object Val {
			get { return val; }
			set { val = value; }
		}

		public bool CheckInDB {
			get { return checkInDB; }
		}

		public StatEntry(int id, string name, Object val, bool checkInDB) {
			this.id = id;
			this.name = name;
			this.val = val;
			this.checkInDB = checkInDB;
		}
	}

	/// <summary>
	/// This class is used to save in db entrys that descipe the statistics.
	/// </summary>
	public class StatisticsManager {

		private static StatisticsManager singleton;

		public static StatisticsManager Singleton {
			get {
				// Built lazily from DBase.Singleton, which must be ready first. Lazy creation here
				// is not guarded against concurrent first access.
				if (singleton == null)
					singleton = new StatisticsManager(DBase.Singleton);
				return singleton;
			}
		}

		/// <summary>
		/// This dictionary contains the last value recorded for each variable and the id in db
		/// </summary>
		Dictionary<string, StatEntry> vars = new Dictionary<string, StatEntry>();

		private DBase db;
		private ILog log = LogManager.GetLogger("StatisticsManager");

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="db"></param>
		public StatisticsManager(DBase db) {
			this.db = db;
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		public void RegisterVariabile(string name, string description, int initVal) {
			RegisterVariabile(name, description, initVal, false);
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		/// <param name="checkInDB"></param>
		public void RegisterVariabile(string name, string description, int initVal, bool checkInDB) {
			RegisterVariabile(name, description, (Object)initVal, checkInDB);
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		public void RegisterVariabile(string name, string description, double initVal) {
			RegisterVariabile(name, description, initVal, false);
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		/// <param name="checkInDB"></param>
		public void RegisterVariabile(string name, string description, double initVal, bool checkInDB) {
			RegisterVariabile(name, description, (Object)initVal, checkInDB);
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		public void RegisterVariabile(string name, string description, string initVal) {
			RegisterVariabile(name, description, initVal, false);
		}

		/// <summary>
		/// Create an entry that descipe a variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		/// <param name="checkInDB"></param>
		public void RegisterVariabile(string name, string description, string initVal, bool checkInDB) {
			RegisterVariabile(name, description, (Object)initVal, checkInDB);
		}

		/// <summary>
		/// Create an entry that descipe a variable. Used for each type.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="initVal"></param>
		/// <param name="checkInDB"></param>
		private void RegisterVariabile(string name, string description, Object initVal, bool checkInDB) {
			// Duplicate names are rejected before any database access.
			if (vars.ContainsKey(name))
				throw new Exception("Variable with neme: " + name + " already registerd");

			try {
				StatEntry var;
				DataRow r = db.ExecuteDataRow(DBase.ParseSQL("select id, type from stats_var where name = '{0}'", name));
				if (r != null) {
					// The stored type char selects the value table, for example 'i' selects
					// stats_var_val_i.
					int id = (int)r[0];
					char type = ((String)r[1])[0];
					// The cached value comes from the latest stored row, not from initVal. If no
					// row exists, it is whatever ExecuteScalar returns for an empty result.
					Object lastVal = db.ExecuteScalar(
						"select val from stats_var_val_" + type + " where var_id = " + id + 
						" order by id desc limit 1");
					var = new StatEntry(id, name, lastVal, checkInDB);
				} else {
					char type = GetTypeChar(initVal);
					db.ExecuteCommand(DBase.ParseSQL("insert into stats_var value (null, '{0}', '{1}', '{2}')",
						name, description, type));
					// The id is read back as the largest id, which assumes no other insert
					// happened in between.
					int id = (int)db.ExecuteScalar("select max(id) from stats_var");
					var = new StatEntry(id, name, initVal, checkInDB);
					InsertValue(var);
				}
				// Only added on success. After a logged failure the name stays unregistered and
				// later calls throw.
				vars.Add(name, var);
			} catch (Exception e) {
				log.Error(e.ToString());
			}
		}

		/// <summary>
		/// This function is used to record the changes in vaiable and action on the statistics.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="val"></param>
		public void ValueHasChanged(String name, Object val) {
			ValueHasChanged(name, val, false);
		}

		/// <summary>
		/// This function is used to record the changes in vaiable and action on the statistics.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="val"></param>
		/// <param name="force"></param>
		public void ValueHasChanged(String name, Object val, bool force) {
			if (!vars.ContainsKey(name))
				throw new Exception("Variabile " + name + " not registered");

			try {
				StatEntry var = vars[name];
				bool checkInDb = false;
				if (var.CheckInDB) {
					// The table is chosen from the cached value's runtime type. A value of a
					// different type passed in later would be written to another table.
					char type = GetTypeChar(var.Val);
					Object dbVal = db.ExecuteScalar(
						"select val from stats_var_val_" + type + " where var_id = " + var.Id +
						" order by id desc limit 1 FOR UPDATE");
					// When the stored value differs from the cache, a write happens even if the
					// new value equals the cached one.
					checkInDb = !Object.Equals(dbVal, var.Val);
				}

				// Unchanged values are skipped unless force is set. Object.Equals compares boxed
				// values by type, so 1 and 1.0 count as different.
				if (checkInDb || force || !Object.Equals(val, var.Val)) {
					var.Val = val;
					InsertValue(var);
				}

			} catch (Exception e) {
				log.Error(e.ToString());
			}
		}

		/// <summary>
		/// Return the laste value recorded for this variable.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Object GetLastValue(String name) {
			if (!vars.ContainsKey(name))
				throw new Exception("Variabile " + name + " not registered");

			return vars[name].Val;
		}

		/// <summary>
		/// Insert the variabile in database
		/// </summary>
		/// <param name="var"></param>
		private void InsertValue(StatEntry var) {
			// The value is quoted as text in every table.
			db.ExecuteCommand(DBase.ParseSQL(
				"insert into {0} value (null, {1}, {2}, '{3}')",
				GetTableName(var.Val), DateTime.Now, var.Id, var.Val));
		}

		/// <summary>
		/// Returns the name character that identify the type of the variabile
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private char GetTypeChar(object val) {
			// Types other than Int32 and Double, including null, fall back to 's'.
			if (val is Int32)
				return 'i';
			else if (val is Double)
				return 'd';
			else
				return 's';
		}

		/// <summary>
		/// Return the table name of the variable with the inserted value.
		/// </summary>
		/// <param name="var"></param>
		/// <returns></returns>
		private string GetTableName(object var) {
			return "stats_var_val_" + GetTypeChar(var);
		}
	}
}
