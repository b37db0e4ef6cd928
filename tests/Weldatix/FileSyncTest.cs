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
    }
}
