/*
 * Kinds of file part messages: a header, an acknowledgement or a data part.
 */
using Weldatix.Net.Internet.Serialization;
using Weldatix.Net.Internet.Serialization.IO;

namespace Weldatix.Net.Internet.Messages
{
    public enum FilePartMessageType
    {
        Header,
        Ack,
        Part
    }
}
