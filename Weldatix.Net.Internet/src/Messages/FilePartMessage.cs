using System;
using System.IO;
using System.Text;

namespace Weldatix.Net.Internet.Messages
{
    /// <summary>
    /// Parte di un file in trasferimento: header (percorso, dimensione, parti), parte di dati,
    /// oppure ack (l'ack finale porta lo SHA1 del file ricevuto). L'id e' quello del trasferimento.
    /// </summary>
    public class FilePartMessage : NetMessage
    {
        private FilePartMessageType fileType;
        private int partNumber;
        private int totalPart;
        private long fileLength;
        private string destPath = "";
        private byte[] fileBuffer = new byte[0];
        private byte[] fileHasher = null;

        public FilePartMessageType FileType { get { return fileType; } }
        public int PartNumber { get { return partNumber; } }
        public int TotalPart { get { return totalPart; } }
        public long FileLength { get { return fileLength; } }
        public string DestPath { get { return destPath; } }
        public byte[] FileBuffer { get { return fileBuffer; } }
        public byte[] FileHasher { get { return fileHasher; } }

        public FilePartMessage()
        {
        }

        /// <summary>Header</summary>
        public FilePartMessage(int id, string destPath, long size, int parts) : base(NetMessageType.Request)
        {
            messageID = id;
            fileType = FilePartMessageType.Header;
            this.destPath = destPath;
            fileLength = size;
            totalPart = parts;
            Build();
        }

        /// <summary>Parte di dati: i primi len byte di data</summary>
        public FilePartMessage(int id, int part, byte[] data, int len) : base(NetMessageType.Request)
        {
            messageID = id;
            fileType = FilePartMessageType.Part;
            partNumber = part;
            fileBuffer = new byte[len];
            Array.Copy(data, fileBuffer, len);
            Build();
        }

        /// <summary>Ack finale con lo SHA1 del file ricevuto</summary>
        public FilePartMessage(int id, int part, byte[] sha1) : base(NetMessageType.Response)
        {
            messageID = id;
            fileType = FilePartMessageType.Ack;
            partNumber = part;
            fileHasher = sha1;
            Build();
        }

        /// <summary>Ack</summary>
        public FilePartMessage(int id, int part) : base(NetMessageType.Response)
        {
            messageID = id;
            fileType = FilePartMessageType.Ack;
            partNumber = part;
            Build();
        }

        private void Build()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write((byte)fileType);
            w.Write(partNumber);
            w.Write(totalPart);
            w.Write(fileLength);
            w.Write(destPath);
            w.Write(fileBuffer.Length);
            w.Write(fileBuffer);
            w.Write(fileHasher == null ? -1 : fileHasher.Length);
            if (fileHasher != null) w.Write(fileHasher);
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
            fileType = (FilePartMessageType)r.ReadByte();
            partNumber = r.ReadInt32();
            totalPart = r.ReadInt32();
            fileLength = r.ReadInt64();
            destPath = r.ReadString();
            fileBuffer = r.ReadBytes(r.ReadInt32());
            int hashLen = r.ReadInt32();
            fileHasher = hashLen < 0 ? null : r.ReadBytes(hashLen);
        }

        public override string ToString()
        {
            return messageID + ")FilePart " + fileType + " " + partNumber + "/" + totalPart;
        }
    }
}
