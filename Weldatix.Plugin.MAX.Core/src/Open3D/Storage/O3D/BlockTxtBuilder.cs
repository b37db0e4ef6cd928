/*
 * Serializes a TxtMapperStorage, the per-triangle texture mapping operations of a layer. Reading
 * rebuilds the storage for the stored triangle count and then adds each operation, either a
 * rotation with an origin or a set of NURBS splines, together with the index ranges of the
 * triangles it covers. Version 1 holds rotations only and assigns them triangle by triangle
 * through Set; versions 2 to 4 tag each operation with a character and add it whole through Add.
 * OnWrite emits the version 4 layout.
 */
using System;
using System.Collections;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D;
namespace Weldatix.Open3D.Storage.O3D
{
	public class BlockTxtBuilder : O3dBlock
	{
		private TxtMapperStorage txtMapperStorage;
		public TxtMapperStorage TxtMapperStorage { get { return txtMapperStorage; } }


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
			if (version == 1)
			{
				int triNumber = reader.ReadInt32();
				if (triNumber < 0)
					throw new InvalidDataException("Invalid triangle number: " + triNumber);
				txtMapperStorage = new TxtMapperStorage(triNumber);

				int operationCount = reader.ReadInt32();
				for (int iOp = 0; iOp < operationCount; iOp++)
				{
					Quaternion rot = new Quaternion();
					rot.x = reader.ReadSingle();
					rot.y = reader.ReadSingle();
					rot.z = reader.ReadSingle();
					rot.w = reader.ReadSingle();

					int indexRangeCount = reader.ReadInt32();
					for (int iIndexRange = 0; iIndexRange < indexRangeCount; iIndexRange++)
					{
						IndexRange ans = new IndexRange(-1);
						ans.First = reader.ReadInt32();
						ans.Last = reader.ReadInt32();
						// Both range ends are checked against the triangle count before any
						// triangle in the range is touched.
						if (ans.First < 0 || ans.Last >= triNumber)
							throw new InvalidDataException("Invalid index range: " + ans.First + " - " + ans.Last);

						for (int j = ans.First; j <= ans.Last; j++)
						{
							// Version 1 stores no origin, so each triangle gets a zero origin;
							// because Set stores nothing for an identity rotation at a zero
							// origin, such triangles stay unassigned.
							txtMapperStorage.Set(j, rot, new Vector3(0,0,0));
						}
					}
				}
			}
			else if (version >= 2)
			{
				int triNumber = reader.ReadInt32();
				if (triNumber < 0)
					throw new InvalidDataException("Invalid triangle number: " + triNumber);
				txtMapperStorage = new TxtMapperStorage(triNumber);

				// Before version 3 no texture size is stored and the storage keeps its default of
				// 1, 1, 1.
				if (version >= 3)
					txtMapperStorage.TxtSize = new float[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() };

				int operationCount = reader.ReadInt32();
				// These values persist across operations; each tag overwrites only the values it
				// reads.
				Quaternion rot = new Quaternion();
				Vector3 origin = new Vector3(0, 0, 0);
				Nurbs nurbs = null;
				float[] uvNurbs = null;
				for (int iOp = 0; iOp < operationCount; iOp++)
				{
					// The tag is read with ReadChar to match the writer's Write(char): 'R' for
					// rotation, 'N' for NURBS, 'U' for NURBS followed by UV floats.
					char action = reader.ReadChar();
					if (action == 'R')
					{
						rot = new Quaternion();
						rot.x = reader.ReadSingle();
						rot.y = reader.ReadSingle();
						rot.z = reader.ReadSingle();
						rot.w = reader.ReadSingle();
						// Only version 4 stores an origin, so rotations from versions 2 and 3 keep
						// the zero origin set above.
						if (version == 4)
						{
							origin = new Vector3(0, 0, 0);
							origin.x = reader.ReadSingle();
							origin.y = reader.ReadSingle();
							origin.z = reader.ReadSingle();
						}
					}
					else if (action == 'N' || action == 'U')
					{
						// Cleared so an 'N' operation after a 'U' one carries no stale UVs.
						uvNurbs = null;
						nurbs = new Nurbs();
						nurbs.Operation = (NurbsSplineOperation)reader.ReadInt16();
						// Spline and point counts are 16-bit, as the writer stores them.
						int numSplines = reader.ReadInt16();
						for (int i = 0; i < numSplines; i++)
						{
							#region Read Spline i
							Spline spline = new Spline();
							NurbsSplineType type = (NurbsSplineType)reader.ReadInt16();
							int countPoints = reader.ReadInt16();
							for (int j = 0; j < countPoints; j++)
							{
								#region Read Point j
								Vector3 point = new Vector3();
								point.x = reader.ReadSingle();
								point.y = reader.ReadSingle();
								point.z = reader.ReadSingle();
								#endregion
								spline.Add(point);
							}
							#endregion
							nurbs.Add(spline, type);
						}

						if (action == 'U')
						{
							int numUV = reader.ReadInt32();
							// The UV count is capped by the bytes left in the stream divided by
							// four.
							if (numUV < 0 || numUV > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(float))
								throw new InvalidDataException("Invalid UV count: " + numUV);
							uvNurbs = new float[numUV];
							for (int j = 0; j < numUV; j++)
							{
								uvNurbs[j] = reader.ReadSingle();
							}
						}
					}

					OperationIndexRangeList op = null;
					if (action == 'R')
						op = new OperationIndexRangeList(rot, origin);
					else
					{
						op = new OperationIndexRangeList(nurbs);
						if (uvNurbs != null)
							op.UVNurbs = uvNurbs;
					}

					// read commans
					int indexCount = 0;
					// op.Count becomes the sum of the ranges' Count values; Add then adds it to
					// the storage's triangle count and points every covered triangle at op.
					int indexRangeCount = reader.ReadInt32();
					for (int iIndexRange = 0; iIndexRange < indexRangeCount; iIndexRange++)
					{
						IndexRange ans = new IndexRange(-1);
						ans.First = reader.ReadInt32();
						ans.Last = reader.ReadInt32();
						if (ans.First < 0 || ans.Last >= triNumber)
							throw new InvalidDataException("Invalid index range: " + ans.First + " - " + ans.Last);

						indexCount += ans.Count;
						op.IndexRanges.Add(ans);
					}
					op.Count = indexCount;

					// add operation
					txtMapperStorage.Add(op);
				}
			}
		}

