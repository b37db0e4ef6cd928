/*
 * Assigns each triangle of a mesh at most one texture-mapping operation and lets triangles with
 * the same rotation and origin, or the same Nurbs, share one OperationIndexRangeList.
 * indexToOperation maps a triangle to its shared list, operationToIndexMap maps an operation key
 * to that list, and Set, Clear and Add keep both maps and the three counters in step; a list
 * leaves the map once its last triangle is removed. Begin and Next walk triangle indices in order
 * so the Current properties can read the triangle at hand.
 */
using System;
using System.Collections;
using Weldatix.Open3D.MathLib;
namespace Weldatix.Open3D.Storage
{
	public class TxtMapperStorage
	{
		/// <summary>
		/// count is the number of assigned triangles, while rotCount and nurbsCount count distinct
		/// operations.
		/// </summary>
		int triNumber, count, rotCount, nurbsCount;
		float[] txtSize = { 1, 1, 1 };
		/// <summary>
		/// Starts at -1 so the first Next moves to triangle 0; the Current properties index the
		/// array with it and so need a preceding Next that returned true.
		/// </summary>
		int currentIndex = -1;
		OperationIndexRangeList[] indexToOperation;
		Hashtable operationToIndexMap = new Hashtable();

		public float[] TxtSize {
			get { return txtSize; }
			set { txtSize = value; }
		}

		public OperationIndexRangeList[] IndexToOperation {
			get { return indexToOperation; }
		}

		public Hashtable OperationToIndexMap {
			get { return operationToIndexMap; }
		}
		
		public bool IsCurrentRotation {
			get {
				// An unassigned triangle counts as a rotation, and CurrentRotation gives it the
				// identity.
				OperationIndexRangeList op = indexToOperation[currentIndex];
				if (op == null)
					return true;
				return op.IsRotation;
			}
		}
		
		public Quaternion CurrentRotation {
			get
			{
				OperationIndexRangeList op = indexToOperation[currentIndex];
				if (op == null)
					return Quaternion.Identity;
				return op.Rotation;
			}
		}
		
		public int TriNumber {
			get { return triNumber; }
		}


		public int RotCount {
			get { return rotCount; }
		}

		public int NurbsCount {
			get { return nurbsCount; }
		}

		public int Count {
			get { return count; }
		}

		public int CurrentTri {
			get { return currentIndex; }
		}
		public TxtMapperStorage(int triNumber)
		{
			count = 0;
			rotCount = 0;
			nurbsCount = 0;
			// count is zero here, so SetCapacity takes its fresh-allocation branch.
			SetCapacity(triNumber);
		}

		/// <summary>
		/// Registers a ready-made list under its key, points each of its triangle indices at it and
		/// adds its full Count to count; any earlier list for those triangles or that key is
		/// overwritten in place.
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
			
			foreach (int idx in op)
			    indexToOperation[idx] = op;
						
		}
		
		/// <summary>
		/// With nothing assigned it just allocates triNumber empty slots; otherwise it resets the
		/// counters and map and replays each old assignment through Set, which builds new shared
		/// lists. Growing from 10 to 12 triangles keeps all ten assignments, while shrinking to 6
		/// keeps only triangles 0 to 5.
		/// </summary>
		public void SetCapacity(int triNumber)
		{
			if (count == 0)
			{
				nurbsCount = 0;
				rotCount = 0;
				
				this.triNumber = triNumber;
				indexToOperation = new OperationIndexRangeList[triNumber];
				for (int t = 0; t < triNumber; t++)
					indexToOperation[t] = null;
				operationToIndexMap.Clear();
				return;
			}

			count = 0;
			rotCount = 0;
			nurbsCount = 0;
			OperationIndexRangeList[] oldIndexToOperation = indexToOperation;
			indexToOperation = new OperationIndexRangeList[triNumber];
			this.triNumber = triNumber;
			for (int t = 0; t < triNumber; t++)
				indexToOperation[t] = null;
			operationToIndexMap.Clear();
			if (oldIndexToOperation != null)
				for (int t = 0, len = Math.Min(oldIndexToOperation.Length, indexToOperation.Length); t < len; t++)
			        if (oldIndexToOperation[t] != null)
						Set(t, oldIndexToOperation[t]);
		}
		


