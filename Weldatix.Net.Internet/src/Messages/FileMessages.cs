/*
 * Declares the error kinds a message can report and the system message codes for server handshake
 * and login, file sending, mail exchanges, permanent connections and connection close; MailClient
 * sends EMailReq and EMailDoneNotify.
 */
using Weldatix.Net.Internet.Serialization;
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Messages
{
    public enum ErrorMessageType
    {
        Generic,
        Network,
        Login,
        ServerFull,
        None,
        ParameterMissing,
        InternalServerError
    }
    public enum SystemMessageType
    {
        ServerRequest,
        ServerReady,
        ServerLoginReq,
        ServerLoginAck,
        ServerLoginError,
        FileSendRequest,
        FileSendFinited,
        FilePartAck,
        EMailReq,
        EMailAck,
        EMailDoneNotify,
        EMailDoneAck,
        PermanentConnectionReq,
        PermanentConnectionAck,
        CloseConnectionReq,
        CloseComnnectionAck
    }
}