		protected override void OnWrite()
		{
			// The header matches the version 4 reader: triangle count, then three texture size
			// floats.
			writer.Write(txtMapperStorage.TriNumber);
			writer.Write(txtMapperStorage.TxtSize[0]);
			writer.Write(txtMapperStorage.TxtSize[1]);
			writer.Write(txtMapperStorage.TxtSize[2]);

			Hashtable mapper = txtMapperStorage.OperationToIndexMap;
			// Operations come from the Hashtable, so their order in the stream is unspecified; the
			// reader does not depend on it because each operation lists its own triangles.
			writer.Write(mapper.Values.Count);
			foreach (OperationIndexRangeList op in mapper.Values)
			{
				if (op == null)
					continue;

				if (op.IsRotation)
				{
					writer.Write('R');
					writer.Write(op.Rotation.x);
					writer.Write(op.Rotation.y);
					writer.Write(op.Rotation.z);
					writer.Write(op.Rotation.w);
					writer.Write(op.Origin.x);
					writer.Write(op.Origin.y);
					writer.Write(op.Origin.z);
				}
				else
				{
					if(op.UVNurbs == null)
						writer.Write('N');
					else
						writer.Write('U');
					writer.Write((Int16)op.Nurbs.Operation);
					// splineArray alternates a Spline and its NurbsSplineType, so the spline count
					// is half its length and each pair sits at i and i+1.
					writer.Write((Int16)(op.Nurbs.splineArray.Count / 2));
					for (int i = 0; i < op.Nurbs.splineArray.Count; i += 2)
					{
						#region Write Spline i
						Spline spline = (Spline)op.Nurbs.splineArray[i];
						writer.Write((Int16)(NurbsSplineType)op.Nurbs.splineArray[i + 1]);
						writer.Write((Int16)spline.pointList.Count);
						for(int j = 0; j < spline.pointList.Count; j++)
						{
							#region Write Point j
							Vector3 pPoint = (Vector3)spline.pointList[j];
							writer.Write(pPoint.x);
							writer.Write(pPoint.y);
							writer.Write(pPoint.z);
							#endregion
						}
						#endregion
					}
					#region Add UV in nurbs
					if (op.UVNurbs != null)
					{
						float[] arrayUV = op.UVNurbs;
						writer.Write(arrayUV.Length);
						for (int i = 0; i < arrayUV.Length; i++)
							writer.Write(arrayUV[i]);
					}
					#endregion
				}

				writer.Write(op.IndexRanges.Count);

				foreach (IndexRange ir in op.IndexRanges)
				{
					writer.Write(ir.First);
					writer.Write(ir.Last);
				}
			} // foreach
		} // OnWrite
	} // class BlockTxtBuilder
}
