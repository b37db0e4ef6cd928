using System;
using System.IO;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Messages;
using Xunit;

namespace Weldatix.Tests.Net
{
    public class Calc
    {
        public string Shown;
        public int Add(int a, int b) { return a + b; }
        public void Show(string text) { Shown = text; }
    }

    [Collection("Net")]
    public class RpcAndFileTests : NetTestBase
    {
        [Fact]
        public void RemoteCallBothWays()
        {
            Server.RPCServer.RegisterURI(new Calc(), "calc");
            object result = null;
            Client.SendRemoteCall("calc", "Add", new object[] { 2, 3 }, (ctx, req, ret) => result = ret);
            Assert.True(WaitFor(() => result != null));
            Assert.Equal(5, result);

            // a call the server pushes on the permanent connection of a client with ReceiveEvent
            Calc ui = new Calc();
            MessageClient listener = new MessageClient();
            listener.ReceiveEvent = true;
            listener.RpcServer.RegisterURI(ui, "ui");
            listener.SetServerHost("127.0.0.1", Port);
            try
            {
                Assert.True(WaitFor(() => listener.MessageEventContext.State == MessageEventContextState.Connected));
                Server.Send(new RPCMessage("ui", "Show", new object[] { "hello" }), (tm, task) => true, true);
                Assert.True(WaitFor(() => ui.Shown == "hello"));
            }
            finally { listener.Dispose(); }
        }

        [Fact]
        public void RemoteCallWithANullArgument()
        {
            Calc calc = new Calc { Shown = "old" };
            Server.RPCServer.RegisterURI(calc, "calc");
            Client.SendRemoteCall("calc", "Show", new object[] { null }, (ctx, req, ret) => { });
            Assert.True(WaitFor(() => calc.Shown == null));
        }

        [Fact]
        public void DownloadAndUploadCheckTheCopy()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wxnet-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                byte[] data = new byte[600000]; // three parts
                new Random(1).NextBytes(data);
                File.WriteAllBytes(Path.Combine(dir, "remote.bin"), data);

                MessageRequest done = null;
                Client.MessageReceived += (c, req) => { if (req.StateObj is string) done = req; };
                Client.DefaultContext.DownloadFile(Path.Combine(dir, "local.bin"), Path.Combine(dir, "remote.bin"), "down");
                Assert.True(WaitFor(() => done != null));
                Assert.False(done.HaveError, done.ErrorDescription);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "local.bin")));

                done = null;
                Client.DefaultContext.UploadFile(Path.Combine(dir, "local.bin"), Path.Combine(dir, "up.bin"), "up");
                Assert.True(WaitFor(() => done != null));
                Assert.False(done.HaveError, done.ErrorDescription);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "up.bin")));

                done = null;
                Client.DefaultContext.DownloadFile(Path.Combine(dir, "x.bin"), Path.Combine(dir, "missing.bin"), "missing");
                Assert.True(WaitFor(() => done != null));
                Assert.True(done.HaveError);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void UploadCutByTheServerEndsWithAnError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wxnet-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "big.bin"), new byte[200 * 262140]);
                MessageRequest done = null;
                Client.MessageReceived += (c, req) => { if (req.StateObj is string) done = req; };
                Client.DefaultContext.UploadFile(Path.Combine(dir, "big.bin"), Path.Combine(dir, "up.bin"), "up");
                // the server writes the parts into up.bin.part, and renames it at the last one
                Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "up.bin.part")), 30000));
                Server.End();
                Assert.True(WaitFor(() => done != null));
                Assert.False(File.Exists(Path.Combine(dir, "up.bin")));
                Assert.True(done.HaveError);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void AckAfterTheSenderEndedIsIgnored()
        {
            MessageConnection conn = null;
            Server.ReceiveCommand += (s, c, cmd) => conn = c;
            Client.SendCommand(1, new[] { "x" });
            Assert.True(WaitFor(() => conn != null));
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[3 * 262140]);
            FileTransferSender sender = new FileTransferSender(conn, file, "never.bin", 77);
            bool sending = false, finished = false;
            // a slow handler: End and the ack below come before the first part is sent
            sender.SendingPart += (snd, c, part, parts, bytes) => { sending = true; System.Threading.Thread.Sleep(500); };
            sender.Finited += (snd, c, error, desc) => finished = true;
            sender.Start();
            // the header's ack, once the header is out, brings the first part
            Assert.True(WaitFor(() => { try { sender.MessageReceived(new FilePartMessage(77, -1)); } catch (NullReferenceException) { } return sending; }));
            sender.End();
            sender.MessageReceived(new FilePartMessage(77, -1)); // the ack of a part sent before End
            Assert.True(WaitFor(() => finished, 10000)); // the sender stops and lets the file go, with no wait for an ack
            File.Delete(file);
        }

        [Fact]
        public void EmptyUploadIsThereWhenTheServerIsTold()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wxnet-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "empty.bin"), new byte[0]);
                bool? existed = null;
                Server.FileReceived += (s, conn, file) => existed = File.Exists(file);
                Client.DefaultContext.UploadFile(Path.Combine(dir, "empty.bin"), Path.Combine(dir, "up.bin"), "up");
                Assert.True(WaitFor(() => existed != null));
                Assert.True(existed.Value);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
