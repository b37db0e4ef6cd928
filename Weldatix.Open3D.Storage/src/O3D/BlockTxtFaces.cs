/*
 * Stores texture face indices as a 32-bit count followed by each value, passed through the base
 * class's ReadV and WriteV helpers.
 */
using System.IO;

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
			int len = (int) reader.ReadInt32();

			// The count is compared with the bytes left, not with bytes divided by a value size,
			// which rejects negative or impossibly large counts before allocating.
			if (len < 0 || len > reader.BaseStream.Length - reader.BaseStream.Position)
				throw new System.Exception("Invalid texture faces count: " + len);

			txtFaces = new int[len];

			for (int i = 0; i < len; ++i)
			{
				txtFaces[i] = ReadV(reader);
			}
		}

		protected override void OnWrite()
		{
			writer.Write((uint)txtFaces.Length);

			for (int i = 0; i < txtFaces.Length; ++i)
			{
				WriteV(txtFaces[i]);
			}
		}
	}
}
