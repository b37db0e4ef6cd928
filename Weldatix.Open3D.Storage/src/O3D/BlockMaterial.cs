/*
 * Stores a layer material as six floats: ambient red, green and blue, followed by diffuse red,
 * green and blue, read and written in the same order. The version is not consulted, so every
 * version uses this layout.
 */
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockMaterial : O3dBlock
	{
		private MaterialStorage mat;
		public MaterialStorage Material
		{
			get { return mat; }
		}

		/// <summary>
		/// Creates empty storage for OnRead to fill.
		/// </summary>
		public BlockMaterial(byte version)
			: base(BlockType.Material, version)
		{
			mat = new MaterialStorage();
		}

		public BlockMaterial(MaterialStorage mat)
			: base(BlockType.Material, 1)
		{
			this.mat = mat;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			mat.AmbientColor.red = reader.ReadSingle();
			mat.AmbientColor.green = reader.ReadSingle();
			mat.AmbientColor.blue = reader.ReadSingle();

			mat.DiffuseColor.red = reader.ReadSingle();
			mat.DiffuseColor.green = reader.ReadSingle();
			mat.DiffuseColor.blue = reader.ReadSingle();
		}

		protected override void OnWrite()
		{
			writer.Write(mat.AmbientColor.red);
			writer.Write(mat.AmbientColor.green);
			writer.Write(mat.AmbientColor.blue);

			writer.Write(mat.DiffuseColor.red);
			writer.Write(mat.DiffuseColor.green);
			writer.Write(mat.DiffuseColor.blue);
		}
	}
}
