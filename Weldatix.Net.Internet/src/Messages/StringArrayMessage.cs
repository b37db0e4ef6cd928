/*
 * Carries an array of strings as one byte buffer. SetBuffer writes each string as a four-byte
 * length from ByteUtils followed by its UTF-8 bytes, and Message decodes that buffer back into
 * strings. The constructors encode at once and record the element count, while an instance built
 * without one keeps -1 and counts by parsing.
 */
using System.Text;
using Weldatix.Text;
using System.Collections;

namespace Weldatix.Net.Internet.Messages
{
    public class StringArrayMessage : NetMessage
    {
        /// <summary>
        /// -1 means no constructor has set the count.
        /// </summary>
        private int messageArrayLen = -1;

        public int MessageArrayLen
        {
            get { return (messageArrayLen != -1) ? messageArrayLen : Message.Length; }
        }

        public override bool CompressData
        {
            get
            {
                return true;
            }
        }

        public override bool ProtectData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Decoded again from DataBuffer on every access. For {"ab", ""} the buffer is 10 bytes:
        /// length 2, 'a', 'b', then length 0. An empty buffer gives an empty array.
        /// </summary>
        public string[] Message
        {
            get
            {
                int len;
                ArrayList msgs = new ArrayList();

                byte[] buffer = DataBuffer;

                int i = 0;
                while (i < buffer.Length)
                {
                     if (buffer.Length - i < 4)
                         throw new System.IO.InvalidDataException("Incomplete length prefix in message buffer.");

                     len = ByteUtils.ConvertToInt32(buffer, i);
                     i += 4;

                    // Checks the length before allocating, so a negative length or one that runs
                    // past the end throws InvalidDataException instead of reading out of range.
                    if (len < 0 || len > buffer.Length - i)
                        throw new System.IO.InvalidDataException("Invalid string length in message buffer.");

                    byte[] msg = new byte[len]; 
                    for (int j = 0; j < msg.Length; j++)
                        msg[j] = buffer[i++];

                    msgs.Add(System.Text.Encoding.UTF8.GetString(msg));
                }
                
                return (string[])msgs.ToArray(typeof(string));
            }
        }


        public StringArrayMessage()
        {
        }

        
        public StringArrayMessage(string[] msg)
            : this(NetMessageType.Request, msg)
        {
            messageArrayLen = msg.Length;
        }

        public StringArrayMessage(NetMessageType type, string[] msg)
            : base(type)
        {
            messageArrayLen = msg.Length;
            SetBuffer(msg);
        }

        public StringArrayMessage(StringArrayMessage request, string[] msg)
            : base(NetMessageType.Response)
        {
            messageArrayLen = msg.Length;
            // Gives the reply the same messageID as the request.
            messageID = request.messageID;

            SetBuffer(msg);
        }

        /// <summary>
        /// Returns the stored netBuffer, whatever protocolVersion is asked for.
        /// </summary>
        public override byte[] GetNetBuffer(ProtocolVersionType protocolVersion)
        {
            return netBuffer;
        }

        protected void SetBuffer(string[] msg)
        {
            ArrayList list = new ArrayList();
            for (int i = 0; i < msg.Length; i++)
            {
                // The null is replaced in the caller's own array, so it is decoded later as "".
                if (msg[i] == null)
                    msg[i] = "";

                byte[] value = System.Text.Encoding.UTF8.GetBytes(msg[i]);
                byte[] len = ByteUtils.ConvertToBytesInt32(value.Length);

                list.Add(len[0]);
                list.Add(len[1]);
                list.Add(len[2]);
                list.Add(len[3]);

                for (int j = 0; j < value.Length; j++)
                    list.Add(value[j]);
            }

            SetBuffer((byte[])list.ToArray(typeof(byte)));
        }

        protected override void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            base.OnLoad(protocolVersion, buffer);
        }

        /// <summary>
        /// Elements are joined without escaping, so {"a", "b,c"} prints as [a,b,c].
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach (string msg in Message)
            {
                if (str != "")
                    str += ",";

                str += msg;
            }

            return "[" + str + "]";
        }

    }
}
