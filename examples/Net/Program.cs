using System;
using System.IO;
using System.Threading;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Server;

namespace NetExample
{
    /// <summary>
    /// Starts a MessageServer on 127.0.0.1 that lets in one user, then a MessageClient that logs in
    /// and mirrors the server's folder into a local one (only new or changed files travel).
    /// Usage: NetExample.exe [serverFolder [localFolder [port]]]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string root = Path.Combine(Path.GetTempPath(), "net-example");
            string serverDir = args.Length > 0 ? args[0] : Path.Combine(root, "server");
            string localDir = args.Length > 1 ? args[1] : Path.Combine(root, "local");
            int port = args.Length > 2 ? int.Parse(args[2]) : 9100;
            Directory.CreateDirectory(localDir);
            if (!Directory.Exists(serverDir))
            {
                Directory.CreateDirectory(serverDir);
                File.WriteAllText(Path.Combine(serverDir, "readme.txt"), "served by the example MessageServer");
                File.WriteAllText(Path.Combine(serverDir, "version.txt"), DateTime.Now.ToString());
            }

            MessageServer server = new MessageServer("127.0.0.1", port);
            server.LoginRequest += (MessageServer s, MessageConnection c, string login, string password, string mac, byte mode, out string user) =>
            {
                user = login;
                return login == "demo" && password == "demo" ? LoginSessionResult.OK : LoginSessionResult.PasswordWrong;
            };
            server.Start();

            MessageClient client = new MessageClient();
            client.LoginRequest += (MessageClient c, ref string user, ref string password, ref byte mode) => { user = "demo"; password = "demo"; };
            client.SetServerHost("127.0.0.1", port);

            MessageOperator result = null;
            client.MirrorFolderClient(localDir, serverDir, "*.*", false, (c, op) =>
            {
                if (op.State != MessageOperatorState.Running) result = op;
            });
            for (int i = 0; i < 600 && result == null; i++) Thread.Sleep(100);

            int exit = 1;
            if (result == null) Console.WriteLine("mirror timed out");
            else if (result.State != MessageOperatorState.Done) Console.WriteLine("mirror failed: " + result.State + " " + (result.LastReceived != null ? result.LastReceived.ErrorDescription : ""));
            else
            {
                Console.WriteLine("mirrored " + serverDir + " -> " + localDir);
                foreach (string f in Directory.GetFiles(localDir)) Console.WriteLine("  " + Path.GetFileName(f) + " " + new FileInfo(f).Length + " bytes");
                exit = 0;
            }
            server.End();
            client.Dispose();
            return exit;
        }
    }
}
