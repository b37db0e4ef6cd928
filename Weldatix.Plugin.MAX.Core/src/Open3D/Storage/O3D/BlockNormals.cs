/*
 * Holds a layer's per-vertex normals as a flat float array, written as a UInt32 count followed by
 * each float.
 */
using System;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockNormals : O3dBlock
	{
		#region Fields
		private float[] normals;
		#endregion

		public float[] Normals { get { return normals; } }


		public BlockNormals(byte version)
			: base(BlockType.Normals, version)
		{
		}

		public BlockNormals(float[] normals)
			: base(BlockType.Normals, 1)
		{
			this.normals = normals;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
		}

		protected override void OnWrite()
		{
			// The count is the number of floats, not of normals.
			writer.Write((UInt32)normals.Length);
			for (int i = 0; i < normals.Length; i++)
				writer.Write(normals[i]);
		}
	} // class BlockNormals
} // namespace
