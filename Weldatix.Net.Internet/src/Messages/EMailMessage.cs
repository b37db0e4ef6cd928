/*
 * Sends an EMail as a ByteArrayMessage payload and rebuilds it on load. Entries 0-3 hold the From,
 * To and Cc addresses and Object as ASCII text. Each attachment adds two entries: its class ID
 * from NetMessageRegistry and its DataBuffer. OnLoad reverses this, creating each attachment by
 * reflection from the registry type and loading it as a raw message.
 */
using System;
using System.Text;

using Weldatix.Text;
using Weldatix.Net.Internet;
using Weldatix.Net.Internet.Mail;

namespace Weldatix.Net.Internet.Messages
{
    public class EMailMessage : ByteArrayMessage
    {
        private EMail email;

        public EMail EMail
        {
            get { return email; }
        }

        public EMailMessage()
        {
        }

        /// <param name="messageID"></param>
        public EMailMessage(int messageID) : base(NetMessageType.Response)
        {
            this.messageID = messageID;
            byte[][] bbuf = new byte[1][];
    
            bbuf[0] = new byte[0];
    
            SetBuffer(bbuf);
        }

        /// <param name="email"></param>
        public EMailMessage(EMail email) : base(NetMessageType.Response)
        {
            this.email = email;
            // Example: two attachments give 4 + 2*2 = 8 entries.
            byte[][] bbuf = new byte[4+email.AttachCount*2][];
    
            bbuf[0] = Encoding.ASCII.GetBytes( email.From.ToString() );
            bbuf[1] = Encoding.ASCII.GetBytes( email.To.ToString() );
            bbuf[2] = Encoding.ASCII.GetBytes( email.Cc.ToString() );
            bbuf[3] = Encoding.ASCII.GetBytes( email.Object );

            for ( int i=0; i<email.AttachCount; i++ )
            {
                bbuf[4+i*2] = ByteUtils.ConvertToBytesInt32(NetMessageRegistry.Singleton.GetClassID(email.GetAttach(i).GetType()));
                bbuf[4+i*2+1] = email.GetAttach(i).DataBuffer;
            }

            SetBuffer(bbuf);
        }

        /// <returns></returns>
        public override byte[] GetNetBuffer(ProtocolVersionType protocolVersion)
        {
            return netBuffer;
        }
        
        protected override void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            base.OnLoad(protocolVersion, buffer);

            email = new EMail();
            byte[][] pars = Buffer;
            
            if ( pars.Length >= 4) {
                email.From    = MailAddress.FromString( Encoding.ASCII.GetString( pars[0] ) );
                email.To      = MailAddress.FromString( Encoding.ASCII.GetString( pars[1] ) );
                email.Cc      = MailAddress.FromString( Encoding.ASCII.GetString( pars[2] ) );
                email.Object  = Encoding.ASCII.GetString( pars[3] );

                // An odd trailing entry is ignored: 9 entries give (9-4)/2 = 2 attachments.
                int argl = (pars.Length - 4) / 2;
		
                for ( int i=0; i<argl; i++ ) {
                    int argId = ByteUtils.ConvertToInt32(pars[4+i*2]);
                    Type t    = NetMessageRegistry.Singleton.GetClassType( argId );
                    if ( !t.IsSubclassOf(typeof(NetMessage)) ) throw new MessageException("Type :"+t.FullName+" not NetMessage");
	            
                    System.Reflection.ConstructorInfo ci = t.GetConstructor( new Type[] {} );
                    if ( ci == null )	throw new MessageException("Type :"+t.FullName+" dont have default constructor");
	            
                    NetMessage m = (NetMessage) ci.Invoke( new object[] {} );
                    // Raw is passed because the stored bytes are the attachment's DataBuffer,
                    // which holds no compression or encryption; each attachment takes this
                    // message's ID.
                    m.FromLoad( this.messageID, NetMessageType.Response, NetMessageCodeType.Raw, protocolVersion, pars[4+i*2+1] );
	            
                    email.Attach( m );
                }
            }
        }
    }
}
