/*
 * Base for all the network messages here: it turns a plain payload into the bytes sent on the wire
 * and back. SetBuffer keeps the plain payload in dataBuffer, then gzips it and Rijndael-encrypts
 * it into netBuffer as the subclass's CompressData and ProtectData ask, and records in CodeType
 * which steps ran. On the receiving side FromLoad stores that CodeType and calls OnLoad, which
 * decrypts and then decompresses, the reverse order, to restore dataBuffer. Message IDs come from
 * a static counter that all instances share under a lock.
 */
using System;
using System.IO;

namespace Weldatix.Net.Internet
{
    public abstract class NetMessage
    {
        private byte[] inputBuffer;
        
        protected byte[] netBuffer;
        
        private byte[] dataBuffer;

        /// <summary>
        /// Tells the receiver which steps to undo; SetBuffer sets it when sending and FromLoad sets
        /// it when receiving.
        /// </summary>
        private NetMessageCodeType codeType = NetMessageCodeType.Raw;

        /// <summary>
        /// Ratio of encoded size to plain size, which stays 1 until a shrinking compression, an
        /// encryption or a load sets it. Example: 1000 plain bytes gzipped to 400 give 0.4.
        /// </summary>
        private float compressRatio = 1;

        private double waitTimeMils = 0;

        public double WaitTimeMils
        {
            get { return waitTimeMils; }
            set { waitTimeMils = value; }
        }
        
        public NetMessageCodeType CodeType
        {
            get { return codeType; }
        }

        public virtual bool ProtectData
        {
            get { return false; }
        }

        public virtual bool CompressData
        {
            get { return false; }
        }

        public float CompressRatio
        {
            get { return compressRatio; }
        }
        
        public int DataBufferLength 
        { 
            get{ return dataBuffer.Length; }
        }

        public int NetBufferLength 
        { 
            get{ return netBuffer.Length; }
        }
        
        public byte[] DataBuffer
        {
            get { return (byte[]) dataBuffer; }
        }

        protected int messageID = 0;
        
        public int MessageID
        {
            get { return messageID; }
        }

        protected NetMessageType messageType;
        
        public NetMessageType MessageType
        {
            get { return messageType; }
        }
        
        private static int messageIDCount = 0;

        private static object counterLock = new object();

        /// <summary>
        /// Returns values from 0 up to int.MaxValue - 1 and then wraps to 0, so int.MaxValue is
        /// never handed out; the lock stops two threads from getting the same value.
        /// </summary>
        static int GetMessageId()
        {
            int count;
            lock(counterLock)
            {
                count = messageIDCount;
                messageIDCount ++;
                if ( messageIDCount == int.MaxValue ) messageIDCount = 0;
            }
            
            return count;
        }

        internal NetMessage()
        {
            messageID = GetMessageId();
        }

        /// <param name="messageType"></param>
        protected NetMessage(NetMessageType messageType)
        {
            this.messageType = messageType;
            messageID        = GetMessageId();
        }

        /// <param name="messageType"></param>
        protected NetMessage(NetMessage baseMsg, NetMessageType messageType)
        {
            this.messageType = messageType;
            messageID        = baseMsg.MessageID;
        }
		
        /// <param name="type"></param>
        /// <param name="buffer"></param>
        protected NetMessage(NetMessageType type, byte[] buffer) : this( type )
        {
            inputBuffer = (byte[]) buffer.Clone();
            SetBuffer( buffer );
        }

        /// <summary>
        /// The fields are set before OnLoad because OnLoad reads CodeType to decide which steps to
        /// undo.
        /// </summary>
        public void FromLoad(int messageID, NetMessageType messageType, NetMessageCodeType codeType, ProtocolVersionType protocolVersion, byte[] buffer)
        {
            this.messageType = messageType;
            this.messageID   = messageID;
            this.codeType    = codeType;
            OnLoad(protocolVersion, buffer);
        }
        
        protected virtual void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            byte[] pbuffer = buffer;
        
