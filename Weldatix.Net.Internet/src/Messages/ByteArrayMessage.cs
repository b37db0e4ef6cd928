/*
 * Packs a list of byte arrays into one message payload and unpacks it again. SetBuffer writes each
 * array as a 4-byte length from ByteUtils followed by its bytes, and hands the result to
 * NetMessage.SetBuffer; the Buffer getter walks DataBuffer the same way to rebuild the list.
 */
using System;
using System.Collections;

using Weldatix.Text;

namespace Weldatix.Net.Internet.Messages
{
    public abstract class ByteArrayMessage : NetMessage
    {
        /// <summary>
        /// Rebuilds the list on every read, so each caller gets new arrays. A length prefix cut
        /// short or a length past the end of the payload raises MessageException. Example: a 6-byte
        /// payload holding length 2 and then bytes 7,8 yields one array {7,8}; an empty payload
        /// yields an empty array.
        /// </summary>
        public byte[][] Buffer
        {
            get
            {
                int count;
                ArrayList a = new ArrayList();

                byte[] buf = DataBuffer;
				
                for ( int i=0; i<buf.Length; )
                {
                    if ( buf.Length - i < 4 ) throw new MessageException("Truncated length prefix at " + i);
                    count = ByteUtils.ConvertToInt32(buf, i); i += 4;
                    if ( count < 0 || count > buf.Length - i ) throw new MessageException("Invalid length " + count + " at " + i);
                    byte[] passo = new byte[count];
					
                    for ( int k=0; k<passo.Length; k++ )
                    {
                        passo[k] = buf[i++];
                    }
					
                    a.Add(passo);
                }
                return (byte[][]) a.ToArray(typeof(byte[]));
            }
        }

        public ByteArrayMessage()
        {
        }

        /// <param name="type"></param>
        public ByteArrayMessage(NetMessageType type) : base(type)
        {
        }
		
        /// <param name="pars"></param>
        public void SetBuffer(byte[][] pars)
        {
            ArrayList bbuf = new ArrayList();
			
            for ( int i=0; i<pars.Length; i++ )
            {
                // An empty inner array still writes its 4-byte prefix, so it comes back as an
                // empty entry.
                byte[] passo = ByteUtils.ConvertToBytesInt32( pars[i].Length );

                bbuf.Add( passo[0] );
                bbuf.Add( passo[1] );
                bbuf.Add( passo[2] );
                bbuf.Add( passo[3] );

                for ( int k=0; k<pars[i].Length; k++ )
                    bbuf.Add( pars[i][k] );
            }

            base.SetBuffer( (byte[]) bbuf.ToArray( typeof(byte) ) );
        }
    }
}
