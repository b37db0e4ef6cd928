/*
 * Provides a hash key that identifies a texture operation in one of two ways: by its Nurbs object,
 * or, when that is null, by a rotation and an origin. It also provides an enumerator that walks
 * the face indices covered by an OperationIndexRangeList. The enumerator flattens the list's
 * IndexRanges into one sequence, yields First, First+1 and so on for each range, and skips ranges
 * whose Count is 0.
 */
using System;
using System.Collections;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    public class OperationIndexRangeListKey
    {
        public Nurbs Nurbs;
        public Quaternion Rotation = Quaternion.Zero;
        public Vector3 Origin = new Vector3(0, 0, 0);

        public OperationIndexRangeListKey(Quaternion rotation, Vector3 origin)
        {
            Rotation = rotation;
            Origin = origin;
        }
        public OperationIndexRangeListKey(Nurbs nurbs)
        {
            Nurbs = nurbs;
        }

        /// <summary>
        /// Hashes on Nurbs when it is set and otherwise on Rotation alone, so rotation keys with
        /// equal Rotation but different Origin share a bucket and are then told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (Nurbs == null) return Rotation.GetHashCode();
            else return Nurbs.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Check if the object is of the same type.    
            if (obj == null || this.GetType() != obj.GetType()) return false;
            // Compare the fields of each object for general equality.    
            OperationIndexRangeListKey key = (OperationIndexRangeListKey)obj;
            // Nurbs decides only when both keys carry one; if either is null, Rotation and Origin
            // are compared instead.
            if (Nurbs != null && key.Nurbs != null) return Nurbs.Equals(key.Nurbs);
            else return Rotation.Equals(key.Rotation) && Origin == key.Origin;
        }
    }

    internal class OperationIndexRangeListEnum : IEnumerator
    {
        private IndexRange indexRange;
        private ArrayList indexRanges;
        private OperationIndexRangeList operationIndexRangeList;
        // Enumerator's position
        private int current = -1;
        private int i_range = -1;
        private int i_sub_range = -1;

        public OperationIndexRangeListEnum(OperationIndexRangeList operationIndexRangeList) {
            this.operationIndexRangeList = operationIndexRangeList;
            indexRanges = operationIndexRangeList.IndexRanges;
        }

        /// <summary>
        /// Ranges {First=10,Count=2}, {First=20,Count=0} and {First=30,Count=1} give 10, 11, 30.
        /// After 11, i_sub_range reaches 2 and the loop moves to the empty range. There 0 == Count
        /// keeps it looping on to the third range.
        /// </summary>
        public bool MoveNext()
        {
            i_sub_range++;
            // On the first call indexRange is unset, so i_range == -1 must be tested first to
            // avoid a null access. An empty range in the list is skipped.
            while (i_range == -1 || i_sub_range == indexRange.Count)
            {
                i_range++;
                if (i_range == indexRanges.Count) return false;
                i_sub_range = 0;
                indexRange = (IndexRange)indexRanges[i_range];
                current = indexRange.First + i_sub_range;
                if (indexRange.Count > 0) return true;
            }
            
            current = indexRange.First + i_sub_range;
            return true;
        }

        public void Reset()
        {
            i_range = i_sub_range = -1;
        }

        public object Current
        {
            get
            {
                return current; 
            }
        }

    }

}
