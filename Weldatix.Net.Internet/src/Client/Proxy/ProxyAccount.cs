using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Net.Cache;

namespace Weldatix.Net.Internet.Client.Proxy
{
    /// <summary>
    /// Define class ProxyInformation that allow to set anbd use proxy parameters.
    /// </summary>
    public class ProxyAccount
    {
        private ProxyTypes proxyType = ProxyTypes.Socks5;

        private bool proxyEnable = false;

        private string proxyUser = "";

        private string proxyPassword = "";

        private string host = "";

        private int port = 1080;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public ProxyTypes Type{
            get { return proxyType; }
            set { proxyType = value;}
        }
        public bool Enable
        {
            get { return proxyEnable; }
            set{proxyEnable=value;}
        }

        public string User{
            get { return proxyUser; }
            set{proxyUser=value;}
        }
        public string Password{
            get { return proxyPassword; }
            set{proxyPassword=value;}
        }

        /// <summary>
        /// Creates a class that yield a proxy to connect to internet.
        /// </summary>
       public ProxyAccount()
        {

        }

        /// <summary>
        /// Get a web proxy
        /// </summary>
        /// <returns></returns>
        public WebProxy GetWebProxy()
        {
            if (!proxyEnable)
                return null;

            WebProxy proxy = new WebProxy(host, port);
            proxy.Credentials=new NetworkCredential(proxyUser,proxyPassword);
            return proxy;
        }

        public WebRequest GetWebRequest(string url)
        {
            WebRequest req =  WebRequest.Create(url);
            if (!proxyEnable)
                req.Proxy = null;
            else
            {
                if (proxyType == ProxyTypes.DefaultIEProxy)
                    req.Proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
                else
                    req.Proxy = GetWebProxy();
            }

            
           
            return req;
        }
    }

    /// <summary>
    /// Implements a socks4 proxy client.
    /// </summary>
    public class Socks4aProxy
    {
        private Socks4aProxy()
        {
        }

        /// <summary>
        /// Not read anywhere in this class; SOCKS4 replies are mapped by the switch below.
        /// </summary>
        static string[] errorMsgs = {
            "Operation completed successfully.",
            "General SOCKS server failure.",
            "Connection not allowed by ruleset.",
            "Network unreachable.",
            "Host unreachable.",
            "Connection refused.",
            "TTL expired.",
            "Command not supported.",
            "Address type not supported.",
            "Unknown error."
        };


