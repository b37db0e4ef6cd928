/*
 * Declares the callback signatures a MessageClient uses to report context, request, file transfer,
 * raw message, login, file mirror and operator events, plus two small enums. The login delegate
 * takes user, password and login mode by ref, so a handler can set or replace them in the caller's
 * own variables.
 */
using log4net;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Client
{
    #region Delegates
    public delegate void MessageClientContextHandler(MessageClient messageClient, MessageContext context);
    public delegate void MessageClientReceiveHandler(MessageClient messageClient, MessageRequest request);
    public delegate void MessageClientFileTransfertHandler(MessageClient messageClient, MessageClientFileTransfertType type, MessageRequestFileTransfert request, MessageConnection conn);
    public delegate void MessageClientNetMessageHandler(MessageClient messageClient, MessageRequest req, MessageConnection conn, NetMessage msg);
    public delegate void MessageClientLoginHandler(MessageClient messageClient, ref string user, ref string password, ref byte loginMode);

    public delegate void MessageClientFileMirrorHandler(MessageClient messageClient, Operators.FileMirrorOperator fileMirror);
    public delegate void MessageClientOperatorHandler(MessageClient messageClient, MessageOperator op);
    #endregion

    #region Enums
    public enum MessageClientFileTransfertType
    {
        Upload,
        Download
    }
    public enum MessageClientState
    {
        Ready,
        Working,
        Disposed
    }
    #endregion

}
