/*
 * Declares the request callback, the states a message request can reach and a file transfer
 * callback that hands over the connection in use. The states keep a generic error apart from two
 * distinct timeouts, one for login and one for the request.
 */
using System.Net.Sockets;
using log4net;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client
{
    #region Delegates
    /// <summary>
    /// Richiesta Net.
    /// </summary>
    public delegate void MessageRequestHandler(object sender, MessageRequest req);
    #endregion


    #region Enums
    /// <summary>
    /// Stato raggiunto dalle richieste
    /// </summary>
    public enum MessageRequestState
    {
        Created,
        WaitForServer,
        WaitForResponse,
        Ended,
        Error,
        LoginTimeout,
        RequestTimeout
    }


    public delegate void MessageRequestFileTransfertHandler(object sender, MessageConnection conn);
    #endregion
}
