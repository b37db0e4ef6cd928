/*
 * Stores vertex positions as a flat float array, three floats per vertex, written as a count and
 * the floats.
 */
using System;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockVertex : O3dBlock
	{
		#region Fields
		private float[] vertices;
		#endregion

		public float[] Vertices { get { return vertices; } }


		public BlockVertex(byte version)
			: base(BlockType.Vertices, version)
		{
		}


		public BlockVertex(float[] vertices)
			: base(BlockType.Vertices, 1)
		{
			this.vertices = vertices;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			int count = reader.ReadInt32();
			// The float count is capped by the bytes left in the stream divided by four.
			if (count < 0 || count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
				throw new InvalidDataException("Invalid vertices count: " + count);
			vertices = new float[count];
			for (int i = 0; i < count; i++)
			{
				vertices[i] = reader.ReadSingle();

				// Any NaN or infinite coordinate aborts the read; the message reports the vertex,
				// so float 7 is reported as vertex 2.
				if (float.IsNaN(vertices[i]) || float.IsInfinity(vertices[i]))
					throw new Exception("Vertex coordinate is not a number! Vertex nr: " + i / 3);
			}
		}

		protected override void OnWrite()
		{
			writer.Write((UInt32)vertices.Length);
			for (int i = 0; i < vertices.Length; i++)
				writer.Write(vertices[i]);
		}
	} // class BlockVertex
} // namespace
