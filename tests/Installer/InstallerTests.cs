using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Weldatix.Installer;
using Weldatix.Net.Internet.Messages;
using Weldatix.Tests.Net;
using Xunit;

namespace Weldatix.Tests.Installer
{
	/// <summary>The update-server stand-in (stubs/UpdateServer) as its own process, serving a folder to bob/secret.</summary>
	public class UpdateServerFixture : IDisposable
	{
		public readonly string Served = Path.Combine(Path.GetTempPath(), "wxinst-" + Guid.NewGuid());
		public readonly int HttpPort = NetTestBase.FreePort(), MessagePort = NetTestBase.FreePort();
		private Process process;

		public UpdateServerFixture()
		{
			Directory.CreateDirectory(Served);
			File.WriteAllBytes(Path.Combine(Served, "Synolin.exe"), new byte[700000]);
			File.WriteAllText(Path.Combine(Served, "readme.txt"), "new version");
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe");
			process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + Served + "\" bob secret " + HttpPort + " " + MessagePort) { UseShellExecute = false });
			Assert.True(NetTestBase.WaitFor(() =>
			{
				try { return new System.Net.WebClient().DownloadString("http://127.0.0.1:" + HttpPort + "/x.ashx").StartsWith("127.0.0.1"); }
				catch (Exception) { return false; }
			}));
		}

		public void Dispose()
		{
			process.Kill();
			Directory.Delete(Served, true);
		}
	}

	[Collection("Net")]
	public class InstallerTests : IClassFixture<UpdateServerFixture>
	{
		private readonly UpdateServerFixture server;

		public InstallerTests(UpdateServerFixture server) { this.server = server; }

		/// <summary>Logs in through the login window's ApplicationManager and waits for Done or Error.</summary>
		private ApplicationManager LogIn(string password)
		{
			LoadingForm.returnCode = -1;
			Activator.CreateInstance(typeof(LoadingForm), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new string[0] }, null);
			ApplicationManager app = LoadingForm.Singleton.ApplicationManager;
			if (Directory.Exists(app.UpdatePath)) Directory.Delete(app.UpdatePath, true);
			app.ServerSelectorUrl = "http://127.0.0.1:" + server.HttpPort + "/SynolinServerSelector2/";
			app.Login = "bob";
			app.Password = password;
			app.LogIn();
			Assert.True(NetTestBase.WaitFor(() => app.State == ApplicationManagerState.Done || app.State == ApplicationManagerState.Error));
			return app;
		}

		[Fact]
		public void LoginMirrorsTheServerFolderIntoUpdate()
		{
			ApplicationManager app = LogIn("secret");
			Assert.Equal(ApplicationManagerState.Done, app.State);
			Assert.Equal(0, LoadingForm.returnCode);
			Assert.Equal(server.MessagePort, app.ServerAddress.Port);
			Assert.Equal(new byte[700000], File.ReadAllBytes(Path.Combine(app.UpdatePath, "Synolin.exe")));
			Assert.Equal("new version", File.ReadAllText(Path.Combine(app.UpdatePath, "readme.txt")));
		}

		[Fact]
		public void WrongPasswordEndsInTheLoginErrorAndExitCodeMinusOne()
		{
			ApplicationManager app = LogIn("wrong");
			Assert.Equal(ApplicationManagerState.Error, app.State);
			Assert.Equal(ErrorMessageType.Login, app.MessageRequest.ErrorType);
			Assert.Equal("Bad password", app.MessageRequest.ErrorDescription);
			Assert.Equal(-1, LoadingForm.returnCode);
			Assert.False(File.Exists(Path.Combine(app.UpdatePath, "Synolin.exe")));
			app.Dispose();
		}

		[Fact]
		public void AfterAWrongPasswordTheLoginButtonTakesAnotherTry()
		{
			ApplicationManager app = LogIn("wrong");
			var button = (System.Windows.Forms.Button)typeof(LoadingForm).GetField("buttonLogin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LoadingForm.Singleton);
			Assert.True(NetTestBase.WaitFor(() => button.Enabled, 5000));
			app.Dispose();
		}

		[Fact]
		public void NetXmlKeepsPasswordsEncryptedAndReadsThemBack()
		{
			string path = Path.Combine(Path.GetTempPath(), "wxinst-" + Guid.NewGuid() + ".xml");
			ApplicationManager app = new ApplicationManager(new string[0], "Synolin", null), back = new ApplicationManager(new string[0], "Synolin", null);
			try
			{
				app.Login = "bob"; app.Password = "secret"; app.ServerSelectorUrl = "http://127.0.0.1:1/";
				app.ProxyAccount.Enable = true; app.ProxyAccount.Password = "socks-pw"; app.HttpProxyAccount.Password = "http-pw";
				app.Save(path);
				string xml = File.ReadAllText(path);
				Assert.DoesNotContain("secret", xml);
				Assert.DoesNotContain("-pw", xml);

				back.Load(path);
				Assert.Equal("bob", back.Login);
				Assert.Equal("secret", back.Password);
				Assert.True(back.ProxyAccount.Enable);
				Assert.Equal("socks-pw", back.ProxyAccount.Password);
				Assert.Equal("http-pw", back.HttpProxyAccount.Password);
				Assert.Equal("http://127.0.0.1:1/", back.ServerSelectorUrl);

				// an unreadable file goes to net.xml.bak and the error reaches the caller
				File.WriteAllText(path, "<Synolin><Server proxyPort=\"x\"/></Synolin>");
				Assert.ThrowsAny<Exception>(() => back.Load(path));
				Assert.True(File.Exists(path + ".bak"));
				Assert.False(File.Exists(path));
			}
			finally
			{
				app.Dispose(); back.Dispose();
				File.Delete(path); File.Delete(path + ".bak");
			}
		}
	}
}
