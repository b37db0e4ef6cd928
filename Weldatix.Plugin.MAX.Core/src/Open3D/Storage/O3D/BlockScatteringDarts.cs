/*
 * Serializes a ScatteringDarts set as a count followed by one fixed 32-byte record per dart:
 * position, normal, scale and set index.
 */
using System;



using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockScatteringDarts : O3dBlock
	{
		private ScatteringDarts scatteringDrafts;
		public ScatteringDarts ScatteringDrafts
		{
			get { return scatteringDrafts; }
		}

		#region Constructor
		public BlockScatteringDarts(byte version)
			: base(BlockType.ScatteringDarts, version)
		{
		}

		public BlockScatteringDarts(ScatteringDarts scattering)
			: base(BlockType.ScatteringDarts, 1)
		{
			this.scatteringDrafts = scattering;
		}
		#endregion

		#region OverrideMethod
		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			int Count = reader.ReadInt32();
			// Each record is 7 floats plus one int, 32 bytes, so the count is capped by the bytes
			// left in the whole stream divided by 32: with 320 bytes left at most 10 darts are
			// accepted.
			if (Count < 0 || Count > (reader.BaseStream.Length - reader.BaseStream.Position) / (7 * sizeof(float) + sizeof(int)))
				throw new InvalidDataException("Invalid scattering darts count: " + Count);
			this.scatteringDrafts = new ScatteringDarts(Count);
			for (int i = 0; i < Count; i++)
			{
				// Vertices and Normals are flat arrays with three floats per dart, so dart i
				// occupies slots i*3 to i*3+2, while Scales and SetIndices hold one entry per
				// dart.
				scatteringDrafts.Vertices[i * 3] = reader.ReadSingle();
				scatteringDrafts.Vertices[i * 3 + 1] = reader.ReadSingle();
				scatteringDrafts.Vertices[i * 3 + 2] = reader.ReadSingle();

				scatteringDrafts.Normals[i * 3] = reader.ReadSingle();
				scatteringDrafts.Normals[i * 3 + 1] = reader.ReadSingle();
				scatteringDrafts.Normals[i * 3 + 2] = reader.ReadSingle();

				scatteringDrafts.Scales[i] = reader.ReadSingle();
				scatteringDrafts.SetIndices[i] = reader.ReadInt32();
			}
		}

		protected override void OnWrite()
		{
			 // The count is written as UInt32 and read back as Int32; the record layout mirrors
			 // OnRead field for field.
			 writer.Write((UInt32)scatteringDrafts.Count);
			 for (int i = 0; i < scatteringDrafts.Count; i++)
			 {
				  writer.Write(scatteringDrafts.Vertices[i*3]);
				  writer.Write(scatteringDrafts.Vertices[i*3 + 1]);
				  writer.Write(scatteringDrafts.Vertices[i*3 + 2]);

				  writer.Write(scatteringDrafts.Normals[i*3]);
				  writer.Write(scatteringDrafts.Normals[i*3 + 1]);
				  writer.Write(scatteringDrafts.Normals[i*3 + 2]);

				  writer.Write(scatteringDrafts.Scales[i]);
				  writer.Write(scatteringDrafts.SetIndices[i]);
			 }
		}
		#endregion
	}
}
