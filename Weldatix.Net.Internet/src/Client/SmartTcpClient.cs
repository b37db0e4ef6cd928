/*
 * Subclasses TcpClient only to expose its underlying Client socket as Socket.
 */
using System.Net.Sockets;

namespace Weldatix.Net.Internet.Client
{
	public class SmartTcpClient : TcpClient {
		public Socket Socket {
			get { return this.Client; }
		}
		public SmartTcpClient() : base() {
		}
	}
}
