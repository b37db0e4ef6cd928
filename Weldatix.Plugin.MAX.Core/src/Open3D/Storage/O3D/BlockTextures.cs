/*
 * Stores texture coordinates as a byte giving coordinates per vertex, then a count and that many
 * floats.
 */
using System;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockTextures : O3dBlock
	{
		private byte txtPerVertex;
		public byte TxtPerVertex { get { return txtPerVertex; } }

		private float[] txt;
		public float[] Txt { get { return txt; } }


		public BlockTextures(byte version)
			: base(BlockType.Textures, version)
		{
		}

		public BlockTextures(byte txtPerVertex, float[] txt)
			: base(BlockType.Textures, 1)
		{
			this.txt = txt;
			this.txtPerVertex = txtPerVertex;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			txtPerVertex = reader.ReadByte();
			int count = reader.ReadInt32();
			// The float count is rejected if it exceeds the bytes left in the whole stream divided
			// by four, before the array is allocated.
			if (count < 0 || count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
				throw new InvalidDataException("Invalid texture coordinates count: " + count);
			txt = new float[count];
			for (int i = 0; i < count; i++)
			{
				txt[i] = reader.ReadSingle();
			}
		}

		protected override void OnWrite()
		{
			// txtPerVertex is written as its single byte, matching ReadByte in OnRead.
			writer.Write(txtPerVertex);
			writer.Write((UInt32)txt.Length);
			for (int i = 0; i < txt.Length; i++)
				writer.Write(txt[i]);
		}

	} // class BlockTextures

} // namespace
