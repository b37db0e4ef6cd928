/*
 * Saves and loads a volume: a format byte, an import scale, a set of named grids, then the native
 * volume bytes. Each grid has an integer bounding box, a value range, a 4x4 transform and a
 * level-of-detail flag. On read, some fields depend on the version: the scale and value range from
 * version 3 and the transform from version 2. OnWrite always writes the full version 3 layout,
 * which matches the version the data constructor sets.
 */
using System.IO;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.O3D
{
    /// <summary>
    /// Block for volume storage
    /// </summary>
    internal class BlockVolume : O3dBlock
    {
        public Volume Volume { get; private set; }

        public BlockVolume(byte version) :
            base(BlockType.Volume, version)
        {
        }

        public BlockVolume(Volume volume) : base(BlockType.Volume, 3)
        {
            Volume = volume;
        }

        public override void OnRead(BinaryReader reader, bool stopOnError)
        {
            // Each read builds a new Volume, so nothing from an earlier read carries over.
            Volume = new Volume();

            // Leggi il formato
            FormatType format = (FormatType)reader.ReadByte();

            if (version >= 3)
            {
                Volume.ImportScale = new Vector3(
                    reader.ReadSingle(),
                    reader.ReadSingle(),
                    reader.ReadSingle()
                    );
            }

            // Leggi le matrici
            Volume.Grids.Clear();
            int size = reader.ReadInt32();
            for (int i = 0; i < size; ++i)
            {
                GridData gd = new GridData();
                gd.Name = reader.ReadString();
                gd.BoundinBox.pMinX = reader.ReadInt32();
                gd.BoundinBox.pMinY = reader.ReadInt32();
                gd.BoundinBox.pMinZ = reader.ReadInt32();
                gd.BoundinBox.pMaxX = reader.ReadInt32();
                gd.BoundinBox.pMaxY = reader.ReadInt32();
                gd.BoundinBox.pMaxZ = reader.ReadInt32();

                if (version >= 3)
                {
                    gd.MinValue = reader.ReadSingle();
                    gd.MaxValue = reader.ReadSingle();
                }

                if (version >= 2)
                {
                    // Version 1 grids have no transform and keep the identity matrix.
                    Matrix4 mat = Matrix4.Identity;
                    for (int i2 = 0; i2 < 16; ++i2)
                        mat[i2] = reader.ReadSingle();
                    gd.Transform = mat;
                }

                // The flag is read, but no level-of-detail payload follows it, so nothing more is
                // consumed for the grid.
                bool lod = reader.ReadBoolean();
                if (lod)
                {

                }

                Volume.Grids.Add(gd.Name, gd);
            }

            // Controlla se ci sono dati nativi
            size = reader.ReadInt32();
            // A zero or negative size means no native data; a size larger than the rest of the
            // stream is rejected before allocation.
            if (size > 0)
            {
                if (size > reader.BaseStream.Length - reader.BaseStream.Position)
                    throw new InvalidDataException("Invalid volume data size " + size);
                byte[] data = new byte[size];
                for (int i = 0; i < size; ++i)
                    data[i] = reader.ReadByte();

                // Salva i dati nativi e trasformali in base al codec
                Volume.SetVolumeData(format, data);
            }
        }

        /// <summary>
        /// The format is always written as 1, whatever format was read.
        /// </summary>
        protected override void OnWrite()
        {
            // Scrivi il formato
            writer.Write((byte)1);

            // Scala di importazione
            writer.Write(Volume.ImportScale.x);
            writer.Write(Volume.ImportScale.y);
            writer.Write(Volume.ImportScale.z);

            // Scrivi le matrici
            writer.Write(Volume.Grids.Count);
            foreach (GridData gd in Volume.Grids.Values)
            {
                writer.Write(gd.Name);
                writer.Write(gd.BoundinBox.pMinX);
                writer.Write(gd.BoundinBox.pMinY);
                writer.Write(gd.BoundinBox.pMinZ);
                writer.Write(gd.BoundinBox.pMaxX);
                writer.Write(gd.BoundinBox.pMaxY);
                writer.Write(gd.BoundinBox.pMaxZ);
                writer.Write(gd.MinValue);
                writer.Write(gd.MaxValue);
                // All 16 transform values are written in index order, matching the loop that reads
                // them back.
                for (int i = 0; i < 16; ++i)
                    writer.Write(gd.Transform[i]);
                writer.Write(gd.HasLod);
                if (gd.HasLod)
                {

                }
            }


            // Controlla se ci sono dati nativi
            if (Volume.NativeData != null)
            {
                // Length prefix for the native data; null is written as 0, which OnRead treats as
                // no data.
                writer.Write(Volume.NativeData.Length);
                for (int i = 0; i < Volume.NativeData.Length; ++i)
                    writer.Write(Volume.NativeData[i]);
            }
            else
            {
                writer.Write(0);
            }
        }
    }
}
