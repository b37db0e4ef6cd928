using System;
using System.Diagnostics;
using System.IO;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Client.Proxy;
using Weldatix.Net.Internet.Encrypt;
using Weldatix.Net.Internet.Messages;
using Xunit;

namespace Weldatix.Tests.Net
{
    [Collection("Net")]
    public class ProxyAndEncryptTests : NetTestBase
    {
        private MessageRequest SendThroughSocks(int socksPort, string password, string host = "127.0.0.1")
        {
            ProxyAccount proxy = Client.ProxyAccount;
            proxy.Enable = true;
            proxy.Type = ProxyTypes.Socks5;
            proxy.Host = host;
            proxy.Port = socksPort;
            proxy.User = "user";
            proxy.Password = password;
            MessageRequest done = null;
            MessageClientReceiveHandler h = (c, req) => done = req;
            Client.MessageReceived += h;
            Client.SendCommand(1, new[] { "x" });
            Assert.True(WaitFor(() => done != null));
            Client.MessageReceived -= h;
            return done;
        }

        // microsocks on host and port, once it takes connections
        private static Process StartSocks(string host, int port)
        {
            Process socks = Process.Start(new ProcessStartInfo("microsocks", "-i " + host + " -p " + port + " -u user -P pass") { UseShellExecute = false });
            Assert.True(WaitFor(() => { try { new System.Net.Sockets.TcpClient(host, port).Close(); return true; } catch { return false; } }, 5000));
            return socks;
        }

        [Fact]
        public void Socks5ConnectThroughMicrosocks()
        {
            Server.ReceiveCommand += (s, conn, cmd) => conn.Send(new CommandMessage(cmd, 2, new[] { "via " + conn.RemoteHost.Address }));
            int socksPort = FreePort();
            Process socks = StartSocks("127.0.0.1", socksPort);
            try
            {
                MessageRequest refused = SendThroughSocks(socksPort, "wrong");
                Assert.True(refused.HaveError);
                Assert.Equal(ErrorMessageType.Network, refused.ErrorType);

                MessageRequest ok = SendThroughSocks(socksPort, "pass");
                Assert.False(ok.HaveError, ok.ErrorDescription);
                Assert.Equal(2, ((CommandMessage)((MessageRequestQueryAnswer)ok).Response).Cmd);
            }
            finally { socks.Kill(); }

            // a proxy on an IPv6 address
            socks = StartSocks("::1", socksPort);
            try
            {
                MessageRequest ok = SendThroughSocks(socksPort, "pass", "::1");
                Assert.False(ok.HaveError, ok.ErrorDescription);
            }
            finally { socks.Kill(); }
        }

        [Fact]
        public void EncryptionRoundTripsAndMd5()
        {
            string cipher = RijndaelEncrypt.Encrypt("stored password", "key");
            Assert.NotEqual("stored password", cipher);
            Assert.Equal("stored password", RijndaelEncrypt.Decrypt(cipher, "key"));
            Assert.Equal("old", oldRijndaelEncrypt.Decrypt(oldRijndaelEncrypt.Encrypt("old", "key"), "key"));

            string plain = Path.GetTempFileName(), enc = plain + ".enc", dec = plain + ".dec";
            File.WriteAllText(plain, "file body");
            RijndaelEncrypt.Encrypt(plain, enc, "key");
            RijndaelEncrypt.Decrypt(enc, dec, "key");
            Assert.Equal("file body", File.ReadAllText(dec));
            foreach (string f in new[] { plain, enc, dec }) File.Delete(f);

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5.GetHashCode2("abc"));
            Assert.Equal(Md5.GetHashCode2("abc"), BitConverter.ToString(Md5.GetHashCode("abc")).Replace("-", "").ToLower());
        }
    }
}
