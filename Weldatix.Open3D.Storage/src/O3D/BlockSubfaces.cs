/*
 * Stores one int per subface, written with WriteV and read with ReadV, and a list of layer names.
 * OnRead bounds itself by the block length: it stops filling arrays once the stream passes the
 * block end. On an overrun it logs, moves the stream back to the block end and sets FindError so
 * callers can see the data is suspect.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
    /// <summary>
    /// Block for subfaces storage
    /// </summary>
    public class BlockSubfaces : O3dBlock
    {
        private bool findError = false;

        private int[] subfaces;
        private string[] layerNames;

        public bool FindError { get => findError; set => findError = value; }
        public int[] Subfaces => subfaces;
        public string[] LayerNames => layerNames;

        public BlockSubfaces(byte version) :
            base(BlockType.Subfaces, version)
        {

        }

        public BlockSubfaces(int[] subfaces, string[] layerNames) : base(BlockType.Subfaces, 1)
        {
            this.subfaces = subfaces;
            this.layerNames = layerNames;
        }

        public override void OnRead(BinaryReader reader, bool stopOnError)
        {
            var stream = reader.BaseStream;
            // len is this block's payload length, so endRead is where the next block begins.
            long endRead = reader.BaseStream.Position + len;

            //subfaces info
            int size = reader.ReadInt32();
            CheckCount(reader, size);
            subfaces = new int[size];
            for (int i = 0; i < size; i++)
            {
                // The check runs before each item, so entries after an overrun stay 0 or null.
                if (stream.Position > endRead)
                    break;
                subfaces[i] = ReadV(reader);
            }

            //layerNames
            size = reader.ReadInt32();
            CheckCount(reader, size);
            layerNames = new string[size];
            for (int i = 0; i < size; i++)
            {
                if (stream.Position > endRead)
                    break;
                layerNames[i] = reader.ReadString();
            }

            // Resetting the position keeps the following blocks readable even when this one is
            // damaged.
            if (reader.BaseStream.Position > endRead)
            {
                log.Error("Find faces error: wait " + endRead + " find " + reader.BaseStream.Position);
                log.Error("Force position");
                reader.BaseStream.Position = endRead;
                findError = true;
            }
        }

        /// <summary>
        /// Allows at most one element per remaining byte and rejects negative counts, before the
        /// array is allocated.
        /// </summary>
        private static void CheckCount(BinaryReader reader, int count)
        {
            long available = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || count > available)
                throw new InvalidDataException("Invalid element count " + count);
        }

        protected override void OnWrite()
        {
            // Counts are written as UInt32 and read back through ReadInt32.
            writer.Write((UInt32)(subfaces.Length));
            for (int i = 0; i < subfaces.Length; i++)
            {
                WriteV(subfaces[i]);
            }

            writer.Write((UInt32)(layerNames.Length));
            for (int i = 0; i < layerNames.Length; i++)
            {
                writer.Write(layerNames[i]);
            }
        }
    }
}
