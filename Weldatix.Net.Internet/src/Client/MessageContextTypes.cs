/*
 * Declares the callbacks a message context raises for requests, RPC return values, transfer
 * progress and raw messages, and the connection states of a context. Progress is reported as a
 * float percent together with an average byte rate.
 */
using log4net;

namespace Weldatix.Net.Internet.Client
{
    #region Delegates
    public delegate void MessageContextRequestHandler(MessageContext context, MessageRequest request);
    public delegate void MessageContextRPCHandler(MessageContext context, MessageRequestRPC request, object returnObj);
    public delegate void MessageContextProcessedPartHandler(object sender, MessageRequest req, MessageConnection conn, float percent, float bytePerSecondsAvg);
    public delegate void MessageContextNetMessageHandler(MessageRequest req, MessageConnection conn, NetMessage msg);
    #endregion

    #region Enums
    public enum MessageEventContextState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }
    #endregion
}
