/*
 * Stores texture face indices as a count followed by one ReadV/WriteV encoded value per entry.
 */
using System;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockTxtFaces : O3dBlock
	{
		private int[] txtFaces;
		public int[] TxtFaces
		{
			get { return txtFaces; }
		}


		public BlockTxtFaces(byte version)
			: base(BlockType.TextureFaces, version)
		{
		}

		public BlockTxtFaces(int[] txtFaces)
			: base(BlockType.TextureFaces, 1)
		{
			this.txtFaces = txtFaces;
		}


		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			int count = reader.ReadInt32();
			// A count larger than the bytes left in the whole stream is rejected before the array
			// is allocated.
			if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position)
				throw new InvalidDataException("Invalid texture faces count: " + count);
			txtFaces = new int[count];
			for (int i = 0; i < count; i++)
				txtFaces[i] = ReadV(reader);
		}

		protected override void OnWrite()
		{
			// Written as UInt32 and read back as Int32.
			writer.Write((UInt32)txtFaces.Length);
			for (int i = 0; i < txtFaces.Length; i++)
				WriteV(txtFaces[i]);
		}

	} // class BlockTxtFaces

} // namespace
