/*
 * Keeps, for each triangle of a mesh, which texture mapping operation applies to it, either a
 * rotation with an origin or a Nurbs, and shares one OperationIndexRangeList among all triangles
 * with the same value. indexToOperation maps triangle to operation and operationToIndexMap maps a
 * key built from the operation's value to the same object; Set, Clear and Add keep both in step
 * with count (assigned triangles) and rotCount and nurbsCount (distinct operations). A null entry
 * stands for the identity rotation, and Begin and Next walk the triangles for the Current
 * properties.
 */
using System;
using System.Collections;

using Weldatix.Open3D.MathLib;
using Autodesk.Max;

namespace Weldatix.Open3D.Storage
{
	public class TxtMapperStorage
	{
		int triNumber, count, rotCount, nurbsCount;
		/// <summary>
		/// Starts at -1, before the first triangle, so Next must be called before the Current
		/// properties are read.
		/// </summary>
		int currentIndex = -1;
		float[] txtSize = new float[] { 1, 1, 1 };
		OperationIndexRangeList[] indexToOperation = null; // equivale a triangolo, size is triNumber
		Hashtable operationToIndexMap = new Hashtable();
		public float[] TxtSize
		{
			get { return txtSize; }
			set { txtSize = value; }
		}
		public OperationIndexRangeList[] IndexToOperation { get { return indexToOperation; } }
		public Hashtable OperationToIndexMap { get { return operationToIndexMap; } }


		/// <summary>
		/// Only valid after Next has returned true, since at -1 or at triNumber the array access
		/// throws; an unassigned triangle counts as a rotation.
		/// </summary>
		public bool IsCurrentRotation
		{
			get
			{
				OperationIndexRangeList op = indexToOperation[currentIndex];
				if (op == null)
					return true;

				return op.IsRotation;
			}

		}

		public Quaternion CurrentRotation
		{
			get
			{
				// Unassigned triangles yield the identity rotation, matching Set, which stores no
				// operation for identity at a zero origin.
				OperationIndexRangeList op = indexToOperation[currentIndex];
				if (op == null)
					return Quaternion.Identity;

				return op.Rotation;
			}

		}
        
		///************************ PROPERTIES
		public int TriNumber { get { return triNumber; } }
		public int RotCount { get { return rotCount; } }
		public int NurbsCount { get { return nurbsCount; } }
		public int Count { get { return count; } }
		public int CurrentTri { get { return currentIndex; } }

		// *************************************************************************************************
		// CONSTRUCTOR
		// *************************************************************************************************
		public TxtMapperStorage(int triNumber)
		{
			count = 0;
			rotCount = 0;
			nurbsCount = 0;
			SetCapacity(triNumber);
		}

		/// <summary>
		/// Registers a whole operation at once: count grows by its triangle count, rotCount or
		/// nurbsCount by one, and every triangle it lists is pointed at it.
		/// </summary>
		public void Add(OperationIndexRangeList op)
		{
			if (op == null)
				return;

			count += op.Count;
			if (op.IsRotation)
			{
				rotCount++;
				operationToIndexMap[new OperationIndexRangeListKey(op.Rotation, op.Origin)] = op;
			}

			else
			{
				nurbsCount++;
				operationToIndexMap[new OperationIndexRangeListKey(op.Nurbs)] = op;
			}

			foreach (int iTri in op)
				indexToOperation[iTri] = op;

		}

		// *************************************************************************************************
		// SET
		// *************************************************************************************************
		public void SetCapacity(int triNumber)
		{
			// With nothing assigned the array is simply replaced; otherwise existing assignments
			// are replayed through Set onto the new array and triangles beyond the new size are
			// dropped, so going from 10 to 6 triangles keeps 0 to 5.
			if (count == 0)
			{
				nurbsCount = 0;
				rotCount = 0;
				this.triNumber = triNumber;
				indexToOperation = new OperationIndexRangeList[triNumber];
				for (int i = 0; i < triNumber; i++)
					indexToOperation[i] = null;
				operationToIndexMap.Clear();
			}

			else
			{
				// Counters and the map are reset first because Set rebuilds them, creating fresh
				// operation objects for the kept triangles.
				count = 0;
				rotCount = 0;
				nurbsCount = 0;
				OperationIndexRangeList[] old = indexToOperation;
				indexToOperation = new OperationIndexRangeList[triNumber];
				this.triNumber = triNumber;
				for (int i = 0; i < triNumber; i++)
					indexToOperation[i] = null;
				operationToIndexMap.Clear();
				if (old != null)
					for (int i = 0, len = Math.Min(old.Length, indexToOperation.Length); i < len; i++)
					{
						if (old[i] != null)
							Set(i, old[i]);
					}
			}
		}


		public bool Next()
		{
			// Begin followed by repeated Next visits triangles 0 to triNumber-1; the call that
			// moves past the last returns false.
			currentIndex++;
			return (currentIndex < triNumber);
		}

		public void Begin()
		{
			currentIndex = -1;
		}

		// method for set from external class
		public void Set(int triIdx, OperationIndexRangeList oldOp)
		{
			// Copies the operation's value rather than the object, so the triangle joins whichever
			// operation in this storage has that value.
			if (oldOp.IsRotation)
				Set(triIdx, oldOp.Rotation, oldOp.Origin);
			else
				Set(triIdx, oldOp.Nurbs);
		}

