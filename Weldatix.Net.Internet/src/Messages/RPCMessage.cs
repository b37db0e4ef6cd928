using System;
using System.IO;
using System.Text;
using Weldatix.Net.Internet.Serialization.Formatters;

namespace Weldatix.Net.Internet.Messages
{
    /// <summary>Chiamata remota: uri dell'oggetto, metodo (o percorso di proprieta') e argomenti.</summary>
    public class RPCMessage : NetMessage
    {
        private string uri;
        private string method;
        private object[] args;

        public override bool CompressData { get { return true; } }

        public string Uri { get { return uri; } }
        public string Method { get { return method; } }
        public object[] Args { get { return args; } }

        public RPCMessage()
        {
        }

        public RPCMessage(string uri, string method, object[] args) : base(NetMessageType.Request)
        {
            this.uri = uri;
            this.method = method;
            this.args = args;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(uri);
            w.Write(method);
            w.Write(CompactBinaryFormatter.ToByteBuffer(args));
            w.Flush();
            SetBuffer(ms.ToArray());
        }

        public override byte[] GetNetBuffer(ProtocolVersionType protocolVersion)
        {
            return netBuffer;
        }

        protected override void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            base.OnLoad(protocolVersion, buffer);
            MemoryStream ms = new MemoryStream(DataBuffer);
            BinaryReader r = new BinaryReader(ms, Encoding.UTF8);
            uri = r.ReadString();
            method = r.ReadString();
            args = (object[])CompactBinaryFormatter.FromByteBuffer(r.ReadBytes((int)(ms.Length - ms.Position)));
        }

        public override string ToString()
        {
            return messageID + ")RPC " + uri + "." + method;
        }
    }

    /// <summary>Risposta ad una RPCMessage, con lo stesso id e il valore restituito.</summary>
    public class RPCMessageResponse : NetMessage
    {
        private object returnObj;

        public override bool CompressData { get { return true; } }

        public object ReturnObj { get { return returnObj; } }

        public RPCMessageResponse()
        {
        }

        public RPCMessageResponse(RPCMessage request, object returnObj) : base(request, NetMessageType.Response)
        {
            this.returnObj = returnObj;
            SetBuffer(CompactBinaryFormatter.ToByteBuffer(returnObj));
        }

        public override byte[] GetNetBuffer(ProtocolVersionType protocolVersion)
        {
            return netBuffer;
        }

        protected override void OnLoad(ProtocolVersionType protocolVersion, byte[] buffer)
        {
            base.OnLoad(protocolVersion, buffer);
            returnObj = CompactBinaryFormatter.FromByteBuffer(DataBuffer);
        }
    }
}
