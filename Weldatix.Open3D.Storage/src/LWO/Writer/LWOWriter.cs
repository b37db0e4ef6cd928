/*
 * Serializes an ObjectMesh as a LightWave LWO2 object. Save first builds a tree of ChunkNode
 * objects under a FORM chunk, and the recursive Write then walks that tree depth first, emitting
 * each node's ID, big-endian length, payload and children. The tree holds a TAGS chunk naming
 * every layer. For each layer it then holds a LAYR header, PNTS points, POLS triangles, PTAG
 * surface tags and, when texture coordinates exist, a VMAD UV map. One SURF chunk per layer comes
 * last. Tag strings, PTAG tag numbers and SURF names all follow the same layer order, which ties
 * each layer's polygons to its surface.
 */
using System;

using System.Text;
using System.IO;
using System.Collections;
using Weldatix.Open3D.Storage;


namespace Weldatix.Open3D.Storage.LWO.Writer
{
    public class LWOWriter : ObjectWriter
    {
        /// <summary>
        /// Set at the start of Save; every Write overload writes through it, so they only work
        /// during a Save call.
        /// </summary>
        BinaryWriter writer;

        #region IModelExporter Members

        /// <summary>
        /// supported output formats
        /// </summary>
        public override ObjectFormat[] OutputFormats
        {
            get
            {                
                return new ObjectFormat[]{
                    new ObjectFormat("Lightwave", ".lwo")
                };
            }
        }
        #endregion

        /// <summary>
        /// Reverses byte order in place for elcount consecutive elements of elsize bytes, turning
        /// BitConverter's host-order bytes into the big-endian order LWO uses. For size 2 it swaps
        /// each pair. Otherwise it mirrors each element; for a 4-byte element the mirror loop
        /// leaves i two bytes in, so adding elsize &gt;&gt; 1 = 2 lands on the next element's
        /// start.
        /// </summary>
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
        /// Returns the bytes a node will occupy, including its own header and all descendants. A
        /// subchunk header is 6 bytes (4-byte ID, 2-byte length) and a chunk header is 8 (4-byte
        /// ID, 4-byte length). Example: a chunk with 4 payload bytes holding a subchunk with 12
        /// gives 12 + 18 = 30.
        /// </summary>
        private int SubLen(ChunkNode node)
        {

            if (node.Childs.Count == 0)
            {
                if (node.Count > 0)
                    return node.Count + (node.SubChunk ? 6 : 8);
                else
                    return node.SubChunk ? 6 : 8;

            }
            else
            {
                int res;
                if (node.Count > 0)
                    res = node.Count + (node.SubChunk ? 6 : 8);
                else
                    res = node.SubChunk ? 6 : 8;
                foreach (ChunkNode child in node.Childs)
                {
                    res += SubLen(child);
                }
                return res;
            }
        }
        /// <summary>
        /// The length field is SubLen minus this node's own header, so it counts the payload plus
        /// the full size of every child. With the example above, the chunk writes 30 - 8 = 22.
        /// </summary>
        private void Write(ChunkNode node)
        {
            int dim = SubLen(node);
            if (node.SubChunk)
                dim -= 6;
            else
                dim -= 8;
            Write((uint)node.ID);
            if (node.SubChunk)
                Write((ushort)dim);
            else
                Write((uint)dim);
            if (node.Count > 0)
            {
                // A node with an attached memory stream, as WriteUV produces, is written whole
                // from it; otherwise the first node.Count bytes of the ByteArray buffer are
                // written.
                if (node.memoryStream != null)
                    writer.Write(node.memoryStream.ToArray(), 0, (int)node.memoryStream.Length);
                else
                    writer.Write(node.bufferArray.buffer, 0, node.Count);

            }
            foreach (ChunkNode child in node.Childs)
            {
                Write(child);
            }
        }
        /// <summary>
        /// Writes big-endian on a little-endian host by reversing BitConverter's bytes; the
        /// WriteDirect overloads keep BinaryWriter's little-endian order instead.
        /// </summary>
        private void Write(uint i)
        {
            byte[] id = BitConverter.GetBytes(i);
            revbytes(id, 4, 1);
            writer.Write(id);
        }
        private void Write(ushort i)
        {
            byte[] id = BitConverter.GetBytes(i);
            revbytes(id, 2, 1);
            writer.Write(id);
        }
        private void WriteDirect(uint i)
        {
            writer.Write(i);
        }
        private void WriteDirect(ushort i)
        {
            writer.Write(i);
        }

