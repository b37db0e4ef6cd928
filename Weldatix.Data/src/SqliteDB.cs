/*
 * Wraps one SQLite database file behind a static instance. Init must run before Singleton, which
 * throws otherwise, and Connect must run before any Execute method, since they all use the
 * connection it opens. Connect asks for New=True only when the file is absent, raises OnDbCreated
 * after opening that fresh file, and deletes it again if opening fails. Each Execute method
 * rethrows provider errors as a new Exception carrying the SQL text; only ExecuteCommand first
 * checks for corruption, which can close the connection, delete the file and raise DBCorrupted.
 */
using log4net;
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace Weldatix.Data {

	public class SqliteDB {

		/// <summary>
		/// Set by Init and null until then, so Singleton throws before Init.
		/// </summary>
		private static SqliteDB mysqlDb;

		private string dbFilePath;
		private bool compress;

		/// <summary>
		/// Opened by Connect and null before that, so Disconnect and Dispose throw if called first,
		/// and the Execute methods wrap that failure.
		/// </summary>
		private SQLiteConnection sqlite_conn;

		public static SqliteDB Singleton {
			get {
				if (mysqlDb == null)
					throw new Exception("MysqlDB not inizialized. Please use Init()");
				return SqliteDB.mysqlDb;
			}
		}

		private log4net.ILog log = LogManager.GetLogger("SqliteDB");

		private SqliteDB(string dbFilePath, bool compress) {
			log.Debug("Init sql db: " + dbFilePath);
			this.dbFilePath = dbFilePath;
			this.compress = compress;
		}

		/// <summary>
		/// Initialize the static object
		/// </summary>
		/// <param name="dbFilePath"></param>
		/// <param name="compress"></param>
		public static void Init(string dbFilePath, bool compress) {
			// Calling Init again replaces the instance without closing the earlier one's
			// connection.
			Data.SqliteDB.mysqlDb = new SqliteDB(dbFilePath, compress);
		}

		/// <summary>
		/// Create a new connection to the database. If the datbase is not existing, this function will create it.
		/// </summary>
		public void Connect() {
			// Checked before the connection opens, so the catch block deletes the file only when
			// it did not exist beforehand.
			bool isDbExists = false;
			try {
				if (File.Exists(dbFilePath))
					isDbExists = true;

				sqlite_conn = new SQLiteConnection(GetConnectionString(!isDbExists));
				sqlite_conn.Open();
				// Fires only for a file that was absent and opened successfully; an exception from
				// a handler lands in the catch block, which removes the new file.
				if (!isDbExists && sqlite_conn.State == ConnectionState.Open)
					if (OnDbCreated != null)
						OnDbCreated(this, EventArgs.Empty);
			} catch (Exception e) {
				if (sqlite_conn != null) {
					sqlite_conn.Close();
					sqlite_conn.Dispose();
				}

				log.Error("Error creating db. " + e.ToString());
				if (!isDbExists)
					if (File.Exists(dbFilePath))
						File.Delete(dbFilePath);
				// Rethrowing keeps the original exception and stack trace for the caller.
				throw;
			}
		}

		/// <summary>
		/// Close this db connection.
		/// </summary>
		public void Disconnect() {
			sqlite_conn.Close();
		}

		/// <summary>
		/// Call this function berfore setting the instance to NULL or closing the application.
		/// </summary>
		public void Dispose() {
			if (sqlite_conn.State != System.Data.ConnectionState.Closed)
				sqlite_conn.Close();
			sqlite_conn.Dispose();
		}

		/// <summary>
		/// Returns the connectin string to be used to connecto to this database file.
		/// </summary>
		/// <param name="createNew">If true it will create a new database file if not exists.</param>
		/// <returns></returns>
		public string GetConnectionString(bool createNew) {
			// For path a.db with createNew true and compress false this yields "Data
			// Source=a.db;Version=3;New=True;Compress=False;".
			string conn = "Data Source=" + dbFilePath + ";";
			conn += "Version=3;";
			if (createNew)
				conn += "New=True;";
			else
				conn += "New=False;";

			if (compress)
				conn += "Compress=True;";
			else
				conn += "Compress=False;";
			return conn;
		}

		public int ExecuteCommand(string sql) {
			try {
				SQLiteCommand cmd = sqlite_conn.CreateCommand();
				cmd.CommandText = sql;
				int per = cmd.ExecuteNonQuery();
				return per;
			} catch (Exception ex) {
				// Runs before wrapping; when no DBCorrupted subscriber exists its own exception
				// replaces the wrapped one.
				CheckIfDBFileIsCorrupted(sql, ex);
				throw new Exception("Sqlite excepition. sql = '" + sql + "' Error: " + ex.ToString());
			}
		}

		public Object ExecuteScalar(string sql) {
			try {
				SQLiteCommand cmd = sqlite_conn.CreateCommand();
				cmd.CommandText = sql;
				// Gives the first column of the first row, or null when the query returns no rows.
				return cmd.ExecuteScalar();
			} catch (Exception ex) {
				throw new Exception("Sqlite excepition. sql = '" + sql + "' Error: " + ex.ToString());
			}
		}

		public SQLiteDataReader ExecuteReader(string sql) {
			try {
				SQLiteCommand cmd = sqlite_conn.CreateCommand();
				cmd.CommandText = sql;
				// The reader goes to the caller, who must dispose it.
				return cmd.ExecuteReader();
			} catch (Exception ex) {
				throw new Exception("Sqlite excepition. sql = '" + sql + "' Error: " + ex.ToString());
			}
		}

		public object[] ExecuteRow(string sql) {
			try {
				SQLiteCommand cmd = sqlite_conn.CreateCommand();
				cmd.CommandText = sql;
				SQLiteDataReader r = cmd.ExecuteReader();

				// Only the first row is read; no rows gives null rather than an empty array.
				if (r.Read()) {
					object[] res = new object[r.FieldCount];
					r.GetValues(res);
					return res;
				} else
					return null;
			} catch (Exception ex) {
				throw new Exception("Sqlite excepition. sql = '" + sql + "' Error: " + ex.ToString());
			}
		}

		public int InsertBlob(string insertSql, byte[] data) {
			try {
				SQLiteCommand cmd = sqlite_conn.CreateCommand();

				cmd.CommandText = insertSql;
				// The SQL must contain the @data placeholder, so the bytes are bound as binary
				// instead of being spliced into the text.
				SQLiteParameter param = new SQLiteParameter("@data", DbType.Binary);
				param.Value = data;
				cmd.Parameters.Add(param);

				return cmd.ExecuteNonQuery();
			} catch (Exception ex) {
				throw new Exception("Sqlite excepition. sql = '" + insertSql + "' Error: " + ex.ToString());
			}

		}

		private void CheckIfDBFileIsCorrupted(string sql, Exception err) {
			// Matches on the provider's message text, so other failures pass through and
			// ExecuteCommand throws its wrapped exception.
			if (err.Message.Contains("is not a database")
				|| err.Message.Contains("malformed database schema")) {
				log.Debug("ERR message" + err.Message + " sql: " + sql);
				log.Error(err.ToString());

				if (sqlite_conn != null)
					if (sqlite_conn.State == ConnectionState.Open) {
						try {
							sqlite_conn.Close();
						} catch (Exception ex) {
							log.Error(ex.ToString());
						}
					}

				string message = "Application has not been closed correctly and one of his files is corrupted. "
					+ "We will try to solve the problem. Please restart the program.";
				// If deletion fails, the message instead asks the user to delete the file by hand.
				try {
					File.Delete(dbFilePath);
				} catch (Exception ex) {
					log.Error(ex.ToString());
					message = "Application has not been closed correctly. File: \"" + dbFilePath
						+ "\" is corrupted. Please close application and delete it.";
				}

				log.Error(message);
				// With a subscriber the handler gets the message and the method returns; without
				// one the message is thrown.
				if (DBCorrupted != null)
					DBCorrupted(message);
				else
					throw new Exception(message);
			}
		}

		/// <summary>
		/// Call this function to check if a table is empty. Usefull to check whethe it is time to fill it with default values.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public bool TableIsEmpty(string tableName) {
			try {
				log.Debug("Check Empty from " + tableName);
				// Quotes the name as an identifier; embedded quotes are doubled, so a"b becomes
				// "a""b".
				string sql = "SELECT count(*) FROM \"{0}\"";
				int count = Convert.ToInt32(ExecuteScalar(String.Format(sql, tableName.Replace("\"", "\"\""))));
				if (count == 0)
					return true;
			} catch (Exception exc) {
				// Any failure, such as a missing table, is logged and reported as not empty.
				log.Error(exc.Message);
			}
			return false;
		}

		public event EventHandler OnDbCreated;

		public event DBCorruptedHandler DBCorrupted;
	}
}