        /// <summary>
        /// Sets up a Proxy connection to a socks4a proxy server and connects to the destination host/port.
        /// </summary>
        /// <param name="proxyAdress"> proxy address</param>
        /// <param name="proxyPort"> proxy port</param>
        /// <param name="destAddress"> destination address</param>
        /// <param name="destPort"> destination port</param>
        /// <returns>A Socket connected to the Proxy server.</returns>
         public static Socket ConnectToSocks4aProxy(string proxyAdress, ushort proxyPort, string destAddress, ushort destPort, string userName, string password)
        {

            IPAddress pIPAddress = null;             //Proxy Endpoint adress
            // All fields must fit in 257 bytes. The 8 fixed bytes plus user name, destination name
            // and two terminators must stay within that, or CopyTo throws, which surfaces as a
            // ConnectionException.
            Byte[] byteData = new Byte[257];
            Byte[] recvData = new Byte[257];

            try
            {
                pIPAddress = IPAddress.Parse(proxyAdress); //correct formated address
            }
            catch (FormatException)
            {
                // Takes the first resolved address, IPv4 or IPv6; the socket below takes its family.
                pIPAddress = Dns.GetHostEntry(proxyAdress).AddressList[0]; //should be convert from name
            }
            int i = 0;
            // IPEndPoint takes the port in host order; the byte order is handled by the library.
            IPEndPoint proxyEndPoint = new IPEndPoint(pIPAddress, proxyPort); //Big Int


            try
            {
                Socket s = new Socket(pIPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(proxyEndPoint);


                //32bit sOCKS 4 Frame
                i = 0;									//Byte Zero
                byteData[i++] = 0x04;					//SOCKS 4.0

                //connection method
                byteData[i++] = 0x01;					//Establish TCP/IP Stream connection

                //write port in Big Indien fashion
                byte[] tempPort = BitConverter.GetBytes(destPort);
                // GetBytes gives host order, little-endian on the usual x86 platform. Reversing
                // writes the port big-endian as SOCKS requires: port 8080 (0x1F90) becomes 1F 90.
                for (int j = tempPort.Length - 1; j >= 0; j--)
                    byteData[i++] = tempPort[j];

                // Address 0.0.0.x with a nonzero x is the SOCKS4a signal that a host name follows
                // the user id.
                byteData[i++] = 0;
                byteData[i++] = 0;
                byteData[i++] = 0;
                byteData[i++] = 1;

                // Encode user id as ASCII
                byte[] responseList;
                // Encoding.Default is the system ANSI code page, so non-ASCII names depend on
                // machine settings.
                responseList = System.Text.Encoding.Default.GetBytes(userName);
                responseList.CopyTo(byteData, i);//Copy bytes to data and
                i += responseList.Length;;		// Advance pointer

                //Insert Null 
                byteData[i++] = 0;						//No user name

                //################ send domain name ##########
                // Encode ip address or host name as ASCII
                responseList = System.Text.Encoding.Default.GetBytes(destAddress);
                responseList.CopyTo(byteData, i);//Copy bytes to data and
                i += responseList.Length;;		// Advance pointer

                //########## now calculate length based on host response
                byteData[i++] = 0x00;

                s.Send(byteData, i, SocketFlags.None);			//Make the connection request



                // A single Receive may return fewer than 8 bytes on a slow link, which is treated
                // here as a bad reply.
                int bytes = s.Receive(recvData, 8, SocketFlags.None);	//Get the response of the reqyest to connect
                if (bytes != 8)				//If the response is wrong
                    throw new ConnectionException("Bad response received from proxy server.");

                // 90 is granted; 91 to 93 are rejections. Any other code falls through and the
                // socket is returned as if connected.
                switch (recvData[1])
                {
                    case 90:
                        break;
                    case 91:
                        throw new ConnectionException("request rejected or failed");
                    case 92:
                        throw new ConnectionException("request failed because client is not running identd (or not reachable from the server)");
                    case 93:
                        throw new ConnectionException("request failed because client's identd could not confirm the user ID string in the request");
                }


                return s;
            }
            catch (ConnectionException e)
            {
                // Rethrowing with "throw e" resets the stack trace to this line.
                throw e; //rethrow;
            }
            catch (Exception e)
            {
                // Socket and DNS errors are wrapped so callers only need to catch
                // ConnectionException. The open socket is not closed on failure.
                throw new ConnectionException(e.Message);
            }
        }
    }

    /// <summary>
    /// Implements a socks4 proxy client.
    /// </summary>
    public class Socks4Proxy
    {
        private Socks4Proxy()
        {
        }


