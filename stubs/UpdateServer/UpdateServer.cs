// Stand-in for the vendor's Synolin update service, which is not in the repository. It is two servers:
// - the "server selector": an HTTP server whose every GET (the installer asks <url><config>.ashx?vUserid=...)
//   answers the host/port list of the update servers, one line each (as HTMLConfigBase reads it);
// - the update server: 018's own MessageServer, which logs in the one user and password given to it and
//   serves one folder (paths of the file commands are relative to that folder, its working directory).
// Usage: UpdateServer.exe <folder> <user> <password> [httpPort=18480] [messagePort=18481]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Server;

namespace Weldatix.Installer.Stubs
{
	public class UpdateServer
	{
		private HttpListener http = new HttpListener();
		private MessageServer server;
		private string user, password;
		private int messagePort;

		public UpdateServer(string folder, string user, string password, int httpPort, int messagePort)
		{
			this.user = user;
			this.password = password;
			this.messagePort = messagePort;
			Environment.CurrentDirectory = Path.GetFullPath(folder);

			server = new MessageServer("127.0.0.1", messagePort);
			server.LoginRequest += Login;
			server.Start();

			http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
			http.Start();
			new Thread(Serve) { IsBackground = true, Name = "Server selector" }.Start();
		}

		private LoginSessionResult Login(MessageServer s, MessageConnection conn, string login, string pwd, string mac, byte mode, out string userName)
		{
			userName = login;
			Console.WriteLine("login " + login + " from " + conn.RemoteHost);
			if (login != user) return LoginSessionResult.UserUnknown;
			return pwd == password ? LoginSessionResult.OK : LoginSessionResult.PasswordWrong;
		}

		private void Serve()
		{
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = http.GetContext(); }
				catch (Exception) { return; }
				Console.WriteLine("selector " + ctx.Request.RawUrl);
				byte[] answer = Encoding.ASCII.GetBytes("127.0.0.1\n" + messagePort + "\n");
				ctx.Response.ContentType = "text/plain";
				ctx.Response.OutputStream.Write(answer, 0, answer.Length);
				ctx.Response.Close();
			}
		}

		public void Stop()
		{
			http.Stop();
			server.End();
		}

		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Usage: UpdateServer.exe <folder> <user> <password> [httpPort=18480] [messagePort=18481]");
				return 1;
			}
			int httpPort = args.Length > 3 ? int.Parse(args[3]) : 18480;
			int messagePort = args.Length > 4 ? int.Parse(args[4]) : 18481;
			log4net.Config.BasicConfigurator.Configure();
			new UpdateServer(args[0], args[1], args[2], httpPort, messagePort);
			Console.WriteLine("Server selector http://127.0.0.1:" + httpPort + "/, update server 127.0.0.1:" + messagePort + ", folder " + Environment.CurrentDirectory);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
