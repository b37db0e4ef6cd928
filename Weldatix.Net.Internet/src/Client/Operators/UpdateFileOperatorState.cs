/*
 * Steps of the file update operator: directory read, file send, abort, and delta send and apply.
 */
using log4net;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;
using System.Security.Cryptography;

namespace Weldatix.Net.Internet.Client.Operators
{
    public enum UpdateFileOperatorState
    {
        Init,
        GetDir,
        SendFiles,
        Abort,
        SendDelta,
        AplyDelta
    }
}
