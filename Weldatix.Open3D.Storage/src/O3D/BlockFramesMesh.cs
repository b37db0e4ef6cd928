/*
 * Stores a frame-animated mesh as one block: a type byte, a start and end time, walk speed and
 * rotation, a transform, then each frame with its index, time and layers. When writing, each layer
 * becomes nested vertex, normal, texture and face blocks through their own Write. When reading,
 * nested blocks are pulled back with Read and their arrays are copied into FrameLayer objects.
 * OnRead replaces mesh with a new instance, so a mesh given to the constructor is not used for
 * reading.
 */
using System.IO;
using Weldatix.Open3D.Storage.Frames;

namespace Weldatix.Open3D.Storage.O3D
{
    public class BlockFramesMesh : O3dBlock
    {
        public O3dFramesMesh mesh;

        /// <summary>
        /// Version 1 matches OnWrite, which always emits the walk fields.
        /// </summary>
        public BlockFramesMesh(O3dFramesMesh mesh) : base(BlockType.FrameStream, 1)
        {
            this.mesh = mesh;
        }

        public BlockFramesMesh(byte version) : base(BlockType.FrameStream, version)
        {

        }

        public override void OnRead(BinaryReader reader, bool stopOnError)
        {
            mesh = new O3dFramesMesh();
            // The type byte is consumed to keep the stream aligned but is not stored; OnWrite
            // always writes 0 here.
            int type = reader.ReadByte();
            mesh.StartTime = reader.ReadSingle();
            mesh.EndTime = reader.ReadSingle();
            // Walk fields exist only from version 1; a version 0 block goes straight to the
            // matrix.
            if (version >= 1)
            {
                mesh.WalkSpeed = reader.ReadSingle();
                mesh.WalkRot = new MathLib.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            // The matrix is read row by row, m00 to m33, in the order OnWrite writes it.
            MathLib.Matrix4 trx = new MathLib.Matrix4();
            trx.m00 = reader.ReadSingle();
            trx.m01 = reader.ReadSingle();
            trx.m02 = reader.ReadSingle();
            trx.m03 = reader.ReadSingle();

            trx.m10 = reader.ReadSingle();
            trx.m11 = reader.ReadSingle();
            trx.m12 = reader.ReadSingle();
            trx.m13 = reader.ReadSingle();

            trx.m20 = reader.ReadSingle();
            trx.m21 = reader.ReadSingle();
            trx.m22 = reader.ReadSingle();
            trx.m23 = reader.ReadSingle();

            trx.m30 = reader.ReadSingle();
            trx.m31 = reader.ReadSingle();
            trx.m32 = reader.ReadSingle();
            trx.m33 = reader.ReadSingle();
            mesh.Transform = trx;
            var frameCount = reader.ReadInt32();
            // Clearing first means the list holds only the frames from this block.
            mesh.Frames.Clear();
            for (int i = 0; i < frameCount; i++)
            {

                var frame = new O3dFramesMesh.Frame();
                frame.frameIdx = reader.ReadInt32();
                frame.time = reader.ReadSingle();
                mesh.Frames.Add(frame);
                var layerCount = reader.ReadInt32();
                // Nested blocks are read in a fixed sequence, and only the vertex, normal, texture
                // and face blocks are kept. A cast throws InvalidCastException if a block of
                // another type sits at one of those positions.
                for (int j = 0; j < layerCount; j++)
                {
                    var blockVertices = (BlockVertex)Read(reader, true, stopOnError);
                    var blockFacesx = Read(reader, true, stopOnError);

                    var blockNormals = (BlockNormals)Read(reader, true, stopOnError);
                    Read(reader, true, stopOnError);
                    var blockUVMapping = (BlockTextures)Read(reader, true, stopOnError);
                    Read(reader, true, stopOnError);
                    var faces = (BlockFaces)Read(reader, true, stopOnError);
                    Read(reader, true, stopOnError);
                    O3dFramesMesh.FrameLayer layer = new O3dFramesMesh.FrameLayer();
                    layer.vertices = blockVertices.Vertices;
                    layer.normals = blockNormals.Normals;
                    layer.textures = blockUVMapping.Txt;
                    layer.tris = faces.Faces;

                    frame.Layers.Add(layer);

                }

            }
        }

        protected override void OnWrite()
        {

            // Type byte, always 0; OnRead reads it and discards it.
            writer.Write((byte)0);
            writer.Write(mesh.StartTime);
            writer.Write(mesh.EndTime);
            writer.Write(mesh.WalkSpeed);
            writer.Write(mesh.WalkRot.x);
            writer.Write(mesh.WalkRot.y);
            writer.Write(mesh.WalkRot.z);

            writer.Write(mesh.Transform.m00);
            writer.Write(mesh.Transform.m01);
            writer.Write(mesh.Transform.m02);
            writer.Write(mesh.Transform.m03);

            writer.Write(mesh.Transform.m10);
            writer.Write(mesh.Transform.m11);
            writer.Write(mesh.Transform.m12);
            writer.Write(mesh.Transform.m13);

            writer.Write(mesh.Transform.m20);
            writer.Write(mesh.Transform.m21);
            writer.Write(mesh.Transform.m22);
            writer.Write(mesh.Transform.m23);

            writer.Write(mesh.Transform.m30);
            writer.Write(mesh.Transform.m31);
            writer.Write(mesh.Transform.m32);
            writer.Write(mesh.Transform.m33);
            // The frame count comes before the frames. Each frame writes its index, time and layer
            // count before its layers, which is the order the read loop expects.
            writer.Write(mesh.Frames.Count);
            for (int i = 0; i < mesh.Frames.Count; i++)
            {
                var frame = mesh.Frames[i];
                writer.Write(frame.frameIdx);
                writer.Write(frame.time);
                var layers = frame.Layers;
                writer.Write(layers.Count);
                for (int j = 0; j < layers.Count; j++)
                {
                    var layer = layers[j];
                    new BlockVertex(layer.vertices).Write(writer);
                    new BlockNormals(layer.normals).Write(writer);
                    new BlockTextures(1, layer.textures).Write(writer);
                    new BlockFaces(layer.tris).Write(writer);
                }

            }


        }


    }
}
