using System;
using System.IO;
using System.Linq;
using System.Xml;
using Weldatix.Data;
using Weldatix.IO;
using Xunit;

namespace Weldatix.Tests.Weldatix
{
    /// <summary>Both caches go through the one FileCache.Singleton, so they run in one class, one after the other.</summary>
    [Collection("Weldatix.Singletons")]
    public class CacheTest
    {
        static CacheConfig Config(string dir, string head)
        {
            string xml = "<Config>" + head + "<Cache><CacheLogFilePath>" + Path.Combine(dir, "changes.log") + "</CacheLogFilePath><ToMirror><Entry>"
                + "<SrcDir>" + Path.Combine(dir, "remote") + "</SrcDir><DestDir>" + Path.Combine(dir, "local") + "</DestDir></Entry></ToMirror></Cache></Config>";
            var reader = new XmlTextReader(new StringReader(xml));
            reader.ReadStartElement("Config");
            return new CacheConfig(reader);
        }

        [Fact]
        public void FileCacheMirrorsAllThenOnlyTheLoggedChanges()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maxId"));
            string dir = Temp.Dir(), remote = Path.Combine(dir, "remote"), local = Path.Combine(dir, "local");
            string a = Temp.Write(Path.Combine(remote, "a.txt"), "a1");
            File.WriteAllText(Path.Combine(dir, "changes.log"), "1\t" + a + "\n");
            File.WriteAllText(Path.Combine(dir, "changes.log.maxid"), "1");
            FileCache.Init(Config(dir, "<Type>Simple</Type>"));

            Assert.True(FileCache.Singleton.CheckAndUpdate());
            Assert.Equal("a1", File.ReadAllText(Path.Combine(local, "a.txt")));

            File.WriteAllText(a, "a2");
            string b = Temp.Write(Path.Combine(remote, "sub", "b.txt"), "b1");
            File.WriteAllText(Path.Combine(dir, "changes.log"), "2\t" + b + "\n1\t" + a + "\n");
            File.WriteAllText(Path.Combine(dir, "changes.log.maxid"), "2");
            Assert.True(FileCache.Singleton.CheckAndUpdate());
            Assert.Equal("b1", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
            Assert.Equal("a1", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal(Path.Combine(local, "sub", "b.txt"), FileCache.Singleton.GetFilePath(b, true));
            Assert.Null(FileCache.Singleton.GetFilePath(Path.Combine(remote, "c.txt"), true));
            Assert.Equal("/elsewhere/c.txt", FileCache.Singleton.GetFilePath("/elsewhere/c.txt", true));
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maxId"));
        }

        [Fact]
        public void CacheWithDiskLimitEvictsTheOldestFilePastItsLimit()
        {
            string dir = Temp.Dir();
            string a = Temp.Write(Path.Combine(dir, "remote", "a.txt"), "new file");
            string old = Path.Combine(dir, "local", "old.bin");
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(old));
            using (var sparse = File.Create(old))
                sparse.SetLength(1L << 40); // 1 TB that takes no room: more than the 1% of the disk the cache may fill
            SqliteDB.Init(Path.Combine(dir, "cache.db"), false);
            SqliteDB.Singleton.Connect();
            FileCache.Init(Config(dir, "<Type>WithDiskLimit</Type><FreeSpaceLimit>99%</FreeSpaceLimit>"));
            var cache = Assert.IsType<FileCashWithDiskLimit>(FileCache.Singleton);
            Assert.Equal(1L << 40, cache.Sum("size", "file_cache"));
            cache.debug = false;

            Assert.Equal(Path.Combine(dir, "local", "a.txt"), cache.GetFilePath(a, true));
            Assert.Equal("new file", File.ReadAllText(Path.Combine(dir, "local", "a.txt")));
            Assert.False(File.Exists(old));
            Assert.Equal(8, cache.Sum("size", "file_cache"));
            SqliteDB.Singleton.Dispose();
        }

        [Fact]
        public void CacheWithDiskLimitFromInitRecordsEachCopyAndEvictsTheLeastRecentlyUsed()
        {
            string dir = Temp.Dir(), old = Path.Combine(dir, "local", "old.bin");
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(old));
            long disk = DriveInfo.GetDrives().Where(d => dir.StartsWith(d.RootDirectory.FullName)).OrderBy(d => d.RootDirectory.FullName.Length).Last().TotalSize;
            using (var sparse = File.Create(old))
                sparse.SetLength(disk - 10); // with no free space kept, the whole budget but 10 bytes
            File.SetLastAccessTimeUtc(old, new DateTime(2000, 1, 1));
            SqliteDB.Init(Path.Combine(dir, "cache.db"), false);
            SqliteDB.Singleton.Connect();
            FileCache.Init(Config(dir, "<Type>WithDiskLimit</Type><FreeSpaceLimit>0%</FreeSpaceLimit>"));
            var cache = Assert.IsType<FileCashWithDiskLimit>(FileCache.Singleton);

            foreach (string name in new[] { "a", "b", "c" })
                Assert.NotNull(cache.GetFilePath(Temp.Write(Path.Combine(dir, "remote", name), "four"), true));
            Assert.Equal(12, cache.Sum("size", "file_cache")); // a, b, c: old.bin, used least recently, made room for c
            SqliteDB.Singleton.Dispose();
        }

        [Fact]
        public void CacheWithDiskLimitRefusesALimitAsBigAsTheDisk()
        {
            string dir = Temp.Dir();
            System.IO.Directory.CreateDirectory(Path.Combine(dir, "local"));
            Assert.Throws<Exception>(() => new FileCashWithDiskLimit(Config(dir, "<Type>WithDiskLimit</Type><FreeSpaceLimit>100%</FreeSpaceLimit>")));
        }

        [Fact]
        public void CacheConfigReadsADecimalFreeSpaceLimitAndRefusesAnUnknownUnit()
        {
            Assert.Equal(1.5, Config(Temp.Dir(), "<Type>WithDiskLimit</Type><FreeSpaceLimit>1.5GB</FreeSpaceLimit>").FreeSpaceLimit);
            Assert.Throws<Exception>(() => Config(Temp.Dir(), "<Type>WithDiskLimit</Type><FreeSpaceLimit>20MB</FreeSpaceLimit>"));
        }
    }
}
