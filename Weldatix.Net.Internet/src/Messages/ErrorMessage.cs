/*
 * Wraps an error reply as a two-element string array, with the numeric error code first and a
 * description second, and reads both back by position.
 */
using System;
using Weldatix.Text;

namespace Weldatix.Net.Internet.Messages
{
    public class ErrorMessage : StringArrayMessage
    {
        public ErrorMessageType ErrorType
        {
            // Convert.ToInt32 parses the decimal text the constructors write, so a first element
            // that is not an integer throws here.
            get { return (ErrorMessageType)Convert.ToInt32(Message[0]); }
        }

        public string ErrorDescription
        {
            get { return Message[1]; }
        }

        public ErrorMessage()
        {
        }

        /// <summary>
        /// Uses the enum member's name as the description, so the code and the text match.
        /// </summary>
        public ErrorMessage(int messageID, ErrorMessageType errorType)
            : base(NetMessageType.Response, new string[] { ((int)errorType).ToString(), errorType.ToString()} )
        {
            this.messageID = messageID;
        }

        public ErrorMessage(int messageID, ErrorMessageType errorType, string errorDescription)
            : base(NetMessageType.Response, new string[] { ((int)errorType).ToString(), errorDescription })
        {
            this.messageID = messageID;
        }

        public override string ToString()
        {
            return "Error Message " + ErrorType + " " + ErrorDescription;
        }
    }
}
