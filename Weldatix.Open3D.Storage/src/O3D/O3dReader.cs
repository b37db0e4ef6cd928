/*
 * Loads layered meshes from the binary .o3d format. LoadLayers checks an eight-byte header holding
 * a magic number and a version. It then passes the reader to ReadVersion1 for the flat per-layer
 * layout or to ReadVersion2 for the block stream, and collects ObjectLayer instances in one list.
 * CheckCount guards each count read in version 1 before its array is allocated. GetGeometryHash
 * opens a file by path, repeats the header check and computes a SHA-1 digest from the bytes after
 * the header; like LoadLayers, it stores the header version in the field that Version returns.
 */
namespace Weldatix.Open3D.Storage.O3D
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using Weldatix.IO;
    using Weldatix.Open3D.MathLib;
    using Weldatix.Open3D.Storage;

    public class O3dReader : ObjectReader
    {
        const uint magicNumber = 0x6666;
        const uint versionNumber = 2;

        /// <summary>
        /// Set from the header before any layer is read, so it keeps the version of the last file
        /// opened even when parsing later throws.
        /// </summary>
        int version;
        public override int Version { get { return version; } }

        public override ObjectFormat[] InputFormats
        {
            get { return new ObjectFormat[] { new ObjectFormat("Synolin", ".o3d") }; }
        }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get { return LoadOptionsAssemblyMode.Layers_Pure; }
        }

        protected override ObjectLayer[] LoadLayers(Stream _reader,
            ObjectFormat objectFormat, bool normalizeLayerNames,
            TextDecodingMode textDecodeName, bool stopOnError)
        {
            BinaryReader reader = new BinaryReader(_reader);

            ArrayList layers = new System.Collections.ArrayList();

            // Both header fields are 32-bit values read little-endian by BinaryReader; on a
            // mismatch no layer is read.
            uint _mn = reader.ReadUInt32();
            if (_mn != magicNumber)
                throw new Exception("File is not in 'Open3d' Format");
            version = (Int32)reader.ReadUInt32();

            if (version == 1)
                ReadVersion1(layers, reader, normalizeLayerNames);
            else if (version == 2)
                ReadVersion2(layers, reader, normalizeLayerNames, stopOnError);
            else
                throw new Exception("File have bad version");

            return (ObjectLayer[])layers.ToArray(typeof(ObjectLayer));
        }

        /// <summary>
        /// A version 1 layer is stored inline: a length-prefixed name, twelve transform floats,
        /// ambient then diffuse RGB, a vertex count with three floats per vertex, then a face count
        /// with three indices per face.
        /// </summary>
        private void ReadVersion1(ArrayList layers, BinaryReader reader, bool normalizeLayerNames)
        {
            string name;
            UInt32 layerCount = reader.ReadUInt32();
            for (int i = 0; i < layerCount; i++)
            {
                name = reader.ReadString();

                // Only three values of each of the four rows are read; the fourth column keeps the
                // value Matrix4 starts with.
                Matrix4 m = new Matrix4();
                m.m00 = reader.ReadSingle(); m.m01 = reader.ReadSingle(); m.m02 = reader.ReadSingle();

                m.m10 = reader.ReadSingle(); m.m11 = reader.ReadSingle(); m.m12 = reader.ReadSingle();

                m.m20 = reader.ReadSingle(); m.m21 = reader.ReadSingle(); m.m22 = reader.ReadSingle();

                m.m30 = reader.ReadSingle(); m.m31 = reader.ReadSingle(); m.m32 = reader.ReadSingle();

                MaterialStorage mat = new MaterialStorage();
                mat.AmbientColor.red = reader.ReadSingle();
                mat.AmbientColor.green = reader.ReadSingle();
                mat.AmbientColor.blue = reader.ReadSingle();

                mat.DiffuseColor.red = reader.ReadSingle();
                mat.DiffuseColor.green = reader.ReadSingle();
                mat.DiffuseColor.blue = reader.ReadSingle();
                // The layout stores no material name, so one is built from the layer position: the
                // third layer gets Material_2.
                mat.Name = "Material_" + i;

                UInt32 vertexCount = reader.ReadUInt32();
                // Each vertex takes 12 bytes, and the check runs before vertexCount * 3 floats are
                // allocated.
                CheckCount(reader, vertexCount, 3 * sizeof(float));
                float[] vertices = new float[vertexCount * 3];

                for (int v = 0, cV = 0; v < vertexCount; v++, cV += 3)
                {
                    vertices[cV] = reader.ReadSingle();
                    vertices[cV + 1] = reader.ReadSingle();
                    vertices[cV + 2] = reader.ReadSingle();
                }

                UInt32 faceCount = reader.ReadUInt32();
                // The index width depends on the vertex count: below 65535 vertices a face has
                // three 16-bit indices (6 bytes), otherwise three 32-bit ones (12 bytes). The same
                // test picks the loop below, so the checked size matches the read size.
                CheckCount(reader, faceCount, vertexCount < 65535 ? 3 * sizeof(UInt16) : 3 * sizeof(UInt32));
                int[] faces = new int[faceCount * 3];
                int cF = 0;
                if (vertexCount < 65535)
                {
                    for (int f = 0; f < faceCount; f++)
                    {
                        faces[cF++] = reader.ReadUInt16();
                        faces[cF++] = reader.ReadUInt16();
                        faces[cF++] = reader.ReadUInt16();
                    }
                }
                else
                {
                    for (int f = 0; f < faceCount; f++)
                    {
                        faces[cF++] = (int)reader.ReadUInt32();
                        faces[cF++] = (int)reader.ReadUInt32();
                        faces[cF++] = (int)reader.ReadUInt32();
                    }
                }

                ObjectLayer layer = new ObjectLayer();
                layer.Name = GetLayerName(name, normalizeLayerNames);
                layer.Vertices = vertices;
                layer.Faces = faces;
                layer.Material = mat;
                layer.Transform = m;
                layer.BuildBound();
                layers.Add(layer);
            }
        }

        /// <summary>
        /// Rejects a count whose byte total would overflow int. When the stream can seek, it also
        /// rejects a total larger than the bytes left: 1000 vertices at 12 bytes need 12000, so
        /// with 8000 left it throws before allocating.
        /// </summary>
        private static void CheckCount(BinaryReader reader, uint count, int itemSize)
        {
            if (count > (uint)(int.MaxValue / itemSize))
                throw new Exception("File have bad element count");
            Stream s = reader.BaseStream;
            if (s.CanSeek && (long)count * itemSize > s.Length - s.Position)
                throw new Exception("File have bad element count");
        }

        private void ReadVersion2(ArrayList layers, BinaryReader reader, bool normalizeLayerNames, bool stopOnError)
        {
            O3dBlock o3dBlock = null;
            do
            {
                // A null block ends the layers, and each other block is cast to BlockLayer, so any
                // other block type throws InvalidCastException.
                o3dBlock = O3dBlock.Read(reader, true, stopOnError);
                if (o3dBlock != null)
                    layers.Add(((BlockLayer)o3dBlock).ObjectLayer);

            } while (o3dBlock != null);
        }

        /// <summary>
        /// Only version 2 files are hashed; a version 1 header throws after it is read.
        /// </summary>
        public byte[] GetGeometryHash(string filePath)
        {
            FileStream fs = null;
            BinaryReader reader = null;

            try
            {
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                fs = FileSync.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(fs);

                UInt32 _mn = reader.ReadUInt32();
                if (_mn != magicNumber)
                    throw new Exception("File is not in 'Open3d' Format");
                version = (Int32)reader.ReadUInt32();

                if (version == 2)
                {
                    // Sized to the whole file, which is eight bytes more than the body left after
                    // the header.
                    byte[] content = new byte[new FileInfo(filePath).Length];
                    byte[] buffer = new byte[32 * 1024];
                    int read = 0;
                    int count = 0;

                    // Reads 32 KB chunks until Read returns zero; count is the number of body
                    // bytes copied into content.
                    do
                    {
                        read = reader.Read(buffer, 0, buffer.Length);
                        if (read != 0)
                        {
                            Array.Copy(buffer, 0, content, count, read);
                            count += read;
                        }
                    }
                    while (read != 0);

                    return sha1.ComputeHash(content, 8, count);
                }
                else
                {
                    throw new Exception("Cannot conpute feometry hashon old O3D format");
                }
            }
            finally
            {
                // Runs on success and on any throw: the reader closes first, then the path and
                // stream go to FileSync.Close.
                if (reader != null)
                    reader.Close();
                FileSync.Close(filePath, fs);
            }
        }
    }
}
