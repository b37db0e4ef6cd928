using System;
using System.Collections.Generic;
using System.IO;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Client.Operators;
using Xunit;

namespace Weldatix.Tests.Net
{
    [Collection("Net")]
    public class MirrorTests : NetTestBase
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "wxmirror-" + Guid.NewGuid());

        private string Dir(string name, params string[] files)
        {
            string d = Path.Combine(root, name);
            Directory.CreateDirectory(d);
            foreach (string f in files) File.WriteAllText(Path.Combine(d, f), f + " " + new string('x', 5000));
            return d;
        }

        private void Run(Action<MessageClientOperatorHandler> start)
        {
            string done = null;
            start((c, op) => { if (op.State != MessageOperatorState.Running) done = op.State + (op.LastReceived != null && op.LastReceived.HaveError ? " " + op.LastReceived.ErrorDescription : ""); });
            Assert.True(WaitFor(() => done != null));
            Assert.Equal("Done", done);
        }

        private static void AssertSame(string dir1, string dir2, string name)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir1, name)), File.ReadAllBytes(Path.Combine(dir2, name)));
        }

        [Fact]
        public void MirrorDownUpAndDelta()
        {
            string srv = Dir("srv", "a.txt", "b.txt"), cli = Dir("cli");
            Run(h => Client.MirrorFolderClient(cli, srv, "*.*", false, h));
            AssertSame(srv, cli, "a.txt");
            AssertSame(srv, cli, "b.txt");

            string up = Dir("up", "c.txt"), srvUp = Dir("srvup");
            Run(h => Client.MirrorFolderServer(up, srvUp, "*.*", false, h));
            AssertSame(up, srvUp, "c.txt");

            // the second upload of a changed file goes as an xdelta3 patch that the server applies
            global::Weldatix.IO.XDelta.Version = global::Weldatix.IO.XDeltaVersion.V_3;
            string dl = Dir("dl", "d.txt"), srvDelta = Path.Combine(root, "srvdelta");
            Run(h => Client.MirrorFolderServerDelta(dl, srvDelta, "*.*", false, true, h));
            AssertSame(dl, srvDelta, "d.txt");
            File.AppendAllText(Path.Combine(dl, "d.txt"), "changed");
            List<string> received = new List<string>();
            Server.FileReceived += (s, conn, file) => received.Add(Path.GetFileName(file));
            Run(h => Client.MirrorFolderServerDelta(dl, srvDelta, "*.*", false, true, h));
            AssertSame(dl, srvDelta, "d.txt");
            Assert.Contains(received, f => f.StartsWith("d.txt~~"));
        }

        [Fact]
        public void MirrorKeepsANonAsciiName()
        {
            string srv = Dir("srv", "caff\u00e8.txt"), cli = Dir("cli");
            Run(h => Client.MirrorFolderClient(cli, srv, "*.*", false, h));
            AssertSame(srv, cli, "caff\u00e8.txt");
        }

        [Fact]
        public void FileListAndSendOperators()
        {
            string srv = Dir("srv", "e.txt", "f.txt"), cli = Dir("cli");
            string hash = new DirInfo(srv, "*.*", "")["e.txt"].HashCode;
            Server.MessageFileCommandProvider.GetCustomFileListInfo += args =>
                new[] { Path.Combine(srv, args[0]), hash, "" + new FileInfo(Path.Combine(srv, args[0])).Length };
            Run(h => Client.DownloadFileList(new[] { "e.txt" }, cli, "*.*", "~", false, h));
            AssertSame(srv, cli, "e.txt");
            Assert.False(File.Exists(Path.Combine(cli, "f.txt")));

            string up = Dir("up", "g.txt", "h.txt"), srvUp = Dir("srvup");
            Run(h => Client.StartOperator(new SendFilesOperator(
                new List<string> { Path.Combine(up, "g.txt") }, new List<string> { Path.Combine(srvUp, "g2.txt") }), h));
            Assert.Equal(File.ReadAllText(Path.Combine(up, "g.txt")), File.ReadAllText(Path.Combine(srvUp, "g2.txt")));

            Run(h => Client.StartOperator(new SendFileOperator(up + "/", srvUp + "/", "h.txt", "*.*", "~"), h));
            AssertSame(up, srvUp, "h.txt");
        }

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(root, true);
        }
    }
}
