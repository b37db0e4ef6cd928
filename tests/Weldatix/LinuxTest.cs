using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Weldatix.Linux;
using Xunit;

namespace Weldatix.Tests.Weldatix
{
    public class LinuxTest
    {
        [Fact]
        public void LinuxCommandSplitsTheOutputIntoRows()
        {
            var c = new LinuxCommand("printf", "'a b\\nc d\\ne\\n'", false);
            Assert.Equal(0, c.Run());
            Assert.Equal(new[] { "a b", "c d" }, c.Reply.Select(r => string.Join(" ", r)));
            Assert.Equal(-1, new LinuxCommand("no-such-program-wx", false).Run());
        }

        [Fact]
        public void LinuxCommandReadsAStdErrLongerThanThePipe()
        {
            var c = new LinuxCommand("sh", "-c 'seq 100000 >&2; echo done'", true);
            var run = System.Threading.Tasks.Task.Run(() => c.Run());
            Assert.True(run.Wait(20000));
            Assert.Equal(0, run.Result);
            Assert.Equal("done", c.StdOut.Trim());
            Assert.EndsWith("100000\n", c.StdErr);
        }

        [Fact]
        public void SimpleCommandsRunOnThisMachine()
        {
            string dir = Temp.Dir(), f = Temp.Write(Path.Combine(dir, "it's \"f\""), "x"), link = Path.Combine(dir, "link");
            Assert.Equal(Environment.UserName, SimpleCommands.Whoami().Trim());
            SimpleCommands.SymbolicLink(f, link);
            Assert.Contains("-> " + f, SimpleCommands.LsL(link));
            SimpleCommands.Chmod("600", f);
            Assert.StartsWith("-rw------- ", SimpleCommands.LsL(f));
            SimpleCommands.Sync();
            Assert.True(SimpleCommands.GetCPUNum() >= 1);
        }

        [Fact]
        public void ProcessListFindsAProcessByNameAndKillEndsIt()
        {
            var sleep = Process.Start("sleep", "60");
            var ps = new ProcessList("sleep");
            Assert.Equal(0, ps.Run());
            Assert.Contains(ps.Reply, row => row[0] == sleep.Id.ToString() && row[1] == "sleep");
            SimpleCommands.Kill(sleep.Id);
            Assert.True(sleep.WaitForExit(5000));
        }

        [Fact]
        public void RsyncCopiesAFolder()
        {
            string dir = Temp.Dir();
            Temp.Write(Path.Combine(dir, "src", "sub", "a.txt"), "a");
            Assert.Equal(0, new RSYNC("", Path.Combine(dir, "src") + "/", "", Path.Combine(dir, "dst"), false).Run());
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "dst", "sub", "a.txt")));
        }

        [Fact]
        public void LsyncdMirrorsALocalFolderIntoAnother()
        {
            string dir = Temp.Dir(), watched = Path.Combine(dir, "local", "data");
            System.IO.Directory.CreateDirectory(watched);
            System.IO.Directory.CreateDirectory(Path.Combine(dir, "remote"));
            // The "remote server" is this machine: rsync's remote shell is env, which runs the rsync server here.
            Environment.SetEnvironmentVariable("RSYNC_RSH", "env");
            var config = new LsyncdConfig();
            var xml = new XmlTextReader(new StringReader("<LsyncdConfig enabled=\"true\"><RootLocalDir>" + Path.Combine(dir, "local")
                + "</RootLocalDir><RootRemoteDir>" + Path.Combine(dir, "remote") + "</RootRemoteDir><RemoteServer>WX_LSYNCD=1</RemoteServer><LogDir>"
                + dir + "</LogDir><ConfigDir>" + dir + "</ConfigDir></LsyncdConfig>"));
            xml.MoveToContent();
            config.Load(xml);
            var manager = new LsyncdManager();
            string mirrored = Path.Combine(dir, "remote", "data", "a.txt");
            try
            {
                manager.AddDirToWatch(watched, "data", config);
                manager.AddDirToWatch(Path.Combine(watched, "sub"), "sub", config);
                Assert.Equal("Running", Assert.Single(manager.ProcessList).Status);
                Thread.Sleep(3000);
                File.WriteAllText(Path.Combine(watched, "a.txt"), "a");
                for (int i = 0; i < 60 && !File.Exists(mirrored); i++)
                    Thread.Sleep(500);
            }
            finally
            {
                manager.Drop("data");
            }
            Assert.Equal("a", File.ReadAllText(mirrored));
            Assert.Empty(manager.ProcessList);
        }

        [Fact]
        public void LsyncdWatchesAFolderWhoseNameOnlyBeginsLikeAWatchedOne()
        {
            string dir = Temp.Dir(), local = Path.Combine(dir, "local");
            System.IO.Directory.CreateDirectory(Path.Combine(local, "data"));
            System.IO.Directory.CreateDirectory(Path.Combine(local, "data2"));
            var config = new LsyncdConfig();
            var xml = new XmlTextReader(new StringReader("<LsyncdConfig enabled=\"true\"><RootLocalDir>" + local + "</RootLocalDir><RootRemoteDir>"
                + Path.Combine(dir, "remote") + "</RootRemoteDir><RemoteServer>WX_LSYNCD=1</RemoteServer><LogDir>" + dir + "</LogDir><ConfigDir>" + dir + "</ConfigDir></LsyncdConfig>"));
            xml.MoveToContent();
            config.Load(xml);
            var manager = new LsyncdManager();
            try
            {
                manager.AddDirToWatch(Path.Combine(local, "data"), "data", config);
                manager.AddDirToWatch(Path.Combine(local, "data2"), "data2", config);
                Assert.Equal(2, manager.ProcessList.Count);
            }
            finally
            {
                manager.Drop("data");
                manager.Drop("data2");
            }
        }
    }
}
