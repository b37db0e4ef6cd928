/*
 * Stores texture coordinates as a byte giving how many values each vertex uses, then a 32-bit
 * value count, then the flat float array.
 */
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockTextures : O3dBlock
	{
		private byte txtPerVertex;
		public byte TxtPerVertex
		{
			get { return txtPerVertex; }
		}


		private float[] txt;
		public float[] Txt
		{
			get { return txt; }
		}

		public BlockTextures(byte version)
			: base(BlockType.Textures, version)
		{
		}

		/// <summary>
		/// Used when writing; BlockLayer passes its per-vertex count narrowed to a byte.
		/// </summary>
		public BlockTextures(byte txtPerVertex, float[] txt)
			: base(BlockType.Textures, 1)
		{
			this.txt = txt;
			this.txtPerVertex = txtPerVertex;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			txtPerVertex = reader.ReadByte();

			int count = (int)reader.ReadInt32();

			// The count is checked against the floats left in the stream before allocating; the
			// per-vertex byte is not compared with the count.
			if (count < 0 || count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
				throw new System.Exception("Invalid texture coordinates count: " + count);

			txt = new float[count];

			for (int i = 0; i < count; ++i)
			{
				txt[i] = reader.ReadSingle();
			}
		}

		protected override void OnWrite()
		{
			writer.Write(txtPerVertex);
			writer.Write((uint)txt.Length);

			for (int i = 0; i < txt.Length; ++i)
			{
				writer.Write(txt[i]);
			}
		}
	}
}
