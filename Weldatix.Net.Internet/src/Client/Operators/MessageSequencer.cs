/*
 * Declares the entry kinds a message sequencer handles and its three run states: running, done and
 * error.
 */
using log4net;
using Weldatix.Net.Internet.Server;
using Weldatix.Net.Internet.Messages;
using System.Xml.Serialization;

namespace Weldatix.Net.Internet.Client.Operators
{
    public enum MessageSequencerEntryType
    {
        Message,
        Download,
        Upload
    }
    public enum MessageSequencerState
    {
        Running,
        Done,
        Error
    }
}
