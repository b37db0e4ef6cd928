using System.IO;
using System.Threading;
using Weldatix.IO;
using Xunit;

namespace Weldatix.Tests.Weldatix
{
    [Collection("Weldatix.Singletons")]
    public class FileSyncTest
    {
        [Fact]
        public void FileSyncSharesReadersMakesWritersWaitAndMovesFiles()
        {
            string dir = Temp.Dir(), a = Temp.Write(Path.Combine(dir, "a.txt"), "x");
            var r1 = FileSync.Open(a, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var r2 = FileSync.Open(a, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Assert.Equal(2, FileSync.Singleton.Values[0].readCount);
            bool waited = false;
            FileSyncHandler onWait = (p, m) => waited = true;
            FileSync.Singleton.FileWaiting += onWait;
            var writer = new Thread(() => { var w = FileSync.Open(a, FileMode.Open, FileAccess.Write); w.WriteByte((byte)'y'); FileSync.Close(a, w); });
            writer.Start();
            for (int i = 0; i < 50 && !waited; i++)
                Thread.Sleep(100);
            Assert.True(waited);
            Assert.True(writer.IsAlive);
            FileSync.Close(a, r1);
            FileSync.Close(a, r2);
            Assert.True(writer.Join(10000));
            FileSync.Singleton.FileWaiting -= onWait;
            Assert.Equal("y", File.ReadAllText(a));

            string b = Path.Combine(dir, "b.txt"), c = Path.Combine(dir, "c.txt"), d = Path.Combine(dir, "d.txt");
            FileSync.Copy(a, b);
            FileSync.Rename(b, c);
            FileSync.Move(c, d);
            FileSync.Delete(a);
            Assert.Equal(new[] { d }, System.IO.Directory.GetFiles(dir));
            Assert.Equal("y", File.ReadAllText(d));
            Assert.Equal(0, FileSync.Singleton.Count);
        }

        [Fact]
        public void FileSyncLetsEveryWaitingWriterThrough()
        {
            string a = Temp.Write(Path.Combine(Temp.Dir(), "a.txt"), "");
            var held = FileSync.Open(a, FileMode.Open, FileAccess.Write);
            var writers = new Thread[2];
            for (int i = 0; i < writers.Length; i++)
            {
                writers[i] = new Thread(() => FileSync.Close(a, FileSync.Open(a, FileMode.Append, FileAccess.Write))) { IsBackground = true };
                writers[i].Start();
            }
            Thread.Sleep(1000);
            FileSync.Close(a, held);
            Assert.True(writers[0].Join(20000));
            Assert.True(writers[1].Join(20000));
        }

        [Fact]
        public void FileSyncReleasesAPathWhoseOpenFails()
        {
            string missing = Path.Combine(Temp.Dir(), "missing.txt");
            Assert.Throws<FileNotFoundException>(() => FileSync.Open(missing, FileMode.Open, FileAccess.Write));
            Assert.DoesNotContain(FileSync.Singleton.Values, e => e != null && e.filePath == missing);
        }
    }
}
