using System;
using System.IO;
using Weldatix.Data;
using Xunit;

namespace Weldatix.Tests.Data {
	// SqliteDB over Debian's libsqlite3 (System.Data.SQLite.dll.config maps e_sqlite3 to it under Mono).
	[Collection("Weldatix.Singletons")] // SqliteDB.Singleton is shared with tests/Weldatix/CacheTest
	public class SqliteDBTests {
		static string NewPath() { return Path.Combine(Path.GetTempPath(), "wx-sqlite-" + Guid.NewGuid() + ".db"); }

		[Fact]
		public void SqliteDB_Creates_Runs_And_Reads() {
			SqliteDB.Init(NewPath(), false);
			SqliteDB db = SqliteDB.Singleton;
			bool created = false;
			db.OnDbCreated += (s, e) => created = true;
			db.Connect();
			Assert.True(created);
			db.ExecuteCommand("CREATE TABLE IF NOT EXISTS file_cache (file_path TEXT PRIMARY KEY, data BLOB, size INTEGER)");
			Assert.True(db.TableIsEmpty("file_cache"));
			Assert.Equal(1, db.InsertBlob("INSERT INTO file_cache VALUES ('a', @data, 3)", new byte[] { 1, 2, 3 }));
			Assert.False(db.TableIsEmpty("file_cache"));
			Assert.Equal(3L, db.ExecuteScalar("SELECT SUM(size) FROM file_cache"));
			Assert.Equal(new byte[] { 1, 2, 3 }, db.ExecuteRow("SELECT data FROM file_cache")[0]);
			using (var r = db.ExecuteReader("SELECT file_path FROM file_cache")) {
				Assert.True(r.Read());
				Assert.Equal("a", r.GetString(0));
			}
			db.Dispose();
		}

		[Fact]
		public void SqliteDB_Deletes_A_Corrupted_File() {
			string path = NewPath();
			File.WriteAllText(path, new string('x', 4096));
			SqliteDB.Init(path, false);
			SqliteDB db = SqliteDB.Singleton;
			db.Connect();
			Assert.ThrowsAny<Exception>(() => db.ExecuteCommand("CREATE TABLE IF NOT EXISTS file_cache (file_path TEXT)"));
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void SqliteDB_Keeps_The_File_When_A_Table_Exists() {
			string path = NewPath();
			SqliteDB.Init(path, false);
			SqliteDB db = SqliteDB.Singleton;
			db.Connect();
			db.ExecuteCommand("CREATE TABLE runs (dt TEXT)");
			Assert.ThrowsAny<Exception>(() => db.ExecuteCommand("CREATE TABLE runs (dt TEXT)"));
			Assert.True(File.Exists(path));
			db.Dispose();
		}
	}
}
