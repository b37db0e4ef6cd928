/*
 * Serializes a TxtMapperStorage, the set of texture-mapping operations applied to ranges of
 * triangle indices. Version 1 holds only rotations and is expanded on read into one Set call per
 * index. Versions 2 to 4 hold a list of typed operations, each a rotation ('R'), a NURBS ('N') or
 * a NURBS with UV values ('U'), followed by the index ranges it covers. Writing always uses the
 * version 4 layout, which is the version the storage constructor sets.
 */
using System;
using System.Collections;
using System.IO;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockTxtBuilder : O3dBlock
	{
		private TxtMapperStorage txtMapperStorage;
		public TxtMapperStorage TxtMapperStorage
		{
			get { return txtMapperStorage; }
		}

		/// <summary>
		/// Starts from empty storage; OnRead replaces it with storage sized by the stored triangle
		/// count for versions 1 and above, so version 0 leaves it empty.
		/// </summary>
		public BlockTxtBuilder(byte version)
			: base(BlockType.TextureBuilder, version)
		{
			txtMapperStorage = new TxtMapperStorage(0);
		}

		public BlockTxtBuilder(TxtMapperStorage txtMapperStorage)
			: base(BlockType.TextureBuilder, 4)
		{
			this.txtMapperStorage = txtMapperStorage;
		}

		public override void OnRead(BinaryReader reader, bool stopOnError)
		{
			if (this.version == 1)
			{
				int triNumber = reader.ReadInt32();
				txtMapperStorage = new TxtMapperStorage(triNumber);

				int quaternions = reader.ReadInt32();
				// Every index in each range gets the group's rotation with a zero origin: a range
				// 5..7 makes three Set calls, and a range whose Last is below First makes none.
				for (int q = 0; q < quaternions; ++q)
				{
					Quaternion rotation = new Quaternion();

					rotation.x = reader.ReadSingle();
					rotation.y = reader.ReadSingle();
					rotation.z = reader.ReadSingle();
					rotation.w = reader.ReadSingle();

					int ranges = reader.ReadInt32();
					for (int r = 0; r < ranges; ++r)
					{
						IndexRange range = new IndexRange(-1);

						range.First = reader.ReadInt32();
						range.Last = reader.ReadInt32();

						for (int i = range.First; i <= range.Last; ++i)
						{
							txtMapperStorage.Set(i, rotation, new Vector3(0, 0, 0));
						}
					}
				}
			}
			else if(this.version >= 2)
			{ 
				int triNumber = reader.ReadInt32();
				txtMapperStorage = new TxtMapperStorage(triNumber);

				// Only versions 3 and 4 store the texture size; for version 2, TxtSize stays as
				// the storage created it.
				if(this.version >= 3)
				{
					txtMapperStorage.TxtSize = new float[3] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };
				}

				int operations = reader.ReadInt32();
				// rotation, rotationOrigin, nurbsX and uvNurbs persist across operations, so each
				// operation reuses the latest values read. Versions 2 and 3 never store an origin,
				// which leaves it at zero.
				Quaternion rotation;
				rotation = new Quaternion();
				Vector3 rotationOrigin = new Vector3(0, 0, 0);
				Nurbs nurbsX;
				nurbsX = null;
				float[] uvNurbs; 
				uvNurbs = null;

				for (int o = 0; o < operations; ++o)
				{
					OperationIndexRangeList opList = null;
					// The type is read as a char through the reader's encoding, and it must match
					// OnWrite, which writes it with BinaryWriter's char overload.
					char type = reader.ReadChar();

					if (type == 'R')
					{
						rotation = new Quaternion();
						rotation.x = reader.ReadSingle();
						rotation.y = reader.ReadSingle();
						rotation.z = reader.ReadSingle();
						rotation.w = reader.ReadSingle();

						if(this.version == 4)
						{
							rotationOrigin = new Vector3(0, 0, 0);
							rotationOrigin.x = reader.ReadSingle();
							rotationOrigin.y = reader.ReadSingle();
							rotationOrigin.z = reader.ReadSingle();
						}
					}
					else if (type == 'N' || type == 'U')
					{ 
						nurbsX = new Nurbs();
						nurbsX.Operation = (NurbsSplineOperation)reader.ReadInt16();

						// Spline and control point counts are 16-bit here, and OnWrite narrows
						// them to Int16, so they must stay within that range.
						int splineArraySize = (int)reader.ReadInt16();
						for (int a = 0; a < splineArraySize; a++)
						{
							Spline spline = new Spline();
							NurbsSplineType type1 = (NurbsSplineType)reader.ReadInt16();

							int splineControlPoinNumber = (int)reader.ReadInt16();
							for (int b = 0; b < splineControlPoinNumber; b++)
							{
								Vector3 point = new Vector3(0, 0, 0);
								point.x = reader.ReadSingle();
								point.y = reader.ReadSingle();
								point.z = reader.ReadSingle();

								spline.Add(point);
							}

							nurbsX.Add(spline, type1);
						}

						if (type == 'U')
						{
							int UVSize = (int)reader.ReadInt32();

							if (UVSize < 0 || UVSize > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
								throw new System.Exception("Invalid UV nurbs size: " + UVSize);

							uvNurbs = new float[UVSize];

							for (int u = 0; u < UVSize; u++)
							{
								uvNurbs[u] = reader.ReadSingle();
							}
						}
					}

					opList = null;

					if (type == 'R')
					{
						opList = new OperationIndexRangeList(rotation, rotationOrigin);
					}
					else
					{
						opList = new OperationIndexRangeList(nurbsX);
						if(type == 'U' && uvNurbs != null)
							opList.UVNurbs = uvNurbs;
					}

					// Count becomes the sum of each range's Count across all ranges of this
					// operation.
					int count = 0;
					int ranges = (int)reader.ReadInt32();
					for (int r = 0; r < ranges; ++r)
					{
						IndexRange range = new IndexRange(-1);

						range.First = reader.ReadInt32();
						range.Last = reader.ReadInt32();

						count += range.Count;
						opList.IndexRanges.Add(range);
					}
					opList.Count = (int)count;
					txtMapperStorage.Add(opList);
				}
			}
		}

		protected override void OnWrite()
		{
			// Header fields are always written, so TxtSize must be non-null with three entries,
			// even for storage read from version 2.
			writer.Write(txtMapperStorage.TriNumber);
			writer.Write(txtMapperStorage.TxtSize[0]);
			writer.Write(txtMapperStorage.TxtSize[1]);
			writer.Write(txtMapperStorage.TxtSize[2]);

			Hashtable operations = txtMapperStorage.OperationToIndexMap;

			// Operations come from a Hashtable, so their order in the file follows the table's
			// enumeration order; null entries are skipped.
			writer.Write(operations.Values.Count);

			foreach (OperationIndexRangeList opList in operations.Values)
			{
				if (opList != null)
				{
					if (opList.IsRotation == true)
					{
						// Rotations always carry the origin here, matching the version 4 read
						// path.
						writer.Write('R');
						writer.Write(opList.Rotation.x);
						writer.Write(opList.Rotation.y);
						writer.Write(opList.Rotation.z);
						writer.Write(opList.Rotation.w);
						writer.Write(opList.Origin.x);
						writer.Write(opList.Origin.y);
						writer.Write(opList.Origin.z);
					}
					else
					{					
						if (opList.UVNurbs == null)
							writer.Write(value: 'N');
						else
							writer.Write(value: 'U');

						writer.Write((Int16)opList.Nurbs.Operation);
						// splineArray holds each Spline at an even position and its
						// NurbsSplineType at the following odd position, so half its length is the
						// spline count.
						writer.Write((Int16)(opList.Nurbs.splineArray.Count/2));
						for (int i = 0; i < opList.Nurbs.splineArray.Count; i+=2)
						{
							Spline spline = (Spline)(opList.Nurbs.splineArray[i]);
							writer.Write((Int16)(NurbsSplineType)(opList.Nurbs.splineArray[i + 1]));
							writer.Write((Int16)spline.pointList.Count);
							for (int pointIndex = 0; pointIndex < spline.pointList.Count; pointIndex++)
							{
								Vector3 point = (Vector3)(spline.pointList[pointIndex]);
								writer.Write(point.x);
								writer.Write(point.y);
								writer.Write(point.z);
							}
						}

						if (opList.UVNurbs != null)
						{
							float[] UVNurbs = opList.UVNurbs;
							writer.Write(UVNurbs.Length);
							for (int i = 0; i < UVNurbs.Length; i++)
							{
								writer.Write(UVNurbs[i]);
							}
						}
					}

					writer.Write(opList.IndexRanges.Count);
					foreach (IndexRange range in opList.IndexRanges)
					{
						writer.Write(range.First);
						writer.Write(range.Last);
					}
				}
			}
		}
	}
}
