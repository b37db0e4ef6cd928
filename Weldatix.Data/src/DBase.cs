/*
 * Wraps one shared MySQL connection and its settings, which come from a config section or from
 * constructor arguments. It runs text SQL through ExecuteDataSet, ExecuteScalar, ExecuteCommand
 * and ExecuteReader. Each of these can also use a caller's own connection and transaction. A lock
 * serializes work on the shared connection. Failed calls are retried after a one-second pause and
 * rethrown on the fourth failure. Some paths reopen the shared connection between attempts. Static
 * helpers turn values into SQL literals. ParseSQL fills {n} placeholders with those literals.
 * OpenNewConnection hands out separate connections that the caller must return through
 * Close(conn).
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;
using MySql.Data.MySqlClient;
using System.Text;

namespace Weldatix.Data
{
	public class DBase
	{
        /// <summary>
        /// The English culture keeps '.' as the decimal separator in SQL text, whatever the thread
        /// culture is.
        /// </summary>
        private static CultureInfo en_cultureInfo = CultureInfo.CreateSpecificCulture("en");

        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(DBase));

        /// <summary>
        /// OpenNewConnection raises ConnectionError on every failed attempt, passing the 1-based
        /// attempt number and the exception message.
        /// </summary>
        public delegate void ConnectionErrorHandler(int retryNr, string msg);
        public static event ConnectionErrorHandler ConnectionError;
        private static long id = 0;

		private string baseConnStr;

		/// <summary>
		/// Created on first access, from the "dbase" config section.
		/// </summary>
		public static DBase Singleton {
			get {
				if ( singleton == null )
					singleton = new DBase("dbase");

				return singleton;
			}
		}
        /// <summary>
        /// Every Execute* call and Open/Close lock on this object, so only one command uses
        /// baseConn at a time. Monitor locks are reentrant, so Close and Open can be called while
        /// it is held.
        /// </summary>
        private string objLock = Convert.ToString("1");
        private MySqlConnection baseConn = null;

		private string host="";
		private string user="";
		private string password="";
		private string currentSchema="";
		private bool debug=false;
		public bool Debug {
			get { return debug; }
			set { debug = value; }
		}
		public bool IsConnected {
			get {
				if ( baseConn != null )
					return (baseConn.State==ConnectionState.Open);
				else
					return false;
			}
		}

		private bool statistics=false;
		public bool Statistics {
			get { return statistics; }
			set { statistics = value; }
		}

		private static DBase singleton=null;
		private int connectionCount=0;
		private const int warnTimeout=500;

		/// <summary>
		/// Each read increments the counter, which tags debug and statistics log lines so a query
		/// can be matched with its timing.
		/// </summary>
		private static long Id {
			get { id++; return id; }
		}

        public string CurrentSchema
        {
            get { return currentSchema; }
            // Only the connection string changes. A connection that is already open keeps its
            // schema until the next Open.
            set
            {
                currentSchema = value;
                RebuildStringConnection();
            }
        }
		/// <summary>
		/// Reads the keys host, user, password and schema, plus optional debug and statistics
		/// values parsed with Boolean.Parse. A missing section or any exception is logged, not
		/// thrown, so construction always succeeds, possibly with empty settings.
		/// </summary>
		public DBase(string configName)
		{
			try {
				IDictionary diz=(IDictionary)ConfigurationSettings.GetConfig(configName);
				if ( diz != null ) {
					host = (string)diz["host"];
					user = (string)diz["user"];
					password = (string)diz["password"];
					currentSchema = (string)diz["schema"];
					if ( diz.Contains("debug") )	debug = Boolean.Parse((string)diz["debug"]);
					if ( diz.Contains("statistics") )	statistics = Boolean.Parse((string)diz["statistics"]);
                    RebuildStringConnection();
				} else
					log.Error("Database entry (" + configName + ") not set in .config file!");

			} catch ( Exception ex ) {
				log.Error(ex.ToString());
			}

		}

		public DBase(string host,string user,string password,string db,bool debug,bool statistics) {
			try {
				this.host = host;
				this.user = user;
				this.password = password;
				this.currentSchema = db;
				this.debug = debug;
				this.statistics = statistics;
                RebuildStringConnection();
			} catch ( Exception ex ) {
				log.Error(ex.ToString());
			}
		}

		public void SetAccess(string host,string user,string password) {
			this.host=host;
			this.user=user;
			this.password=password;
			RebuildStringConnection();
		}
        /// <summary>
        /// Pooling is on, so opening and closing connections reuses pooled ones.
        /// </summary>
        private void RebuildStringConnection()
        {
            baseConnStr = "server=" + host + ";user id=" + user + "; password=" + password + "; database=" + currentSchema;
            baseConnStr += ";pooling=true; charset=utf8";
        }
		public static string FormatString(string s) {
			return FormatString(s,true);
		}
		/// <summary>
		/// Doubles single quotes and backslashes; for example, O'Brien becomes 'O''Brien'. Pass
		/// false when the caller supplies the surrounding quotes itself, as ParseSQL does.
		/// </summary>
		public static string FormatString(string s,bool addQuotationMark) {
			StringBuilder sb=new StringBuilder();

			if ( addQuotationMark ) sb.Append("'");
			char ch;
			for (int i=0;i<s.Length;i++) {
				ch=s[i];
				switch ( ch ) {
					case '\'':
						sb.Append("''");
						break;
					case '\\':
						sb.Append("\\\\");
						break;
					default:
						sb.Append(ch);
						break;
				}
			}
			if ( addQuotationMark ) sb.Append("'");

			return sb.ToString();
			
		}


		/// <summary>
		/// Hours come from TotalHours, truncated, so 26 h 30 min gives '26:30:0.0'. No field is
		/// zero-padded.
		/// </summary>
		public static string FormatTimeSpan(TimeSpan ts) {
			return "'" + string.Format("{0}:{1}:{2}.{3}", (int)(ts.TotalHours),ts.Minutes,ts.Seconds,ts.Milliseconds) + "'";
		}
		public static string FormatTimeSpanWithoutQuotes(TimeSpan ts) {
			return string.Format("{0}:{1}:{2}.{3}", (int)(ts.TotalHours),ts.Minutes,ts.Seconds,ts.Milliseconds);
		}

		/// <summary>
		/// No component is zero-padded, so month 3 prints as 3.
		/// </summary>
		public static string FormatDateTime(DateTime dt) {
			return "'" + string.Format("{0}-{1}-{2} {3}:{4}:{5}", dt.Year,dt.Month,dt.Day,dt.Hour,dt.Minute,dt.Second) + "'";
		}
		public static string FormatReal(float val) {
			return Convert.ToString(val,en_cultureInfo);
		}
		public static string FormatReal(double val) {
			return Convert.ToString(val,en_cultureInfo);
		}

		/// <summary>
		/// The connection string is rebuilt so that schema or access changes made since the last
		/// Open take effect. Failures are only logged, so callers must check IsConnected.
		/// </summary>
		public void Open() {
			lock(objLock) {
				try {
					log.Info("Connecting to: server=" + host + "; database=" + currentSchema);
					if ( baseConn!= null ) 
						Close();

                    RebuildStringConnection();
					baseConn = new MySqlConnection(baseConnStr);

					if ( baseConn.State != ConnectionState.Closed )
						baseConn.Close();

					baseConn.Open();
					log.Info("Connected");
				} catch ( Exception ex ) {
					log.Error("OpenConnection Error due to : "+ex.Message+"\n");
				}
			}
		}

		/// <summary>
		/// If baseConn is null, the resulting exception is caught and logged.
		/// </summary>
		public void Close() {
			lock (objLock) {
				try {
					baseConn.Close();
					baseConn.Dispose();
					baseConn=null;				
				} catch ( Exception ex ) {
					log.Error("CloseConnection Error due to : "+ex.Message+"\n");
				}
			}
		}

		/// <summary>
		/// Decrements the counter that OpenNewConnection increments. The counter only appears in
		/// log output.
		/// </summary>
		public void Close(MySqlConnection conn) {
			try {
				if ( conn != null )
					conn.Close();
				connectionCount--;
			} catch ( Exception ex ) {
				log.Error("CloseConnection Error due to : "+ex.Message+"\n");
			}
		}
		protected void KillConnection(MySqlConnection c) {
		}

		public DataSet ExecuteDataSet(string sql) {
			return ExecuteDataSet(sql,null,null);
		}
		/// <summary>
		/// Unlike ExecuteScalar and ExecuteCommand, this does not open the shared connection first.
		/// The lock is taken once per attempt and is held during the one-second pause.
		/// </summary>
		public DataSet ExecuteDataSet(string sql,MySqlConnection conn,MySqlTransaction transaction) {
			DateTime dtBeginning=DateTime.Now;
			long ID=0;
			int executionCounter=0;
			while (true) {
				lock (objLock) {
					try {
						if ( debug || statistics ) {
							ID=Id;
							log.Debug("["+ID.ToString()+"]"+sql);
						}
						dtBeginning = DateTime.Now;
						MySqlCommand comm=new MySqlCommand();
						// A null conn uses the shared connection.
						if ( conn is null)
							comm.Connection=baseConn;
						else
							comm.Connection=conn;
						comm.CommandText=sql;
						comm.CommandType=CommandType.Text;
						if ( transaction != null )
							comm.Transaction = transaction;
                    
						MySqlDataAdapter da=new MySqlDataAdapter(comm);
						DataSet ds=new DataSet();
						da.Fill(ds);

						if ( statistics ) log.Debug("["+ID.ToString()+"]"+(DateTime.Now-dtBeginning).ToString());
						// Any query slower than warnTimeout (500 ms) is logged as a warning.
						if ( DateTime.Now-dtBeginning>TimeSpan.FromMilliseconds(warnTimeout) ) log.Warn("Slow query: " + (DateTime.Now-dtBeginning).ToString() + " " + sql);
						comm.Parameters.Clear();
						return ds;
					} catch ( MySqlException ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + ex);
							System.Threading.Thread.Sleep(1000);
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					} catch (SystemException ex) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + ex);
							System.Threading.Thread.Sleep(1000);
                            // Reconnects only when the shared connection is in use and no
                            // transaction is present. Reopening would not fix a caller's own
                            // connection, and the transaction would be lost.
                            if (conn == null && transaction == null)
                            {
                                Close();
                                Open();
                            }
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					} catch ( Exception ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + ex);
							System.Threading.Thread.Sleep(1000);
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					}
				}
			}
		}
		public object ExecuteScalar(string sql) {
			return ExecuteScalar(sql,null,null);
		}
		public object ExecuteScalar(string sql,MySqlConnection conn) {
			return ExecuteScalar(sql,conn,null);
		}
		public object ExecuteScalar(string sql,MySqlConnection conn,MySqlTransaction transaction) {
            // Opens the shared connection on demand when no caller connection is given.
            if (conn == null && (baseConn == null || baseConn.State != ConnectionState.Open))
                Open();
            
            DateTime dtBeginning=DateTime.Now;
			long ID=0;
			int executionCounter=0;

			while (true) {
				lock (objLock) {
					try {

						MySqlCommand comm=new MySqlCommand();
						if ( conn is null)
							comm.Connection=baseConn;
						else
							comm.Connection=conn;
						comm.CommandText=sql;
						comm.CommandType=CommandType.Text;
						if ( transaction != null )
							comm.Transaction = transaction;
						ID=Id;
						if ( debug || statistics ) {
							ID=Id;
							log.Debug("["+ID.ToString()+"]"+sql);
						}
						dtBeginning = DateTime.Now;

						object o=comm.ExecuteScalar();

						if ( statistics ) log.Debug("["+ID.ToString()+"]"+(DateTime.Now-dtBeginning).ToString() + " " + sql);
						if ( DateTime.Now-dtBeginning>TimeSpan.FromMilliseconds(warnTimeout) ) log.Warn("Slow query: " + (DateTime.Now-dtBeginning).ToString() + " " + sql);

						comm.Parameters.Clear();
						return o;
					} catch ( SystemException ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString()+ " " + ex.Message);
							System.Threading.Thread.Sleep(1000);
                            if (conn == null && transaction == null)
                            {
                                Close();
                                Open();
                            }
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					} catch ( Exception ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + " " + ex.Message);
							System.Threading.Thread.Sleep(1000);
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					}
				}
			}
		}

		public DataRow ExecuteDataRow(string sql) {
			DataSet ds= ExecuteDataSet(sql);
			if ( ds == null )
				return null;
			else if ( ds.Tables.Count == 0)
				return null;
			else if ( ds.Tables[0].Rows.Count == 0)
				return null;
			else
				return ds.Tables[0].Rows[0];
		}
		public IDataReader ExecuteReader(string sql,MySqlConnection conn,MySqlTransaction transaction) {
			DataSet ds=ExecuteDataSet(sql,conn,transaction);
			return new MyReader(ds);
		}
		public IDataReader ExecuteReader(string sql,MySqlConnection conn) {
			DataSet ds=ExecuteDataSet(sql,conn,null);
			return new MyReader(ds);
		}
		public IDataReader ExecuteReader(string sql) {	
			return ExecuteReader(sql,null,null);						
		}
		public void CloseReader(IDataReader reader) {	
		}
		public int ExecuteCommand(string sql) {
			return ExecuteCommand(sql,null,null);
		}
		public int ExecuteCommand(string sql,MySqlConnection conn) {
			return ExecuteCommand(sql,conn,null);
		}
		public int ExecuteCommand(string sql,MySqlConnection conn,MySqlTransaction transaction) {
            if (conn == null && (baseConn == null || baseConn.State != ConnectionState.Open))
                Open();

			DateTime dtBeginning=DateTime.Now;
			long ID=0;
			int executionCounter=0;
			// Here the lock surrounds the whole retry loop, so other threads wait through all
			// attempts and pauses.
			lock (objLock) {
				while (true) {
					try {
						MySqlCommand comm=new MySqlCommand();
						if ( conn is null)
							comm.Connection=baseConn;
						else
							comm.Connection=conn;
						comm.CommandText=sql;
						comm.CommandType=CommandType.Text;
						if ( transaction != null )
							comm.Transaction = transaction;

						if ( debug || statistics ) {
							ID=Id;
							log.Debug("["+ID.ToString()+"]"+sql);
						}
						dtBeginning = DateTime.Now;

						int count=comm.ExecuteNonQuery();

						if ( statistics ) log.Debug( "["+ID.ToString()+"]"+(DateTime.Now-dtBeginning).ToString() + " " + sql);
						if ( DateTime.Now-dtBeginning>TimeSpan.FromMilliseconds(warnTimeout) ) log.Warn("Slow query: " + (DateTime.Now-dtBeginning).ToString() + " " + sql);
						comm.Parameters.Clear();					
						return count;
					} catch ( SystemException ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + " " + ex.Message);
							System.Threading.Thread.Sleep(1000);
							if ( conn==null && transaction==null ) {
								Close();
								Open();
							}
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					} catch ( Exception ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + ex.Message);
							System.Threading.Thread.Sleep(1000);
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					}
				}
			}
		}
		public int ExecuteCommand(string sql,object[] pars) {
            if (baseConn == null || baseConn.State != ConnectionState.Open)
                Open();
            
			DateTime dtBeginning=DateTime.Now;
			long ID=0;
			int executionCounter=0;
			lock (objLock) {
				while (true) {
					try {
						MySqlCommand comm=new MySqlCommand();
						comm.Connection=baseConn;
						comm.CommandText=sql;
						comm.CommandType=CommandType.Text;
						MySqlParameter[] pp=new MySqlParameter[pars.Length];
						for (int i=0;i<pars.Length;i++) {
							pp[i]=new MySqlParameter("@p"+i,MySqlDbType.Blob);
							pp[i].Value=pars[i];
						}
						if ( pp != null ) {
							foreach (MySqlParameter param in pp) {
								comm.Parameters.Add(param);
							}
						}
						if ( debug || statistics ) {
							ID=Id;
							log.Debug("["+ID.ToString()+"]"+sql);
						}
						dtBeginning = DateTime.Now;

						int count=comm.ExecuteNonQuery();

						if ( statistics ) log.Debug("["+ID.ToString()+"]"+(DateTime.Now-dtBeginning).ToString() + " " + sql);
						if ( DateTime.Now-dtBeginning>TimeSpan.FromMilliseconds(warnTimeout) ) log.Warn("Slow query: " + (DateTime.Now-dtBeginning).ToString() + " " + sql);
						comm.Parameters.Clear();
						return count;
					} catch ( SystemException ex ) {
						executionCounter++;
						if ( executionCounter < 4) {
							log.Warn("attempt nr " + executionCounter.ToString() + ex.Message);
							System.Threading.Thread.Sleep(1000);
							// Reconnects on every SystemException, whatever the connection state.
							Close();
							Open();
						} else {
							log.Error("Error executing: "+sql+" " + ex.ToString());
							throw ex;
						} 
					} catch ( Exception ex ) {
						log.Error("Error executing: "+sql+" " + ex.ToString());
						throw ex;
					}
				}
			}
		}


		/// <summary>
		/// LAST_INSERT_ID is per connection in MySQL, so pass the connection that ran the insert.
		/// Null means the shared one.
		/// </summary>
		public long GetLastID(MySqlConnection conn) {
			return Convert.ToInt64(ExecuteScalar("select LAST_INSERT_ID()",conn));
		}


		/// <summary>
		/// Replaces each {n} with args[n]. A single quote outside braces toggles the quoted state.
		/// DateTime and TimeSpan values are quoted only when outside quotes. Strings are escaped
		/// but never quoted, so put {n} inside quotes in the template. For example, "a={0} and
		/// b='{1}'" with 5 and "x'y" gives "a=5 and b='x''y'". A null argument becomes an empty
		/// string. Non-numeric text between braces throws FormatException. Leading whitespace of
		/// the result is trimmed.
		/// </summary>
		public static string ParseSQL(string sql,params object[] args) {
			string s="";
			bool isfield=false;
			bool insinglequote=false;
			string fieldnumbers="";
			for (int i=0;i<sql.Length;i++) {
				if ( sql[i]=='\'' ) insinglequote=!insinglequote;
				if ( sql[i]=='{' ) {
					isfield=true;
					fieldnumbers="";
					continue;
				} else if ( sql[i]=='}' ) {
					isfield=false;
					int a=int.Parse(fieldnumbers);
					if ( args[a] is DateTime ) {
						if ( insinglequote )
							s+= ParseDateTime((DateTime)args[a]);
						else
							s+= "'"+ParseDateTime((DateTime)args[a])+"'";
					} else if ( args[a] is TimeSpan ) {
						if ( insinglequote )
							s+= FormatTimeSpanWithoutQuotes((TimeSpan)args[a]);
						else
							s+= "'"+FormatTimeSpanWithoutQuotes((TimeSpan)args[a])+"'";
					} else if ( args[a] is float) {
						s+=FormatReal((float)args[a]);
					} else if ( args[a] is double ) {
						s+=FormatReal((double)args[a]);
					} else if ( args[a] is string ) {
						s+=FormatString((string)args[a],false);
					} else if ( args[a] is decimal ) {
						s+=Convert.ToString((decimal)args[a],en_cultureInfo);
					} else
						s+=args[a]?.ToString();
					continue;
				}
				
				if ( isfield ) 
					fieldnumbers+=sql[i].ToString();
				else
					s+=sql[i].ToString();
			}
			return s.TrimStart();
		}
		private static string ParseDateTime(DateTime dt) {
			return dt.ToString("yyyy-MM-dd HH:mm:ss");
		}
		/// <summary>
		/// Makes up to 3 attempts, pausing one second after each failure, and rethrows the third
		/// failure. The returned connection belongs to the caller and should be released with
		/// Close(conn) so the counter stays balanced.
		/// </summary>
		public MySqlConnection OpenNewConnection(string connectionName) {
			int retries=3;
			int retryNr=0;
			while ( retryNr < retries ) {
				try {
					MySqlConnection conn = new MySqlConnection(baseConnStr);
					conn.Open();
					connectionCount++;
					return conn;
				} catch ( Exception ex ) {
					log.Error("["+connectionName+"]"+ex.ToString());
					log.Debug("Current connection number: " + connectionCount.ToString() );
					ConnectionError?.Invoke(retryNr+1,ex.Message);

					if ( retryNr == retries-1 )
						throw ex;
					else
						System.Threading.Thread.Sleep(1000);
				}
				retryNr++;
			}
			return null;
		}
	}
		
}
