/*
 * Stores vertex coordinates as a 32-bit count and a flat float array, three floats per vertex, as
 * BlockLayer's index checks assume.
 */
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockVertex : O3dBlock
	{
		private float[] vertices;
		public float[] Vertices
		{
			get { return vertices; }
		}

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
			int count = (int)reader.ReadInt32();

			if (count < 0 || count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
				throw new System.Exception("Invalid vertices count: " + count);

			vertices = new float[count];

			for (int i = 0; i < count; ++i)
			{
				vertices[i] = reader.ReadSingle();

				// Any NaN or infinite coordinate aborts the read regardless of stopOnError; the
				// message gives the vertex number, so float index 7 reports vertex 2.
				if(float.IsNaN(vertices[i]) == true || float.IsInfinity(vertices[i]) == true)
				{
					throw new System.Exception("Vertex coordinate is not a number! Vertex nr: " + i/3);
				}
			}
		}

		protected override void OnWrite()
		{
			writer.Write((uint)vertices.Length);

			for (int i = 0; i < vertices.Length; ++i)
			{
				writer.Write(vertices[i]);
			}
		}
	}
}
