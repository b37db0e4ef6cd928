/*
 * Internal state list for the server delta mirror operator; it declares only GetInfo.
 */
using Weldatix.Net.Internet.Server;

namespace Weldatix.Net.Internet.Client.Operators
{
    internal enum ServerFileDeltaMirrorOperatorState
    {
        GetInfo
    }
}
