/*
 * Declares the server-side delegate signatures for file commands, connections, login, RPC,
 * received commands and messages, task lookup, session management and mail search, plus a session
 * record struct and the login result codes. The login delegate gets the login, password, client
 * MAC address and login mode, returns a LoginSessionResult and hands back the resolved user name
 * through an out parameter.
 */
using System;
using log4net;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;

namespace Weldatix.Net.Internet.Server
{
	#region Delegate
    // FileCommandProvider
    public delegate void MessageFileCommandProviderFileHandler(string filePath);
    public delegate string[] MessageFileCommandProviderGetCustomFileListInfoHandler(string[] args);

    public delegate void MessageServerFileHandler(MessageServer sender, MessageConnection conn, string file);
    public delegate void MessageServerNewConnectionHandler(MessageServer sender, MessageConnection conn);
    public delegate LoginSessionResult MessageServerLoginHandler(MessageServer sender, MessageConnection conn, string login, string password, string macAddress, byte loginMode, out string user);
	public delegate void MessageServerRPCHandler(MessageServer sender, MessageConnection conn, string uri, string method, object[] args);
    public delegate void MessageServerReceiveCommandHandler(MessageServer sender, MessageConnection conn,CommandMessage cmd);
    public delegate void MessageServerReceiveHandler(MessageServer sender, MessageConnection conn, NetMessage msg);

    /// <summary>
    /// Filter used by MessageTaskManager.Send: it returns true for each task that should get the
    /// message.
    /// </summary>
    public delegate bool MessageTaskManagerFindHandler(MessageTaskManager taskManager, MessageTask task);
    public delegate bool MessageServerSessionManageConection(string userid, string ip, string macAddress);
    public delegate bool MessageServerSessionManageRecordListHandler(MessageServerSession session);

    public delegate void MessageServerEnginePendingHandler(MessageServerEngine sender, MessageConnection conn);
    public delegate void MessageServerEngineTaskHandler(MessageServerEngine sender, MessageTask task);
    public delegate void MessageServerEngineTaskReceiveHandler(MessageServerEngine sender, MessageTask task, NetMessage msg);
    public delegate void MessageServerSessionManagerHandler(Object sender, MessageServerSession session);
    public delegate void MessageServerSessionManagerMessageHandler(Object sender, MessageServerSession session, NetMessage msg);
    /// <summary>
    /// Mail search predicate that receives the caller's userData object along with each mail.
    /// </summary>
    public delegate bool MailServerFindHandler(Weldatix.Net.Internet.Mail.EMail email, Object userData);
    #endregion

    #region Struct
    /// <summary>
    /// Pairs a numeric session ID with its session object, as two public fields with no checks.
    /// </summary>
    public struct SessionRecord
    {
        public int sessionId;
        public MessageServerSession session;
    }
	
	#endregion

    #region Enum
    /// <summary>
    /// Besides OK, the values tell an unknown user, a wrong password and a user already connected
    /// apart.
    /// </summary>
    public enum LoginSessionResult
    {
        OK,
        UserUnknown,
        PasswordWrong,
        UserConnected
    }
    #endregion
}