        /// <summary>
        /// Reads vertices three floats at a time and stores each as x, z, y, swapping the second
        /// and third axes.
        /// </summary>
        private ChunkNode WritePnts(float[] polyList)
        {
            ChunkNode pnts = new ChunkNode(LWOObjectChunkID.ID_PNTS, false);
            for (int i = 0; i < polyList.Length; i += 3)
            {
                pnts.WriteSingle(polyList[i + 0]);
                pnts.WriteSingle(polyList[i + 2]);
                pnts.WriteSingle(polyList[i + 1]);
            }
            return pnts;
        }
        /// <summary>
        /// Every polygon is a triangle: a vertex count of 3 and three point indices. The axis swap
        /// in WritePnts is a mirror, which reverses triangle orientation, so writing corners 0, 2,
        /// 1 restores the original facing. The initial buffer size counts the 4-byte type tag plus
        /// 8 bytes per triangle.
        /// </summary>
        private ChunkNode WriteTriPols(int[] faces)
        {
            int facesInChunk = faces.Length / 3;
            ByteArray b = new ByteArray(4 + (facesInChunk) * 8);
            ChunkNode res = new ChunkNode(LWOObjectChunkID.ID_POLS, false);
            b.WriteUInt32Full(0x46414345u); // "FACE"
            for (int i = 0; i < faces.Length; i += 3)
            {
                b.WriteUInt16((ushort)3);
                b.WriteVariableInt(faces[i + 0]);
                b.WriteVariableInt(faces[i + 2]);
                b.WriteVariableInt(faces[i + 1]);
            }
            res.bufferArray = b;
            return res;
        }
        /// <summary>
        /// Pairs each triangle's index within this layer (0, 1, 2, ...) with tagID. Save passes the
        /// layer's position, which is also where the layer's name sits in the TAGS list.
        /// </summary>
        private ChunkNode WritePTag(int[] faces, ushort tagID)
        {
            int facesInChunk = faces.Length / 3;
            ByteArray b = new ByteArray(4 + (facesInChunk) * 4);
            ChunkNode res = new ChunkNode(LWOObjectChunkID.ID_PTAG, false);
            b.WriteUInt32Full(0x53555246u); // "SURF"
            int faceID;
            for (int i = 0; i < faces.Length / 3; i++)
            {
                faceID = i;
                b.WriteVariableInt(faceID);
                b.WriteUInt16((UInt16)tagID);
            }
            res.bufferArray = b;
            return res;
        }
        /// <summary>
        /// Holds the layer name, an empty source name, and a COLR subchunk with the diffuse red,
        /// green and blue, followed by a zero written as a variable-length unsigned value.
        /// </summary>
        private ChunkNode WriteSurface(ObjectLayer layer)
        {
            ChunkNode res = new ChunkNode(LWOObjectChunkID.ID_SURF, false);
            res.WriteString(layer.Name);
            res.WriteString("");
            ChunkNode col = new ChunkNode(LWOObjectChunkID.ID_COLR, true);
            col.WriteSingle(layer.Material.DiffuseColor.red);
            col.WriteSingle(layer.Material.DiffuseColor.green);
            col.WriteSingle(layer.Material.DiffuseColor.blue);
            col.WriteVariableUInt(0);
            res.Childs.Add(col);

            return res;

        }
        /// <summary>
        /// Writes one entry per face corner: point index, triangle index i / 3, then u and negated
        /// v. uv is read as two floats per corner, so it needs faces.Length * 2 values; corner i =
        /// 4, for example, uses triangle 1 and uv[8], uv[9].
        /// </summary>
        private ChunkNode WriteUV(string layerName, int[] faces, float[] uv)
        {
            LWMemoryStream b = new LWMemoryStream();
            int facesInChunk = faces.Length / 3;
            ChunkNode res = new ChunkNode(LWOObjectChunkID.ID_VMAD, false);
            b.WriteUInt32Full(0x54585556u); // "TXUV"
            b.WriteUInt16(2);
            b.WriteString(layerName);
            int faceID;
            for (int i = 0; i < faces.Length; i++)
            {


                b.WriteVariableInt(faces[i]);
                faceID = i / 3;
                b.WriteVariableInt(faceID);

                b.WriteSingle(uv[i * 2 + 0]);
                b.WriteSingle(-uv[i * 2 + 1]);

            }
            res.memoryStream = b;
            return res;
        }
        private int IndexOf(ObjectLayerCollection coll, string name)
        {
            return coll.IndexOf(name);
        }
        /// <summary>
        /// The whole tree is built in memory before anything is written, because every length field
        /// depends on SubLen of a finished subtree.
        /// </summary>
        protected override void Save(ObjectMesh obj, Stream stream, ObjectFormat format)
        {
            writer = new BinaryWriter(stream);


            // Create FORM Chunk
            ChunkNode form = new ChunkNode(LWOObjectChunkID.ID_FORM, false);
             form.WriteUInt32Full(0x4C574F32u); // "LWO2"

			// Create TAGS subnode
			ChunkNode tagNode = new ChunkNode(LWOObjectChunkID.ID_TAGS, false);
			ArrayList srfNames = new ArrayList();


			foreach (ObjectLayer layer in obj.Layers)
			{

				srfNames.Add(layer.Name);
				tagNode.WriteString(layer.Name);
			}


			form.Childs.Add(tagNode);
			



            ChunkNode res;

            // Numbers the layers for LAYR. Through the post-increment into srfID, it also gives
            // each layer's PTAG the index its name has in TAGS.
            ushort i = 0;
            foreach (ObjectLayer layer in obj.Layers)
            {
                res = new ChunkNode(LWOObjectChunkID.ID_LAYR, false);
                res.WriteUInt16((ushort)i);
                res.WriteUInt16(0); // flags
                res.WriteSingle(0); // pivot x
                res.WriteSingle(0); // pivot y
                res.WriteSingle(0); // pivot z
                res.WriteString(layer.Name); // NAME OF LAYER
                res.WriteInt16(-1); // PARENT
                form.Childs.Add(res);

                res = WritePnts(layer.Vertices);
                form.Childs.Add(res);
                res = WriteTriPols(layer.Faces);
                form.Childs.Add(res);
                ushort srfID = i++;
                res = WritePTag(layer.Faces, srfID);
                form.Childs.Add(res);
                // A UV map is added only when the layer has texture coordinates.
                if (layer.Textures != null)
                {

                    res = WriteUV(layer.Name, layer.Faces, layer.Textures);
                    form.Childs.Add(res);

                }

            }
		

            // Surfaces follow all layer data in the same order as TAGS, so their names match the
            // tags that the PTAG indices point to.
            foreach (ObjectLayer layer in obj.Layers)
            {
                res = WriteSurface(layer);

                form.Childs.Add(res);

            }

            Write(form);


        }

    }


}
