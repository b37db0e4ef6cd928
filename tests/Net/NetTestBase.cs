using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Server;
using Xunit;

namespace Weldatix.Tests.Net
{
    // The client's connection pool is static, so the network tests run one at a time.
    [CollectionDefinition("Net", DisableParallelization = true)]
    public class NetCollection { }

    /// <summary>A MessageServer and a MessageClient on a free loopback port, both ended by Dispose.</summary>
    public abstract class NetTestBase : IDisposable
    {
        protected readonly int Port = FreePort();
        protected MessageServer Server;
        protected MessageClient Client;

        protected NetTestBase()
        {
            Server = new MessageServer("127.0.0.1", Port);
            Server.Start();
            Client = NewClient();
        }

        protected MessageClient NewClient()
        {
            MessageClient c = new MessageClient();
            c.SetServerHost("127.0.0.1", Port);
            return c;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Waits up to 30 s for a condition.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public virtual void Dispose()
        {
            Server.End();
            Client.Dispose();
        }
    }
}
