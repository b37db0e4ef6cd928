/*
 * Serializes a ScatteringDarts set as a count followed by one fixed 32-byte record per dart:
 * position x, y, z, normal x, y, z, a scale and an integer set index. Positions and normals sit in
 * flat arrays with three floats per dart; scales and set indices have one entry per dart.
 */
using Weldatix.Open3D.MathLib;
using System;
using System.IO;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockScatteringDarts : O3dBlock
	{
		private ScatteringDarts scatteringDrafts;
		public ScatteringDarts ScatteringDrafts
		{
			get { return scatteringDrafts; }
		}

		public BlockScatteringDarts(byte version)
			: base(BlockType.ScatteringDarts, version)
		{
		}

		public BlockScatteringDarts(ScatteringDarts scattering)
			: base(BlockType.ScatteringDarts, 1)
		{
			scatteringDrafts = scattering;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			int numDrafts = (int)reader.ReadInt32();

			// Each record is seven floats plus one int, 32 bytes, so 320 remaining bytes allow at
			// most 10 darts; a larger or negative count throws before allocating.
			if (numDrafts < 0 || numDrafts > (reader.BaseStream.Length - reader.BaseStream.Position) / (7 * sizeof(float) + sizeof(int)))
				throw new System.Exception("Invalid scattering darts count: " + numDrafts);

			scatteringDrafts = new ScatteringDarts(numDrafts);

			for (int i = 0; i < numDrafts; ++i)
			{
				scatteringDrafts.Vertices[i * 3] = reader.ReadSingle();
				scatteringDrafts.Vertices[i * 3 + 1] = reader.ReadSingle();
				scatteringDrafts.Vertices[i * 3 + 2] = reader.ReadSingle();

				scatteringDrafts.Normals[i * 3] = reader.ReadSingle();
				scatteringDrafts.Normals[i * 3 + 1] = reader.ReadSingle();
				scatteringDrafts.Normals[i * 3 + 2] = reader.ReadSingle();

				scatteringDrafts.Scales[i] = reader.ReadSingle();

				scatteringDrafts.SetIndices[i] = (int)reader.ReadInt32();
			}
		}

		protected override void OnWrite()
		{
			// The count comes from Count, so Vertices and Normals need at least 3 × Count entries,
			// and Scales and SetIndices need Count entries.
			writer.Write((uint)scatteringDrafts.Count);

			for (int i = 0; i < scatteringDrafts.Count; ++i)
			{
				writer.Write(scatteringDrafts.Vertices[i * 3]);
				writer.Write(scatteringDrafts.Vertices[i * 3 + 1]);
				writer.Write(scatteringDrafts.Vertices[i * 3 + 2]);

				writer.Write(scatteringDrafts.Normals[i * 3]);
				writer.Write(scatteringDrafts.Normals[i * 3 + 1]);
				writer.Write(scatteringDrafts.Normals[i * 3 + 2]);

				writer.Write(scatteringDrafts.Scales[i]);

				writer.Write(scatteringDrafts.SetIndices[i]);
			}
		}
	}
}
