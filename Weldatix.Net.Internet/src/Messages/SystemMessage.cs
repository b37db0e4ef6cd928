using System;
using System.IO;
using System.Text;

namespace Weldatix.Net.Internet.Messages
{
    /// <summary>
    /// Messaggio di servizio del protocollo (sessione, login, trasferimento file, mail).
    /// Buffer: tipo, sessione, parametri (stringhe UTF-8).
    /// </summary>
    public class SystemMessage : NetMessage
    {
        private SystemMessageType systemType;
        private byte[] session = new byte[16];
        private string[] pars = new string[0];

        public override bool ProtectData { get { return true; } }

        public SystemMessageType SystemType { get { return systemType; } }
        public byte[] Session { get { return session; } }
        public string[] Params { get { return pars; } }

        public SystemMessage()
        {
        }

        public SystemMessage(byte[] session, SystemMessageType type) : this(session, type, new string[0])
        {
        }

        public SystemMessage(byte[] session, SystemMessageType type, params string[] p) : base(NetMessageType.Request)
        {
            this.session = session;
            this.systemType = type;
            this.pars = p;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write((int)type);
            w.Write(session.Length);
            w.Write(session);
            w.Write(p.Length);
            foreach (string s in p) w.Write(s ?? "");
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
            BinaryReader r = new BinaryReader(new MemoryStream(DataBuffer), Encoding.UTF8);
            systemType = (SystemMessageType)r.ReadInt32();
            session = r.ReadBytes(r.ReadInt32());
            pars = new string[r.ReadInt32()];
            for (int i = 0; i < pars.Length; i++) pars[i] = r.ReadString();
        }

        public override string ToString()
        {
            return messageID + ")" + systemType + " [" + (systemType == SystemMessageType.ServerLoginAck ? "..." : string.Join(",", pars)) + "]";
        }
    }
}
