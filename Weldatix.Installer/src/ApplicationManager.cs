using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using log4net;

using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Installer
{
	/// <summary>
	/// The installer's state machine, driven by LoadingForm: net.xml settings, the search of the
	/// update server (VersioningServerManager and HTMLConfig), the login on it through a
	/// MessageClient and the mirror of its files into the "update" folder.
	/// Ready -> (LogIn) GetAddress -> Login -> GetDescription -> Done, or Error at any step.
	/// </summary>
	public class ApplicationManager : IDisposable
	{
		protected static ILog log = LogManager.GetLogger("ApplicationManager");

		/// <summary>
		/// The update server's files are paths on the server; the update is the server's working folder.
		/// </summary>
		private const String RemotePath = ".";

		private String appName;
		private ApplicationManagerStorage storage;
		private MessageClient messageClient;
		private ApplicationManagerState state = ApplicationManagerState.Ready;
		private MessageRequest messageRequest = null;
		private IPEndPoint serverAddress = null;
		private ProxyAccount httpProxyAccount = new ProxyAccount();
		private ApplicationImages images = new ApplicationImages();
		private bool disposed = false;
		private bool partArrived;

		public event EventHandler StateChanged;

		public String LastError { get; private set; } = "";
		public int LastErrorId { get; set; }
		/// <summary>
		/// Set when the server tells that this installation may not run; LoadingForm then keeps the
		/// login disabled.
		/// </summary>
		public bool DistableApplication { get; set; }

		public String Login { get; set; } = "";
		public String Password { get; set; } = "";
		public String VirtualUser { get; set; } = "";
		public LoginMode LoginMode { get; set; } = LoginMode.Normal;

		/// <summary>
		/// The address of the server selector (the URL up to the config name); when set in net.xml it
		/// replaces the fixed list of VersioningServerManager.
		/// </summary>
		public String ServerSelectorUrl { get; set; }

		public Regions Region { get { return Regions.Europe; } }
		public String GuiConfigName { get { return appName; } }

		public ApplicationImages Images { get { return images; } }
		public MessageClient MessageClient { get { return messageClient; } }
		/// <summary>
		/// The request that ended in error, or null when the error is not the server's (LastError).
		/// </summary>
		public MessageRequest MessageRequest { get { return messageRequest; } }
		public IPEndPoint ServerAddress { get { return serverAddress; } }
		/// <summary>
		/// The SOCKS proxy of the message connection is the client's own account.
		/// </summary>
		public ProxyAccount ProxyAccount { get { return messageClient.ProxyAccount; } }
		/// <summary>
		/// The proxy of the HTTP requests to the server selector.
		/// </summary>
		public ProxyAccount HttpProxyAccount { get { return httpProxyAccount; } }

		public String UpdatePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update"); }
		}

		public event MessageClientFileMirrorHandler PartArrived
		{
			add { messageClient.FileMirrorPartTransfert += value; }
			remove { messageClient.FileMirrorPartTransfert -= value; }
		}

		public ApplicationManagerState State
		{
			get { return state; }
			set
			{
				state = value;
				log.Debug("State " + state);
				if(StateChanged != null) StateChanged(this, EventArgs.Empty);

				// Nothing is left to send from the error check: the login can start.
				if(state == ApplicationManagerState.InitErrorCheck)
					State = ApplicationManagerState.Ready;
			}
		}

		public ApplicationManager(String[] args, String appName, LoadingForm owner)
		{
			this.appName = appName;
			storage = new ApplicationManagerStorage(this);
			httpProxyAccount.Type = ProxyTypes.HTTP;
			httpProxyAccount.Port = 80;
			try
			{
				messageClient = new MessageClient();
				messageClient.LoginRequest += new MessageClientLoginHandler(messageClient_LoginRequest);
				messageClient.FileMirrorPartTransfert += new MessageClientFileMirrorHandler(messageClient_FileMirrorPartTransfert);
			}
			catch(Exception ex)
			{
				log.Error(ex.ToString());
				LastError = ex.Message;
				state = ApplicationManagerState.Error;
			}
		}

		public void Load(String configPath)
		{
			storage.Load(configPath);
		}

		public void Save(String configPath)
		{
			storage.Save(configPath);
		}

		/// <summary>
		/// Starts the search of the server, the login and the update on a thread of its own; the
		/// states tell how it goes.
		/// </summary>
		public void LogIn()
		{
			LastError = "";
			LastErrorId = 0;
			messageRequest = null;
			partArrived = false;
			State = ApplicationManagerState.GetAddress;
			Thread thread = new Thread(new ThreadStart(Update));
			thread.Name = "Installer update";
			thread.IsBackground = true;
			thread.Start();
		}

		private void Update()
		{
			try
			{
				VersioningServerManager versioningServerManager = new VersioningServerManager(GuiConfigName, HttpProxyAccount, VirtualUser, LoginMode);
				versioningServerManager.GetHTMLConfig();
				serverAddress = new IPEndPoint(IPAddress.Parse(HTMLConfig.Singleton.ServerIP), HTMLConfig.Singleton.ServerPort);
				log.Info("Update server " + serverAddress + " from " + versioningServerManager.ServerUrl);
			}
			catch(Exception ex)
			{
				log.Error(ex.ToString());
				LastError = "Cannot find the update server";
				LastErrorId = 1;
				State = ApplicationManagerState.Error;
				return;
			}

			State = ApplicationManagerState.Login;
			if(!Directory.Exists(UpdatePath))
				Directory.CreateDirectory(UpdatePath);

			// The client logs in with the first request, the mirror's directory listing.
			ManualResetEvent finished = new ManualResetEvent(false);
			MessageOperator mirror = null;
			messageClient.SetServerHost(serverAddress.Address.ToString(), serverAddress.Port);
			messageClient.MirrorFolderClient(UpdatePath, RemotePath, "*.*", false, delegate(MessageClient client, MessageOperator op)
			{
				if(op.State == MessageOperatorState.Done || op.State == MessageOperatorState.Error || op.State == MessageOperatorState.Aborted)
				{
					mirror = op;
					finished.Set();
				}
			});

			while(!finished.WaitOne(100))
			{
				if(partArrived && state == ApplicationManagerState.Login)
					State = ApplicationManagerState.GetDescription;
			}

			if(mirror.State == MessageOperatorState.Done)
			{
				log.Info("Update done");
				State = ApplicationManagerState.Done;
			}
			else
			{
				messageRequest = mirror.LastReceived;
				if(messageRequest == null || !messageRequest.HaveError)
				{
					messageRequest = null;
					LastError = "Update aborted";
				}
				State = ApplicationManagerState.Error;
			}
		}

		private void messageClient_LoginRequest(MessageClient client, ref String user, ref String password, ref byte loginMode)
		{
			user = Login;
			password = Password;
			loginMode = (byte)LoginMode;
		}

		private void messageClient_FileMirrorPartTransfert(MessageClient client, Weldatix.Net.Internet.Client.Operators.FileMirrorOperator fileMirror)
		{
			partArrived = true;
		}

		/// <summary>
		/// Another Synolin process than this one (the installer may run inside Synolin itself).
		/// </summary>
		public bool CheckForOtherSynolinRunning()
		{
			return GetOtherSynolin().Length > 0;
		}

		public void KillOldSynolin()
		{
			foreach(Process p in GetOtherSynolin())
			{
				log.Info("Kill " + p.ProcessName + " " + p.Id);
				p.Kill();
				p.WaitForExit(10000);
			}
		}

		private Process[] GetOtherSynolin()
		{
			int me = Process.GetCurrentProcess().Id;
			List<Process> list = new List<Process>(Process.GetProcessesByName(appName));
			// Under Mono a program's process is "mono"/"mono-sgen"; its command line names the exe.
			foreach(String host in new String[] { "mono", "mono-sgen" })
				foreach(Process p in Process.GetProcessesByName(host))
				{
					try
					{
						foreach(String arg in File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'))
							if(Path.GetFileName(arg) == appName + ".exe") { list.Add(p); break; }
					}
					catch(Exception) { }
				}
			return list.FindAll(p => p.Id != me).ToArray();
		}

		public void Dispose()
		{
			if(disposed) return;
			disposed = true;
			if(messageClient != null) messageClient.Dispose();
		}
	}
}
