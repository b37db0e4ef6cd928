using System;
using System.Data;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Weldatix.Data;
using Xunit;

namespace Weldatix.Tests.Data {
	// Against MariaDB on 127.0.0.1 as the user that .ci/run creates; the schema is 005's Weldatix.Data.sql,
	// loaded into a database made here. The test host has no "dbase" section, so DBase.Singleton is pointed here.
	public class MariaDbTests {
		static readonly DBase db = DBase.Singleton;

		static MariaDbTests() {
			db.SetAccess("127.0.0.1", "weldatix", "weldatix");
			db.ExecuteCommand("drop database if exists weldatix_test; create database weldatix_test");
			db.CurrentSchema = "weldatix_test";
			db.Open();
			db.ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Weldatix.Data.sql")));
		}

		class Events : EventLogger {
			public Events() : base(MariaDbTests.db) { }
			public Event ByMessage(string m) { return (Event)Find("message", m); }
		}

		[Fact]
		public void DBase_Runs_Sql_Reconnects_And_Retries() {
			db.ExecuteCommand("create table t_dbase (id int auto_increment primary key, name varchar(20), data blob)");
			MySqlConnection conn = db.OpenNewConnection("test");
			Assert.Equal(1, db.ExecuteCommand("insert into t_dbase (name) values ('a')", conn));
			long id = db.GetLastID(conn);
			db.Close(conn);
			db.ExecuteCommand("update t_dbase set data=@p0 where id=" + id, new object[] { new byte[] { 1, 2, 3 } });
			DataRow row = db.ExecuteDataRow("select name, data from t_dbase where id=" + id);
			Assert.Equal("a", row[0]);
			Assert.Equal(new byte[] { 1, 2, 3 }, row[1]);
			Assert.Equal(1L, db.ExecuteScalar("select count(*) from t_dbase"));
			db.Close(); // the next query finds no connection, retries and opens it again
			IDataReader r = db.ExecuteReader("select id from t_dbase");
			Assert.True(r.Read());
			Assert.Equal(id, r.GetInt64(0));
			Assert.Single(db.ExecuteDataSet("select * from t_dbase").Tables[0].Rows);
			Assert.Throws<MySqlException>(() => db.ExecuteCommand("select * from no_such_table"));

			int tries = 0;
			DBase.ConnectionErrorHandler h = (n, m) => tries = n;
			DBase.ConnectionError += h;
			try {
				Assert.ThrowsAny<Exception>(() => new DBase("127.0.0.1", "weldatix", "wrong", "weldatix_test", false, false).OpenNewConnection("bad"));
			} finally { DBase.ConnectionError -= h; }
			Assert.Equal(3, tries);
		}

		[Fact]
		public void DBase_ParseSQL_Writes_A_Decimal_With_A_Point() {
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
			try {
				Assert.Equal("insert into t values (1.5, 2)", DBase.ParseSQL("insert into t values ({0}, {1})", 1.5m, 2));
			} finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
		}

		[Fact]
		public void Event_Collection_New_Find_Update_Reload_Delete() {
			Events c = new Events();
			int deleted = 0;
			c.Deleted += (s, e) => deleted++;
			Event a = (Event)c.New(new object[] { "application_id", "900", "message", "first" });
			Event b = (Event)c.New(new object[] { "application_id", "900", "message", "second" });
			Assert.Same(a, c.FindByID(a.ID));
			Assert.Same(b, c.ByMessage("second"));
			Assert.Equal(2, c.FindSet(new object[] { "application_id", 900 }, "").Length);
			Assert.Contains(a, c.FindSet(new object[] { "dt_ins", a.InsertDate }, "")); // a date is written as SQL reads it
			Event none = (Event)c.New("message", null);
			Assert.Contains(none, c.FindSet(new object[] { "message", null }, ""));

			a.SetState("message", "changed");
			Assert.Equal("changed", db.ExecuteScalar("select message from log where id=" + a.ID));
			db.ExecuteCommand("update log set message='outside' where id=" + b.ID);
			c.Reload(b);
			Assert.Equal("outside", b.Message);

			Event d = (Event)c.New("message", "third");
			db.ExecuteCommand("delete from log where id=" + d.ID);
			c.Reload();
			Assert.Equal(1, deleted);
			Assert.False(c.IsObjectInCache(d.ID));

			Assert.Same(a, c.Delete(a.ID));
			Assert.Same(b, c.BulkDelete(b.ID));
			Assert.Equal(2, deleted); // a bulk delete fires no event
			Assert.Null(c.FindByID(b.ID));
		}