		public bool Next()
		{
			currentIndex++;
			return currentIndex < triNumber;
		}

		public void Begin()
		{
			currentIndex = -1;
		}

		
		/// <summary>
		/// Reapplies the operation of an existing list to one triangle, choosing the overload by
		/// IsRotation.
		/// </summary>
		public void Set(int triIdx, OperationIndexRangeList oldOp)
		{
			if (oldOp.IsRotation)
				Set(triIdx, oldOp.Rotation, oldOp.Origin);
			else
				Set(triIdx, oldOp.Nurbs);
		}
		
		/// <summary>
		/// Replaces a different operation on the triangle: it is removed from its old list, which
		/// is dropped from the map with its counter decreased once empty. A triangle already on
		/// this same Nurbs returns untouched, so it is never counted twice. Otherwise the list
		/// stored under the Nurbs key is reused or created, and the triangle is appended.
		/// </summary>
		public void Set(int triIdx, Nurbs nurbs)
		{
			OperationIndexRangeList op = indexToOperation[triIdx];
			bool	change = false;
			if (op != null) {
				change = false;
				if ((op.Nurbs == null))
					change = true;
				// nurbs must be non-null, since Equals is called on it.
				if (!nurbs.Equals(op.Nurbs))
					change = true;
				if (change)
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
				} else
					return;
			}
			OperationIndexRangeList newOp = (OperationIndexRangeList) operationToIndexMap[new OperationIndexRangeListKey(nurbs)];
			if (newOp == null) {
				newOp = new OperationIndexRangeList(nurbs);
				operationToIndexMap[new OperationIndexRangeListKey(nurbs)] = newOp;
				nurbsCount++;
			}
			indexToOperation[triIdx] = newOp;
			newOp.Add(triIdx);
			count++;
		}
		
		
		/// <summary>
		/// Follows the same removal, reuse and creation steps as the Nurbs overload, keyed on
		/// rotation and origin; a triangle already on both returns untouched.
		/// </summary>
		public void Set(int triIdx, Quaternion rot, Vector3 origin)
		{
			OperationIndexRangeList op = indexToOperation[triIdx];
			if (op != null)
            {
				if (!rot.Equals(op.Rotation) || origin != op.Origin)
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

            // Identity rotation at the zero origin leaves the triangle unassigned once any earlier
            // operation is removed, the same state Clear gives.
            if (rot.Equals(Quaternion.Identity) && origin.Equals(Vector3.Zero))
                return;// non dovrebbe succedere  pero' difendo
			
			OperationIndexRangeList newOp = (OperationIndexRangeList) operationToIndexMap[new OperationIndexRangeListKey(rot, origin)];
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
		
		/// <summary>
		/// Does nothing for an unassigned triangle.
		/// </summary>
		public void Clear(int triIdx)
		{
			OperationIndexRangeList op = indexToOperation[triIdx];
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
		/// Unassigns every triangle of the given list at once and removes its key, without emptying
		/// the list itself.
		/// </summary>
		public void Clear(OperationIndexRangeList triIndexRanges)
		{
			foreach (int idx in triIndexRanges)
			    indexToOperation[idx] = null;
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
		
		public void ClearAll()
		{
			for (int t = 0; t < indexToOperation.Length; t++)
				indexToOperation[t] = null;
			count = 0;
			rotCount = 0;
			nurbsCount = 0;
			operationToIndexMap.Clear();
		}
		
		
		/// <summary>
		/// One line per shared list, in Hashtable order.
		/// </summary>
		public override String ToString()
		{
			String ret = "";
			foreach (OperationIndexRangeList op in operationToIndexMap.Values)
				ret = ret + op + " \n";
			return ret;

		}
	}
}
