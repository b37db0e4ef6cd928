/*
 * Declares the callback that receives an FTP reply as a numeric code plus its text.
 */
using log4net;
using System.Net.Sockets;

namespace Weldatix.Net.Internet.FTP
{
	public delegate void FTPResponseHandler(int code, string response);
}