		public class Part : DBObject {
			public override string[] FieldDBName { get { return new[] { "data" }; } }
			public override string[] FieldDBType { get { return new[] { "b" }; } }
			public override string[] FieldDBDefault { get { return new[] { "NULL" }; } }
			public override string TableName { get { return "t_part"; } }
		}
		class Parts : DBCollection { protected override Type DBClass { get { return typeof(Part); } } }

		[Fact]
		public void DBObject_Blob_Field_Is_Saved_Through_A_Parameter_And_Loads_Back() {
			db.ExecuteCommand("create table t_part (id int auto_increment primary key, data blob)");
			Part p = (Part)new Parts().New();
			p.SetState("data", new byte[] { 7, 8 });
			Assert.Equal(new byte[] { 7, 8 }, db.ExecuteScalar("select data from t_part where id=" + p.ID));

			Parts other = new Parts(); // loads the row anew: FindByID, then Reload of the loaded object
			Part q = (Part)other.FindByID(p.ID);
			Assert.Equal(new byte[] { 7, 8 }, q.GetState("data"));
			p.SetState("data", new byte[] { 9 });
			other.Reload(q);
			Assert.Equal(new byte[] { 9 }, q.GetState("data"));
		}

		public class Counter : DBObject {
			readonly string table = "t_counter";
			public Counter() { }
			public Counter(string table) { this.table = table; }
			public override string[] FieldDBName { get { return new[] { "n" }; } }
			public override string[] FieldDBType { get { return new[] { "i" }; } }
			public override string[] FieldDBDefault { get { return new[] { "NULL" }; } }
			public override bool[] FieldDBIsVariabile { get { return new[] { true }; } }
			public override string TableName { get { return table; } }
		}
		class Counters : DBCollection {
			public Counters() { }
			public Counters(string table) : base(new object[] { table }) { }
			protected override Type DBClass { get { return typeof(Counter); } }
		}

		[Fact]
		public void DBObject_Int_Field_Holding_Null_Loads_And_Reads_As_Null() {
			db.ExecuteCommand("create table t_counter (id int auto_increment primary key, n int)");
			Counter c = (Counter)new Counters().New();
			Assert.Null(c.GetState("n"));
			Assert.Equal("t_other", new Counters("t_other").TableName); // built from an object made with the same arguments
		}

		[Fact]
		public void EventLogger_Logs_Finds_And_Clears() {
			EventLogger old = new EventLogger(db);
			old.Info("earlier run");
			EventLogger log = new EventLogger(db);
			Assert.Equal(old.ApplicationID + 1, log.ApplicationID);
			log.LogLevel = Level.INFO;
			log.Debug("d");
			log.Info("i");
			log.Warning("w");
			log.Error("e");
			Assert.Equal("WARNING,ERROR", string.Join(",", log.FindEvents(0x04 | 0x08, EventOrder.DATE_OLD).Select(e => e.Type).OrderBy(t => t)));
			Assert.Equal(3, log.FindEvents(0x0F, EventOrder.DATE_LAST).Length); // debug is below the level
			Assert.Contains(log.GetOldApplicationList(), o => o.ID == old.ApplicationID);
			log.Clear(0, ClearMode.PREVIOUS);
			Assert.Null(log.GetOldApplicationList());
			log.Clear(0, ClearMode.CURRENT);
			Assert.Null(log.FindEvents(0x0F, EventOrder.DATE_LAST));
		}

		[Fact]
		public void EventLogger_Clears_Only_The_Types_Of_The_Mask() {
			EventLogger log = new EventLogger(db);
			log.Info("i");
			log.Error("e");
			log.Clear(0x08, ClearMode.CURRENT);
			Assert.Equal(EventType.INFO, Assert.Single(log.FindEvents(0x0F, EventOrder.DATE_OLD)).Type);
		}

		[Fact]
		public void Statistics_Register_Change_LastValue() {
			StatisticsManager stats = new StatisticsManager(db);
			stats.RegisterVariabile("parts", "parts made", 1);
			stats.ValueHasChanged("parts", 2);
			stats.ValueHasChanged("parts", 2); // unchanged: not stored again
			Assert.Equal(2, stats.GetLastValue("parts"));
			Assert.Equal(2L, db.ExecuteScalar("select count(*) from stats_var_val_i"));
			StatisticsManager again = new StatisticsManager(db);
			again.RegisterVariabile("parts", "parts made", 0); // known: the last stored value is read back
			Assert.Equal(2, again.GetLastValue("parts"));
		}
	}
}
