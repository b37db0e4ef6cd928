/*
 * Stores a flat float array of normals, prefixed by its length as a 32-bit count; OnRead and
 * OnWrite use the same layout for every version.
 */
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockNormals : O3dBlock
	{
		private float[] normals;
		public float[] Normals
		{
			get { return normals; }
		}

		public BlockNormals(byte version)
			: base(BlockType.Normals, version)
		{

		}

		public BlockNormals(float[] vertices)
			: base(BlockType.Normals, 1)
		{
			this.normals = vertices;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			int count = reader.ReadInt32();

			// The count may not exceed the floats left in the stream; for example, 40 remaining
			// bytes allow at most 10. A corrupt count therefore fails before a large allocation.
			if (count < 0 || count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
				throw new System.Exception("Invalid normals count: " + count);

			normals = new float[count];

			for (int i = 0; i < count; ++i)
			{
				normals[i] = reader.ReadSingle();
			}
		}

		protected override void OnWrite()
		{
			writer.Write((uint)normals.Length);

			for (int i = 0; i < normals.Length; ++i)
			{
				writer.Write(normals[i]);
			}
		}
	}
}
