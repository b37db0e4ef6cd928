/*
 * Lists the proxy kinds a client can pick: a default setting, HTTP and three SOCKS variants.
 */
namespace Weldatix.Net.Internet.Client.Proxy
{
	public enum ProxyTypes
	{
        DefaultIEProxy,
        HTTP,
        Socks4,
        Socks4a,
        Socks5
	}
}
