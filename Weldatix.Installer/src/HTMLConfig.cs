using System;
using System.Drawing;
using Weldatix.Net.Internet.Client;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Installer
{
	/// <summary>
	/// The host/port list of the update servers, from the server selector at the given URL, and the
	/// colours the login window uses with it.
	/// </summary>
	public class HTMLConfig : HTMLConfigBase
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger("HTMLConfig");

		private static HTMLConfig singleton = null;
		public static HTMLConfig Singleton
		{
			get { return singleton; }
		}

		public Color TextColor { get; } = Color.Gray;
		public Color CloseXcolor { get; } = Color.Black;

		private HTMLConfig(string url, ProxyAccount proxy) : base(url, proxy)
		{
		}

		/// <summary>
		/// Downloads the list from url; false when the URL does not answer or the list is empty.
		/// </summary>
		public static bool Init(string url, ProxyAccount proxy)
		{
			try
			{
				HTMLConfig config = new HTMLConfig(url, proxy);
				if(config.ServersCount == 0)
					return false;
				singleton = config;
				return true;
			}
			catch(Exception ex)
			{
				log.Warn(ex.Message);
				return false;
			}
		}
	}
}
