/*
 * Writes meshes in the .o3d block layout that the reader's version 2 path loads. Output is an
 * eight-byte header of magic number and version 2, then one BlockLayer per written layer through
 * the same BinaryWriter.
 */
namespace Weldatix.Open3D.Storage.O3D
{
    using System.IO;
    using Weldatix.Open3D.Storage;
    using Weldatix.Open3D.Storage.O3D;

    public class O3dWriter : ObjectWriter
    {
        const uint magicNumber = 0x6666;
        const uint versionNumber = 2;

        public override ObjectFormat[] OutputFormats
        {
            get { return new ObjectFormat[] { new ObjectFormat("Matador", ".o3d") }; }
        }

        /// <summary>
        /// Writes only the first layer whose Id equals layerId and returns true. The header is
        /// written before the search, so when nothing matches the stream holds just those eight
        /// bytes and the method returns false.
        /// </summary>
        protected override bool Save(ObjectMesh obj, Stream stream, ObjectFormat format, int layerId)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(magicNumber);
            writer.Write(versionNumber);

            foreach (ObjectLayer layer in obj.Layers)
            {
                if (layer.Id == layerId)
                {
                    BlockLayer block = new BlockLayer(layer);
                    block.Write(writer);
                    return true;
                }
            }

            return false;
        }

        protected override void Save(ObjectMesh obj, Stream stream, ObjectFormat format)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(magicNumber);
            writer.Write(versionNumber);

            foreach (ObjectLayer layer in obj.Layers)
            {
                BlockLayer block = new BlockLayer(layer);
                block.Write(writer);
            }
        }
    }
}