        /// <summary>
        /// Sets up a Proxy connection to a socks4 proxy server and connects to the destination host/port.
        /// </summary>
        /// <param name="proxyAdress"> proxy address</param>
        /// <param name="proxyPort"> proxy port</param>
        /// <param name="destAddress"> destination address</param>
        /// <param name="destPort"> destination port</param>
        /// <returns>A Socket connected to the Proxy server.</returns>
        public static Socket ConnectToSocks4Proxy(string proxyAdress, ushort proxyPort, string destAddress, ushort destPort, string userName, string password)
        {

            IPAddress pIPAddress = null;             //Proxy Endpoint adress
            IPAddress dIPAddress = null;             //Proxy Endpoint adress

            Byte[] byteData = new Byte[257];
            Byte[] recvData = new Byte[257];

            try
            {
                pIPAddress = IPAddress.Parse(proxyAdress); //correct formated address
            }
            catch (FormatException)
            {
                pIPAddress = Dns.GetHostEntry(proxyAdress).AddressList[0]; //should be convert from name
            }
            try
            {
                dIPAddress = IPAddress.Parse(destAddress);
            }
            catch (FormatException)
            {
                throw new ConnectionException("Error parsing destination address: " + destAddress);
            }
            int i = 0;
            IPEndPoint proxyEndPoint = new IPEndPoint(pIPAddress, proxyPort); //Big Int


            try
            {
                Socket s = new Socket(pIPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(proxyEndPoint);


                //32bit sOCKS 4 Frame
                i = 0;									//Byte Zero
                byteData[i++] = 0x04;					//SOCKS 4.0

                //connection method
                byteData[i++] = 0x01;					//Establish TCP/IP Stream connection

                //write port in Big Indien fashion
                byte[] tempPort = BitConverter.GetBytes(destPort);
                for (int j = tempPort.Length - 1; j >= 0; j--)
                    byteData[i++] = tempPort[j];

                // Copy destination address
                byte[] dIPBytes = dIPAddress.GetAddressBytes();
                dIPBytes.CopyTo(byteData, i);
                i += dIPBytes.Length;

                //Insert user id 
                dIPBytes = System.Text.Encoding.Default.GetBytes(userName);
                dIPBytes.CopyTo(byteData, i);
                i += dIPBytes.Length;

                //Insert Null 
                byteData[i++] = 0;						//No user name

                s.Send(byteData, i, SocketFlags.None);			//Make the connection request



                int bytes = s.Receive(recvData, 8, SocketFlags.None);	//Get the response of the reqyest to connect
                if (bytes != 8)				//If the response is wrong
                    throw new ConnectionException("Bad response received from proxy server.");

                switch (recvData[1])			//Evaluate the second byte... the error code
                {
                    //Granted
                    case 90:
                        break;
                    case 91:							//if SOCKS fails... This is horible specification...
                        throw new ConnectionException("request rejected or failed");
                    case 92:
                        throw new ConnectionException("request failed because client is not running identd (or not reachable from the server)");
                    case 93:
                        throw new ConnectionException("request failed because client's identd could not confirm the user ID string in the request");
                }

                return s;
            }
            catch (ConnectionException e)
            {
                throw e; //rethrow;
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message);
            }
        }
    }

    /// <summary>
    /// Define o erro que aconteceu durante a conexao.
    /// </summary>
	public class ConnectionException : System.ApplicationException
	{
		public ConnectionException(string message) : base (message)
		{
		}
	}

    /// <summary>
    /// Implements a socks5 proxy client.
    /// </summary>
    public class Socks5Proxy
    {
        private Socks5Proxy()
        {
        }

        static string[] errorMsgs = {
            "Operation completed successfully.",
            "General SOCKS server failure.",
            "Connection not allowed by ruleset.",
            "Network unreachable.",
            "Host unreachable.",
            "Connection refused.",
            "TTL expired.",
            "Command not supported.",
            "Address type not supported.",
            "Unknown error."
        };


