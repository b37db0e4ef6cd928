/*
 * Stores paint darts as points with normals and a ray value, plus height and density layers whose
 * points carry one extra data value. OnRead accepts two layouts: a headerless one with points
 * only, and one that begins with a 999999 marker and a head value and is followed by all three
 * layers. A version 3 block also carries a trailing list of ints, which is read and discarded.
 * OnWrite always produces the marked layout.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
    public class BlockPaintDarts : O3dBlock
    {
        private PaintDarts paintDarts;
        /// <summary>
        /// Null when OnRead failed before the first layer was built.
        /// </summary>
        public PaintDarts PaintDarts => paintDarts;

        public BlockPaintDarts(byte version) :
            base(BlockType.PaintDarts, version)
        {

        }

        /// <summary>
        /// Blocks built from data carry version 2, which OnRead reads without the trailing int
        /// list.
        /// </summary>
        public BlockPaintDarts(PaintDarts paintDarts) : base(BlockType.PaintDarts, 2)
        {
            this.paintDarts = paintDarts;
        }

        /// <summary>
        /// Any exception, including a failed count check or the end of the stream, is swallowed. A
        /// bad block therefore leaves paintDarts null or only partly filled, and the caller is not
        /// told.
        /// </summary>
        public override void OnRead(BinaryReader reader, bool stopOnError)
        {
            try
            {
                int head = 0;
                int num = reader.ReadInt32();
                // 999999 marks the headed layout; without it, the first int is already the point
                // count and head stays 0.
                if (num == 999999)
                {
                    head = reader.ReadInt32();
                    num = reader.ReadInt32();
                }
                //read layers
                if (head == 0)
                {
                    // Each point is seven floats, 28 bytes.
                    CheckCount(reader, num, 28);
                    paintDarts = new PaintDarts();
                    var plLayer = new PaintDartsLayer(num);
                    paintDarts.points = plLayer;

                    // The older layout has no height or density data, so both get empty layers
                    // rather than null.
                    paintDarts.height = new PaintDartsLayerData(0);
                    paintDarts.density = new PaintDartsLayerData(0);

                    for (int i = 0; i < num; i++)
                    {
                        plLayer.Vertices[i * 3] = reader.ReadSingle();
                        plLayer.Vertices[i * 3 + 1] = reader.ReadSingle();
                        plLayer.Vertices[i * 3 + 2] = reader.ReadSingle();
                        plLayer.Normals[i * 3] = reader.ReadSingle();
                        plLayer.Normals[i * 3 + 1] = reader.ReadSingle();
                        plLayer.Normals[i * 3 + 2] = reader.ReadSingle();
                        plLayer.Rays[i] = reader.ReadSingle();
                    }
                }
                else
                {
                    paintDarts = new PaintDarts();
                    CheckCount(reader, num, 28);
                    var plLayer = new PaintDartsLayer(num);
                    paintDarts.points = plLayer;

                    PaintDartsLayerData plDataLayer;

                    for (int i = 0; i < num; i++)
                    {
                        plLayer.Vertices[i * 3] = reader.ReadSingle();
                        plLayer.Vertices[i * 3 + 1] = reader.ReadSingle();
                        plLayer.Vertices[i * 3 + 2] = reader.ReadSingle();
                        plLayer.Normals[i * 3] = reader.ReadSingle();
                        plLayer.Normals[i * 3 + 1] = reader.ReadSingle();
                        plLayer.Normals[i * 3 + 2] = reader.ReadSingle();
                        plLayer.Rays[i] = reader.ReadSingle();
                    }

                    // The height count follows the points directly; each entry is eight floats, 32
                    // bytes.
                    num = reader.ReadInt32();
                    CheckCount(reader, num, 32);
                    plDataLayer = new PaintDartsLayerData(num);
                    paintDarts.height = plDataLayer;

                    for (int i = 0; i < num; i++)
                    {
                        plDataLayer.Vertices[i * 3] = reader.ReadSingle();
                        plDataLayer.Vertices[i * 3 + 1] = reader.ReadSingle();
                        plDataLayer.Vertices[i * 3 + 2] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3 + 1] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3 + 2] = reader.ReadSingle();
                        plDataLayer.Rays[i] = reader.ReadSingle();
                        plDataLayer.Data[i] = reader.ReadSingle();
                    }

                    // Density has the same layout as height.
                    num = reader.ReadInt32();
                    CheckCount(reader, num, 32);
                    plDataLayer = new PaintDartsLayerData(num);
                    paintDarts.density = plDataLayer;

                    for (int i = 0; i < num; i++)
                    {
                        plDataLayer.Vertices[i * 3] = reader.ReadSingle();
                        plDataLayer.Vertices[i * 3 + 1] = reader.ReadSingle();
                        plDataLayer.Vertices[i * 3 + 2] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3 + 1] = reader.ReadSingle();
                        plDataLayer.Normals[i * 3 + 2] = reader.ReadSingle();
                        plDataLayer.Rays[i] = reader.ReadSingle();
                        plDataLayer.Data[i] = reader.ReadSingle();
                    }
                }


                //lasers
                if (version == 3)
                {
                    // The laser ints are read only to move past them.
                    num = reader.ReadInt32();
                    for (int i = 0; i < num; i++)
                    {
                        reader.ReadInt32();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Rejects negative counts and counts whose items cannot fit in the rest of the stream;
        /// with 280 bytes left and 28-byte items, the limit is 10. Because the check runs before
        /// allocation, a corrupt count cannot create a huge array.
        /// </summary>
        private static void CheckCount(BinaryReader reader, int count, int itemSize)
        {
            long available = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || count > available / itemSize)
                throw new InvalidDataException("Invalid element count " + count);
        }

        /// <summary>
        /// Writes the marker and head value 1, then each layer in paintDarts.Layers as a count
        /// followed by per-point floats; data layers add their value after the ray. OnRead expects
        /// a points layer followed by exactly two data layers, so Layers must yield them in that
        /// order.
        /// </summary>
        protected override void OnWrite()
        {
            // aggiungi header
            writer.Write((UInt32)999999);
            // Any nonzero head selects the three-layer read path.
            writer.Write((UInt32)1);

            //write layers
            foreach (var layer in paintDarts.Layers)
            {
                writer.Write((UInt32)layer.Count);
                for (int i = 0; i < layer.Count; i++)
                {

                    writer.Write(layer.Vertices[i * 3]);
                    writer.Write(layer.Vertices[i * 3 + 1]);
                    writer.Write(layer.Vertices[i * 3 + 2]);
                    writer.Write(layer.Normals[i * 3]);
                    writer.Write(layer.Normals[i * 3 + 1]);
                    writer.Write(layer.Normals[i * 3 + 2]);
                    writer.Write(layer.Rays[i]);
                    // layerData
                    if (layer is PaintDartsLayerData layerData)
                        writer.Write(layerData.Data[i]);
                }
            }
        }
    }
}
