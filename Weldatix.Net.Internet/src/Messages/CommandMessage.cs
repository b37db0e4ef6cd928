/*
 * Carries a numeric command with a list of string arguments, encoded as a 4-byte command value
 * followed by length-prefixed arguments. The constructors encode at once, and GetNetBuffer
 * re-encodes for the protocol version the caller asks for. After the base class has undone
 * compression and encryption, OnLoad decodes DataBuffer back into Cmd and Args. Version v1_0
 * stores one byte per character and any other version stores UTF-8 bytes, so both ends must use
 * the same version.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Weldatix.IO;
using Weldatix.Text;
using Weldatix.Net.Internet;

namespace Weldatix.Net.Internet.Messages
{
    public class CommandMessage : NetMessage
    {
        /// <summary>
        /// A value of -1 marks a message with nothing to encode; GetNetBuffer then returns
        /// netBuffer unchanged.
        /// </summary>
        private int    cmd = -1;
        private string[] args = null;

        /// <summary>
        /// Both flags make NetMessage.SetBuffer try gzip and then encryption for every command
        /// payload.
        /// </summary>
        public override bool CompressData { get { return true; } }
        public override bool ProtectData  { get { return true; } }
        
        public int Cmd
        {
            get { return cmd; }
        }

        public string[] Args
        {
            get { return args; }
        }

        public CommandMessage()
        {
        }

        public CommandMessage(int cmd, string[] args) : base(NetMessageType.Request)
        {
            this.cmd  = cmd;
            this.args = args;
            SetBuffer( ProtocolVersionType.v1_1, cmd, args );
        }

        /// <summary>
        /// Builds a reply that reuses the request's MessageID so the requester can pair the two;
        /// the base constructor draws a fresh ID first, which this then replaces.
        /// </summary>
        public CommandMessage(CommandMessage requestCmd, int cmd, string[] args) : base(NetMessageType.Response)
        {
            this.cmd  = cmd;
            this.args = args;
            this.messageID = requestCmd.MessageID;
            SetBuffer( ProtocolVersionType.v1_1, cmd, args );
        }
        
        /// <returns></returns>
        public override byte[] GetNetBuffer(ProtocolVersionType protocolVersion)
        {
            // Re-encoding here lets one message be sent under either protocol version; loaded
            // messages also re-encode, because OnLoad sets cmd.
            if ( cmd != -1 ) SetBuffer( protocolVersion, cmd, args );
            return netBuffer;
        }
        
        protected void SetBuffer( ProtocolVersionType protocolVersion, int cmd, string[] args )
        {
            ArrayList bbuf = new ArrayList();
            byte[] passo;

            passo = ByteUtils.ConvertToBytesInt32(cmd);

            bbuf.Add( passo[0] );
            bbuf.Add( passo[1] );
            bbuf.Add( passo[2] );
            bbuf.Add( passo[3] );
            
            if ( protocolVersion == ProtocolVersionType.v1_0 ) {
                for ( int i=0; i<args.Length; i++ )
                {
                    // Null arguments are replaced with empty strings in the caller's array itself,
                    // which is also the array Args returns.
                    if ( args[i] == null ) args[i] = "";
                    
                    // Length counts characters, and each character keeps only its low byte, so "é"
                    // gives length 1 followed by byte 0xE9.
                    passo = ByteUtils.ConvertToBytesInt32( args[i].Length );

                    bbuf.Add( passo[0] );
                    bbuf.Add( passo[1] );
                    bbuf.Add( passo[2] );
                    bbuf.Add( passo[3] );

                    for ( int k=0; k<args[i].Length; k++ )
                        bbuf.Add( (byte)args[i][k] );
                }
            } else {
                for ( int i=0; i<args.Length; i++ )
                {
                    if ( args[i] == null ) args[i] = "";

                    byte[] buf = Encoding.UTF8.GetBytes(args[i]);
                    // Length counts UTF-8 bytes, not characters: "é" gives length 2 followed by
                    // bytes 0xC3 0xA9.
                    passo = ByteUtils.ConvertToBytesInt32( buf.Length );

                    bbuf.Add( passo[0] );
                    bbuf.Add( passo[1] );
                    bbuf.Add( passo[2] );
                    bbuf.Add( passo[3] );

                    bbuf.AddRange( buf );
                }
            }

            base.SetBuffer( (byte[]) bbuf.ToArray( typeof(byte) ) );
        }

        /// <summary>
        /// Runs the base decode first, because DataBuffer holds the plain payload only after that.
        /// The command comes from bytes 0-3, and arguments are read from offset 4 until the payload
        /// ends; a bad length prefix raises MessageException.
        /// </summary>
        protected override void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            base.OnLoad(protocolVersion, buffer);
        
            int    count;
            ArrayList a = new ArrayList();

            byte[] buf = DataBuffer;
			
            cmd = ByteUtils.ConvertToInt32(buf, 0);

            if ( protocolVersion == ProtocolVersionType.v1_0 ) {
                StringBuilder sb = new StringBuilder();
    
                for ( int i=4; i<buf.Length; )
                {
                    if ( buf.Length - i < 4 ) throw new MessageException("Truncated length prefix at " + i);
                    count = ByteUtils.ConvertToInt32(buf, i); i += 4;
                    if ( count < 0 || count > buf.Length - i ) throw new MessageException("Invalid length " + count + " at " + i);
                    // One builder serves every argument, so it is cleared before each one.
                    sb.Length = 0;
					
                    for ( int k=0; k<count; k++ )
                    {
                        sb.Append( (char) buf[i++] );
                    }
					
                    a.Add(sb.ToString());
                }
            } else {
                for ( int i=4; i<buf.Length; )
                {
                    if ( buf.Length - i < 4 ) throw new MessageException("Truncated length prefix at " + i);
                    count = ByteUtils.ConvertToInt32(buf, i); i += 4;
                    if ( count < 0 || count > buf.Length - i ) throw new MessageException("Invalid length " + count + " at " + i);
                    
                    string arg = Encoding.UTF8.GetString(buf, i, count);
                    i += count;
                    
                    a.Add(arg);
                }
            }

            args = (string[]) a.ToArray(typeof(string));
        }
        
        /// <summary>
        /// Arguments longer than 200 characters are shown as their first 200 characters followed by
        /// "..".
        /// </summary>
        public override string ToString()
        {
            string vals = "";
            foreach ( string arg in Args  ) {
				if ( vals != "" ) vals += ",";
				vals += (arg.Length < 200 ? arg : arg.Substring(0,200)+"..");
            }

            return messageID + ")" + cmd + " [" + vals + "]";
        }
    }
}