		public void Set(int triIdx, Nurbs nurbs)
		{
			// clean the old value
			OperationIndexRangeList op = indexToOperation[triIdx];
			if (op != null)
			{
				// Nothing changes when the triangle already uses an equal Nurbs; an operation with
				// no Nurbs is always replaced.
				bool dirty = false;
				if (op.Nurbs == null)
					dirty = true;

				if (!nurbs.Equals(op.Nurbs))
					dirty = true;

				if (dirty)
				{
					op.Remove(triIdx);




					// An operation left with no triangles is removed from the map and its counter
					// decremented, so the counters track only operations still in use.
					if (op.Count == 0)
					{
						if (op.IsRotation)
						{
							operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Rotation, op.Origin));
							rotCount--;
						}

						else
						{
							operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Nurbs));
							nurbsCount--;
						}
					}
					indexToOperation[triIdx] = null;
					count--;
				}
				else
					return;
			}



			// set the new value
			OperationIndexRangeList newOp;
			// An existing operation with the same Nurbs key is reused; a new one is created and
			// counted only on first use.
			newOp = (OperationIndexRangeList)operationToIndexMap[new OperationIndexRangeListKey(nurbs)];
			if (newOp == null)
			{
				newOp = new OperationIndexRangeList(nurbs);
				operationToIndexMap[new OperationIndexRangeListKey(nurbs)] = newOp;
				nurbsCount++;
			}

			indexToOperation[triIdx] = newOp;
			newOp.Add(triIdx);
			count++;
		}


		public void Set(int triIdx, Quaternion rot, Vector3 origin)
		{
			// clean the old value
			OperationIndexRangeList op = indexToOperation[triIdx];
			if (op != null)
			{
				// Nothing changes when the triangle already has the same rotation and origin.
				if (!rot.Equals(op.Rotation)
					|| origin != op.Origin)
				{
					op.Remove(triIdx);

					if (op.Count == 0)
					{
						if (op.IsRotation)
						{
							operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Rotation, op.Origin));
							rotCount--;
						}

						else
						{
							operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Nurbs));
							nurbsCount--;
						}
					}
					indexToOperation[triIdx] = null;
					count--;
				}
				else
					return;
			}

			// Identity at a zero origin is stored as no operation, so this call then only clears
			// the triangle: if triangle 5 had rotation R, it leaves R's operation, count drops by
			// one and entry 5 stays null.
			if (rot.Equals(Quaternion.Identity) && origin.Equals(Vector3.Zero))
			{
			}
			// set the new value
			else
			{
				OperationIndexRangeList newOp = (OperationIndexRangeList)operationToIndexMap[new OperationIndexRangeListKey(rot, origin)];
				if (newOp == null)
				{
					newOp = new OperationIndexRangeList(rot, origin);
					operationToIndexMap[new OperationIndexRangeListKey(rot, origin)] = newOp;
					rotCount++;
				}
				indexToOperation[triIdx] = newOp;
				newOp.Add(triIdx);
				count++;
			}
		}


		// *************************************************************************************************
		// CLEAR
		// *************************************************************************************************
		public void Clear(int triIdx)
		{
			// clean the old value
			OperationIndexRangeList op = indexToOperation[triIdx];
			// Does nothing for a triangle with no operation.
			if (op != null)
			{
				op.Remove(triIdx);
				if (op.Count == 0)
				{
					if (op.IsRotation)
					{
						operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Rotation, op.Origin));
						rotCount--;
					}

					else
					{
						operationToIndexMap.Remove(new OperationIndexRangeListKey(op.Nurbs));
						nurbsCount--;
					}
				}
				indexToOperation[triIdx] = null;
				count--;
			}
		}

		/// <summary>
		/// Drops a whole operation; its triangles become null. Count drops by its triangle count.
		/// </summary>
		public void Clear(OperationIndexRangeList triIndexRanges)
		{
			// Only the triangle entries are nulled; the operation's own ranges are left unchanged.
			foreach (int iTri in triIndexRanges)
				indexToOperation[iTri] = null;
			count -= triIndexRanges.Count;



			if (triIndexRanges.IsRotation)
			{
				operationToIndexMap.Remove(new OperationIndexRangeListKey(triIndexRanges.Rotation, triIndexRanges.Origin));
				rotCount--;
			}

			else
			{
				operationToIndexMap.Remove(new OperationIndexRangeListKey(triIndexRanges.Nurbs));
				nurbsCount--;
			}

		}

		/// <summary>
		/// Count is reset here, like rotCount and nurbsCount.
		/// </summary>
		public void ClearAll()
		{
			// The array keeps its length, so TriNumber is unchanged.
			for (int iTri = 0; iTri < indexToOperation.Length; iTri++)
			{
				indexToOperation[iTri] = null;
			}
			count = 0;
			rotCount = 0;
			nurbsCount = 0;
			operationToIndexMap.Clear();
		}	//-----------------------------------------------------------------


		public override string ToString()
		{
			string s = "";
			// Lists each distinct operation, one per line.
			foreach (OperationIndexRangeList op in operationToIndexMap.Values)
				s += op + " \n";
			return s;
		}
	}


	public class ValueCompatter
	{
		public ValueCompatter()
		{
		}

		public void Add(byte[] val, int idx)
		{
		}
	}
}
