/*
 * Builds a command reply by encoding through the request constructor, then switching the type to
 * Response and taking the request's MessageID.
 */
using Weldatix.IO;
using Weldatix.Text;
using Weldatix.Net.Internet;

namespace Weldatix.Net.Internet.Messages
{
    public class CommandMessageResponse : CommandMessage
    {
        public CommandMessageResponse()
        {
        }

        public CommandMessageResponse(CommandMessage requestCmd, int cmd, string[] args) : base(cmd, args)
        {
            messageType = NetMessageType.Response;
            messageID   = requestCmd.MessageID;
        }
    }
}