        /// <summary>
        /// Sets up a Proxy connection to a socks5 proxy server and connects to the destination host/port.
        /// </summary>
        /// <param name="proxyAdress"> proxy address</param>
        /// <param name="proxyPort"> proxy port</param>
        /// <param name="destAddress"> destination address</param>
        /// <param name="destPort"> destination port</param>
        /// <returns> A Socket connected to the Proxy server. </returns>
        public static Socket ConnectToSocks5Proxy(string proxyAdress, ushort proxyPort, string destAddress, ushort destPort, string userName, string password)
        {
            IPAddress bnd_ipAdr = null;             //Proxy Endpoint adress
            IPAddress dstAdr = null;                //Used to see if DNS adress is an IP
            Byte[] data = new Byte[257];
            Byte[] recv = new Byte[257];
            byte[] encoded = null;

            //Create Proxy Endpoint
            try
            {
                bnd_ipAdr = IPAddress.Parse(proxyAdress);
            }
            catch (FormatException)
            {
                bnd_ipAdr = Dns.GetHostEntry(proxyAdress).AddressList[0];
            }

            //Ignore DNS - Faster processing but will not work in an environment that uses a proxy for DNS
            try
            {
                dstAdr = IPAddress.Parse(destAddress);
            }
            catch (FormatException)
            {

            }

            IPEndPoint proxyEndPoint = new IPEndPoint(bnd_ipAdr, proxyPort);

            //Open a connection to the SOCKS 5 host
            Socket s = new Socket(bnd_ipAdr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(proxyEndPoint);

            ////Create Frame
            int i = 0;

            data[i++] = 0x05;
            // Number of methods offered, followed by the two method codes 0x00 and 0x02.
            data[i++] = 0x02;
            data[i++] = 0x00;
            data[i++] = 0x02;

            try
            {
                s.Send(data, i, SocketFlags.None);

                int bytes = s.Receive(recv, 2, SocketFlags.None);
                if (bytes != 2)
                    throw new ConnectionException("Bad response received from proxy server.");

                //Check if the requested authentication protocol was accepted
                if (recv[1] == 0xFF)
                {
                    s.Close();
                    throw new ConnectionException("None of the authentication method was accepted by proxy server.");
                }

                i = 0;

                //Crafting sub proxy username and password negotiation frame (RFC 1929: version 1)
                data[i++] = 0x01;
                // The length is the character count, not the encoded byte count. Names over 255
                // characters wrap when cast to byte.
                data[i++] = (byte)userName.Length;														//username length
                encoded = System.Text.Encoding.Default.GetBytes(userName);
                encoded.CopyTo(data, i);
                i += encoded.Length;
                data[i++] = (byte)password.Length;
                encoded = System.Text.Encoding.Default.GetBytes(password);
                encoded.CopyTo(data, i);
                i += encoded.Length;

                s.Send(data, i, SocketFlags.None);			//write the authentication frame

                bytes = s.Receive(recv, 2, SocketFlags.None);		//read response

                if (bytes != 2)	//check for bad response
                    throw new ConnectionException("Bad response received from proxy server.");

                if (recv[1] != 0) //check for bad auth
                    throw new ConnectionException("Bad Usernaeme/Password.");

                i = 0;      //reset loop seeker

                //Build Connect request
                data[i++] = 0x05;		//version number

                data[i++] = 0x01;       //Command code: CONNECT

                data[i++] = 0x00;		//reserved and must be value of 0x00

                //If IPaddress string is good then use it
                if (dstAdr != null)
                {
                    switch (dstAdr.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            data[i++] = 0x01;
                            encoded = dstAdr.GetAddressBytes();
                            encoded.CopyTo(data, i);
                            i += encoded.Length;
                            break;

                        case AddressFamily.InterNetworkV6:
                            data[i++] = 0x04;
                            encoded = dstAdr.GetAddressBytes();
                            encoded.CopyTo(data, i);
                            i += encoded.Length;
                            break;
                    }
                }
                else //use DNS
                {
                    data[i++] = 0x03;
                    // Convert.ToByte throws OverflowException for names over 255 characters; it is
                    // wrapped below into ConnectionException.
                    data[i++] = Convert.ToByte(destAddress.Length);	//number of octets in DNS name
                    encoded = System.Text.Encoding.Default.GetBytes(destAddress);
                    encoded.CopyTo(data, i);
                    i += encoded.Length;
                }

                //Add the Port
                byte[] tString = BitConverter.GetBytes(destPort);

                for (int x = tString.Length - 1; x >= 0; x--)
                    data[i++] = tString[x];

                s.Send(data, i, SocketFlags.None);

                // Reads whatever arrives in one call into the 257-byte buffer; byte 1 is the reply
                // code.
                s.Receive(recv);    //read all of the packet


                if (recv[1] != 0)
                    throw new ConnectionException(errorMsgs[recv[1]]);
            }
            catch (ConnectionException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message);
            }

            return s;
        }
    }
}
