/*
 * Frames a binary Open3d model stream as typed blocks and reads and writes the block holding face
 * indices. Each block starts with a 16-bit type, a version byte and a 32-bit payload length. Write
 * fills in that length once the subclass's OnWrite has produced the payload, then appends a
 * trailer of the short 10 and the type. Read parses the header, picks a subclass by type and lets
 * OnRead consume the payload. ReadV and WriteV share a 4-byte scratch buffer for the compact
 * integer form that BlockFaces uses for each index.
 */
using System;
using System.Text;
using System.IO;
using log4net;

namespace Weldatix.Open3D.Storage.O3D
{
    /// <summary>
    /// Generic Open3d block class
    /// </summary>
    public abstract class O3dBlock
    {
        /// <summary>
        /// Every block class logs through this one logger, named after BlockLayer.
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof(BlockLayer));

        private byte[] buffer = new byte[4];
        public O3dBlock(BlockType type, byte version)
        {
            this.type = type;
            this.version = version;
        }

        private void revbytes(byte[] bp, int elsize, int elcount)
        {
            byte tmp;
            int i = 0;

            if (elsize == 2)
            {
                for (int i2 = 1; elcount-- > 0; i += 2, i2 += 2)
                {
                    tmp = bp[i2];
                    bp[i2] = bp[i];
                    bp[i] = tmp;
                }
            }
            else
            {


                while (elcount-- > 0)
                {
                    for (int i2 = i + elsize - 1; i < i2; ++i, --i2)
                    {
                        tmp = bp[i2];
                        bp[i2] = bp[i];
                        bp[i] = tmp;
                    }
                    i += elsize >> 1;
                }
            }
        }

        /// <summary>
        /// Reads WriteV's compact form. A first byte other than 0xff starts a two-byte big-endian
        /// value; 0xff is followed by three big-endian bytes. The reversal assumes a little-endian
        /// BitConverter. Example: FF 01 11 70 reverses to 70 11 01 FF, and clearing the last byte
        /// gives 0x011170 = 70000.
        /// </summary>
        protected int ReadV(BinaryReader reader)
        {
            reader.Read(buffer, 0, 1);
            if (buffer[0] != 0xff)
            {
                reader.Read(buffer, 1, 1);

                revbytes(buffer, 2, 1);

                return BitConverter.ToUInt16(buffer, 0);
            }
            else
            {
                reader.Read(buffer, 1, 3);

                revbytes(buffer, 4, 1);
                buffer[3] = 0;
                return BitConverter.ToInt32(buffer, 0);
            }
        }
        /// <summary>
        /// Values below 65280 (0xFF00) take two big-endian bytes whose first byte is at most 0xFE,
        /// so it never matches the 0xff marker; 300 becomes 01 2C. Larger values take 0xff plus the
        /// low three bytes, so only 24 bits are kept.
        /// </summary>
        protected void WriteV(int val)
        {
            if (val < 65280)
            {
                buffer[0] = (byte)(((val >> 8) & 0xff));
                buffer[1] = (byte)(((val) & 0xff));
                writer.Write(buffer, 0, 2);

            }
            else
            {
                byte[] b2 = BitConverter.GetBytes(val);
                buffer[0] = 0xff;
                buffer[1] = b2[2];
                buffer[2] = b2[1];
                buffer[3] = b2[0];
                writer.Write(buffer, 0, 4);
            }
        }
        /// <summary>
        /// Set by Write just before OnWrite, which together with WriteV writes through it.
        /// </summary>
        protected BinaryWriter writer;

        public BlockType type;
        public byte version;
        public int len;


        /// <summary>
        /// The length is written as 0 and patched after OnWrite, once the payload size is known, so
        /// the stream must be seekable. The patched value counts payload bytes only, without the
        /// header or trailer. Example: a header at position 0 puts the length at 3, and a payload
        /// ending at 27 gives 27 - 3 - 4 = 20.
        /// </summary>
        public void Write(BinaryWriter writer)
        {

            long posIniSizeVar = 0;
            this.writer = writer;
            writer.Write((short)type);
            writer.Write(version);
            posIniSizeVar = writer.BaseStream.Position;
            writer.Write(0);
            OnWrite();

            long curPos = writer.BaseStream.Position;
            writer.Seek((int)posIniSizeVar, SeekOrigin.Begin);


            writer.Write((int)(curPos - posIniSizeVar - 4));
            writer.Seek((int)curPos, SeekOrigin.Begin);
            writer.Write((short)10);
            writer.Write((short)type);

        }
        protected abstract void OnWrite();