            // Decryption comes first because SetBuffer encrypts after it compresses.
            if ( CodeType == NetMessageCodeType.Protected || CodeType == NetMessageCodeType.CompressedProtected ) {
                pbuffer = Encrypt.RijndaelEncrypt.Decrypt(pbuffer, "ENCRYPTION_KEY_PLACEHOLDER");
            }

            if ( CodeType == NetMessageCodeType.Compressed || CodeType == NetMessageCodeType.CompressedProtected ) {
                MemoryStream ms  = new MemoryStream( pbuffer );
                MemoryStream oms = new MemoryStream();
                System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream( ms, System.IO.Compression.CompressionMode.Decompress );
                int bytesRead;
                byte[] bytes = new byte[2048];
                // Reads the gzip stream in 2048-byte chunks until Read returns 0, because the
                // decompressed size is not known in advance.
                while(true)
                {
                    bytesRead = gzipStream.Read(bytes, 0, bytes.Length );
                    if ( bytesRead > 0 )
                    {
                        oms.Write( bytes, 0, bytesRead );
                    }
                    else break;
                }
                gzipStream.Close();

                dataBuffer = oms.ToArray();
            } else {	
                dataBuffer = pbuffer;
            }

            // Received size over decoded size, the same direction as in SetBuffer: 400 received
            // bytes that expand to 1000 give 0.4.
            compressRatio = (float)buffer.Length / (float)dataBuffer.Length;
        }

        /// <param name="buffer"></param>
        protected virtual void SetBuffer(byte[] buffer)
        {
            bool compressData = this.CompressData;
            bool protectData  = this.ProtectData;
            
            byte[] buf1  = buffer;
            // dataBuffer holds the caller's array itself, not a copy.
            dataBuffer = buffer;
            netBuffer  = buffer;
            
            if ( compressData ) {
                try {
                    MemoryStream oms = new MemoryStream();
                    System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream( oms, System.IO.Compression.CompressionMode.Compress );
                    gzipStream.Write( buf1, 0, buf1.Length );
                    gzipStream.Close();
                    
                    byte[] buf2 = oms.ToArray();
                    // The compressed output is kept only if it is smaller; otherwise the message
                    // goes out uncompressed and CodeType will not include Compressed.
                    if ( buf2.Length < buf1.Length ) {
                        compressRatio = (float)buf2.Length / (float) buffer.Length;
                        netBuffer = buf2;
                    } else {
                        compressData = false;
                        netBuffer = buf1;
                    }
                } catch ( Exception ex ) {
                    log.Error( ex.ToString() );
                    compressData = false;
                    netBuffer = buf1;
                }
            } else netBuffer = buf1;

            if ( protectData ) {
                try {
                    netBuffer = Encrypt.RijndaelEncrypt.Encrypt(netBuffer, "ENCRYPTION_KEY_PLACEHOLDER");
                    // Recomputed against the plain size, so the ratio covers both steps when both
                    // run.
                    compressRatio = (float)netBuffer.Length / (float) buffer.Length;
                } catch ( Exception ex ) {
                    log.Error( ex.ToString() );
                    protectData = false;
                }
            }
            
            // Maps the steps that actually ran to CodeType; for example, compressed but not
            // encrypted gives Compressed.
            if ( compressData ) {
                if ( protectData ) codeType = NetMessageCodeType.CompressedProtected;          
                else               codeType = NetMessageCodeType.Compressed;
            } else {
                if ( protectData ) codeType = NetMessageCodeType.Protected;
                else               codeType = NetMessageCodeType.Raw;
            }
        }
        
        /// <returns></returns>
        public override string ToString()
        {
            return messageID + ")" + this.GetType().Name + " " + MessageType + "(" + dataBuffer.Length + "," + compressRatio + "," + codeType + ")";
        }

        /// <returns></returns>
        public abstract byte[] GetNetBuffer(ProtocolVersionType protocolVersion);

        protected static log4net.ILog log = log4net.LogManager.GetLogger( "NetMessage" );
    }
}
