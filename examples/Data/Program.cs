using System;
using Weldatix.Data;

namespace DataExample {
	/// <summary>
	/// Logs to the event log and counts its runs in the statistics of the MariaDB schema named in the "dbase"
	/// section (Weldatix.Data/Weldatix.Data.sql loaded into it), then keeps its run count in a SQLite file too.
	/// </summary>
	class Program {
		static void Main(string[] args) {
			EventLogger log = new EventLogger(DBase.Singleton);
			log.Info("example started");

			StatisticsManager stats = StatisticsManager.Singleton;
			stats.RegisterVariabile("example_runs", "times the example ran", 0);
			stats.ValueHasChanged("example_runs", (int)stats.GetLastValue("example_runs") + 1);
			Console.WriteLine("run " + stats.GetLastValue("example_runs") + ", application " + log.ApplicationID);
			foreach (Event ev in log.FindEvents(0x0F, EventOrder.DATE_OLD))
				Console.WriteLine(ev);

			SqliteDB.Init("example.db", false);
			SqliteDB.Singleton.Connect();
			SqliteDB.Singleton.ExecuteCommand("CREATE TABLE IF NOT EXISTS runs (dt TEXT)");
			SqliteDB.Singleton.ExecuteCommand("INSERT INTO runs VALUES (datetime('now'))");
			Console.WriteLine("runs in example.db: " + SqliteDB.Singleton.ExecuteScalar("SELECT count(*) FROM runs"));
			SqliteDB.Singleton.Dispose();
		}
	}
}