        /// <summary>
        /// Returns null at end of stream, and for an unknown type after the header has been
        /// consumed. An end block has no version or length; its only content is the short type it
        /// closes. With doRead false only the header is consumed, and len gives the payload bytes
        /// still unread.
        /// </summary>
        public static O3dBlock Read(BinaryReader reader, bool doRead,bool stopOnError)
        {


            O3dBlock block = null;
            if (reader.BaseStream.Position == reader.BaseStream.Length)
                return null;
            long posStart = reader.BaseStream.Position;
            int dimOfBlock = 0;
            BlockType type = (BlockType)reader.ReadInt16();
            byte version = 1;
            if (type != BlockType.EndBlock)
            {
                version = reader.ReadByte();

                dimOfBlock = reader.ReadInt32();

            }

            switch (type)
            {
                case BlockType.Layer: block = new BlockLayer(version); break;
                case BlockType.Faces: block = new BlockFaces(version); break;
                case BlockType.Material: block = new BlockMaterial(version); break;
                case BlockType.EndBlock: block = new BlockEnd((BlockType)reader.ReadInt16()); break;
                case BlockType.Vertices: block = new BlockVertex(version); break;
                case BlockType.Normals: block = new BlockNormals(version);break;
                case BlockType.Textures: block = new BlockTextures(version); break;
                case BlockType.TextureFaces: block = new BlockTxtFaces(version); break;
                case BlockType.TextureBuilder: block = new BlockTxtBuilder(version); break;
                case BlockType.ScatteringDarts: block = new BlockScatteringDarts(version); break;
                default: return null;
            }
            if (block == null)
            {
                log.Error("Find null block, skip layer ");

                reader.BaseStream.Position = posStart;
            }
            block.len = dimOfBlock;
            if (doRead)
                block.OnRead(reader,stopOnError);
            return block;
        }

        public abstract void OnRead(BinaryReader reader,bool stopOnError);
    }
    /// <summary>
    /// Block of type EndBlock
    /// </summary>
    public class BlockEnd : O3dBlock
    {
        private BlockType blockType;
        public BlockType BlockType
        {
            get { return blockType; }
        }
        public BlockEnd(BlockType blockType)
            : base(BlockType.EndBlock, 1)
        {
            this.blockType = blockType;
        }
        public override void OnRead(BinaryReader reader,bool stopOnError)
        {

        }
        protected override void OnWrite()
        {

        }
    }

    /// <summary>
    /// Block of type Faces
    /// </summary>
    public class BlockFaces : O3dBlock
    {

        public BlockFaces(byte version) : base(BlockType.Faces, version)
        {

        }
        public BlockFaces(int[] faces)
            : base(BlockType.Faces, 1)
        {
            this.faces = faces;
        }
        private int[] faces ;
        private bool findError;
        public bool FindError
        {
            get { return findError; }
            set { findError = value; }
        }

        public int[] Faces
        {
            get { return faces; }
        }
        public override void OnRead(BinaryReader reader,bool stopOnError)
        {




            Stream ms = reader.BaseStream;



            // len counts payload bytes from just after the header, so lastPosition marks the
            // block's end.
            long lastPosition = reader.BaseStream.Position + len;

            int facesNum = reader.ReadInt32();

            // every face index takes at least two bytes inside the block
            long maxFaces = Math.Max(0L, (lastPosition - ms.Position) / 2);
            // A negative or oversized count is clamped, so the array size stays bounded by the
            // block. Example: len 10 leaves 6 bytes after the 4-byte count, allowing at most 3
            // indices.
            if (facesNum < 0 || facesNum > maxFaces)
            {
                log.Error("Find faces error: count " + facesNum + " does not fit block of " + len + " bytes");
                facesNum = (int)Math.Min((long)Math.Max(facesNum, 0), maxFaces);
                this.findError = true;
            }

            faces = new int[facesNum];
            for (int i = 0; i < facesNum; i++)
            {
                // The check runs before each read, so one index may still end past lastPosition;
                // the check after the loop moves the stream back to the block end and sets the
                // error flag.
                if (ms.Position > lastPosition)
                    break;
                faces[i] = ReadV(reader);

            }
            if (reader.BaseStream.Position > lastPosition)
            {
                log.Error("Find faces error: wait " + lastPosition + " find " + reader.BaseStream.Position);
                log.Error("Force position");
                reader.BaseStream.Position = lastPosition;
                this.findError = true;
            }

        }
        protected override void OnWrite()
        {
            // Writes the count as a 32-bit value, then each index in WriteV's compact form, the
            // layout OnRead expects.
            writer.Write((uint)faces.Length);
            for (int i = 0; i < faces.Length; i++)
            {
                WriteV(faces[i]);
            }
        }
    }

}
