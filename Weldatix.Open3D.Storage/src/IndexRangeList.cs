/*
 * Stores a set of integer indices, such as selected faces or vertices, as a list of inclusive
 * ranges plus a running element count. Add(int) and Remove(int) expect the ranges sorted and
 * disjoint and keep them that way: a new index is inserted in order and merged with touching
 * neighbours, and removing an inner index splits its range. The bulk Add overloads and SetAll
 * append ranges as given, so their order is up to the caller. Every mutator updates the count
 * field instead of recomputing it from the ranges.
 */
using System;
using System.Collections;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Represents an index range, used (for example) to store a selection 
    /// of faces or vertices.
    /// </summary>
    public class IndexRange 
    {
        public int First = -1;
        public int Last = -1;
        /// <summary>
        /// Inclusive on both ends: [3-5] has Count 3, and a single index has Count 1.
        /// </summary>
        public int Count { get { return Last - First + 1; } }

        /// <summary>
        /// Starts as the one-index range [val-val]; callers widen it by setting First or Last.
        /// </summary>
        public IndexRange(int val) 
        {
            First = Last = val;
        }

        public bool Contains(int val) 
        {
            if (val >= First && val <= Last)
                return true;
            else
                return false;
        }
    }

    public class IndexRangeList 
    {
        /// <summary>
        /// Kept in step by Add, Remove, SetAll and Clear; the public setter overwrites it without
        /// touching the ranges.
        /// </summary>
        protected int count = 0;
        public int Count 
        {
            get 
            {
                return count;
            }
            set 
            {
                count = value;
            }
        }

        public ArrayList IndexRanges 
        {
            get 
            {
                return this.indexRangeList;
            }
        }

        protected ArrayList indexRangeList = new ArrayList();
        /// <summary>
        /// Scratch list of list positions to delete, cleared at the start of each Merge.
        /// </summary>
        ArrayList toCheck = new ArrayList(); //per la funzione Merge

        public IndexRangeList() 
        {
        }

        /// <summary>
        /// Joins the range at position i with any neighbour whose bounds touch it (prev.Last + 1 ==
        /// First, or Last + 1 == next.First); the longer range absorbs the shorter and toCheck
        /// records which positions to remove. Example: in [0-2][3-3][4-6] with i = 1, prev grows to
        /// [0-3] and 1 is recorded, then it grows to [0-6] and 2 is recorded.
        /// </summary>
        private void Merge(int i) 
        {
            toCheck.Clear();
            IndexRange ri = null;
            IndexRange prev = null;
            IndexRange next = null;

            ri = (IndexRange) indexRangeList[i];
            if (i > 0) 
            {
                prev = (IndexRange) indexRangeList[i - 1];
            }
            if (i < indexRangeList.Count - 1) 
            {
                next = (IndexRange) indexRangeList[i + 1];
            }
            if (prev != null && prev.Last + 1 == ri.First) 
            {
                if ( (prev.Last - prev.First) > ( ri.Last - ri.First) ) 
                {
                    prev.Last = ri.Last;
                    // From here ri refers to the grown previous range, so the next-neighbour test
                    // uses its new bounds.
                    ri = prev;
                    toCheck.Add(i);
                } 
                else 
                {
                    ri.First = prev.First;
                    toCheck.Add(i - 1);
                }
            }
            if (next != null && next.First == ri.Last + 1) 
            {
                if ( (next.Last - next.First) > (ri.Last - ri.First) ) 
                {
                    next.First = ri.First;
                    toCheck.Add(i);
                } 
                else 
                {
                    ri.Last = next.Last;
                    toCheck.Add(i + 1);
                }
            }

            // toCheck is non-decreasing, so after the first RemoveAt the second position has
            // shifted down by one; in the example, removing 1 and then 2 - 1 = 1 leaves [0-6].
            if (toCheck.Count >= 1) 
            {
                indexRangeList.RemoveAt( (int)toCheck[0] );
            }
            if (toCheck.Count == 2) 
            {
                indexRangeList.RemoveAt( (int)toCheck[1] - 1);
            }
        }

        public void Clear() 
        {
            this.count = 0;
            indexRangeList.Clear();
            toCheck.Clear();
        }

        /// <summary>
        /// Replaces everything with [0-(num-1)] and count num; num = 0 gives [0--1], whose Count is
        /// 0 and which contains nothing.
        /// </summary>
        public void SetAll(int num) 
        {
            Clear();
            IndexRange r0 = new IndexRange(0);
            r0.Last = num - 1;
            indexRangeList.Add(r0);
            this.count = num;
        }

        /// <summary>
        /// Appends without sorting, merging or overlap checks, and count grows by range.Count. The
        /// object itself is stored, so later changes to it show up in this list.
        /// </summary>
        public void Add(IndexRange range) 
        {
            indexRangeList.Add(range);
            this.count += range.Count;
        }

        /// <summary>
        /// Appends the inclusive range [first-last] the same way; the value given to the
        /// constructor is overwritten at once.
        /// </summary>
        public void Add(int first, int last) 
        {
            IndexRange ir = new IndexRange(first);
            ir.First = first;
            ir.Last = last;
            indexRangeList.Add(ir);
            this.count += ir.Count;
        }

        /// <summary>
        /// Inserts idx before the first range that starts after it and then merges. Does nothing
        /// if idx is already inside a range.
        /// </summary>
        public void Add(int idx) 
        {
            // An index already covered leaves count and ranges unchanged, so duplicates are never
            // counted twice.
            if (Contains(idx))
                return;
            this.count++;
            int insIndex = -1;
            for (int i = 0; i < indexRangeList.Count; i++) 
            {
                IndexRange ri = (IndexRange) indexRangeList[i];
                if (idx < ri.First) 
                {
                    indexRangeList.Insert(i, new IndexRange(idx));
                    insIndex = i;
                    break;
                }
            }
            // No range starts after idx, so it becomes the last range.
            if (insIndex == -1) 
            {
                indexRangeList.Add(new IndexRange(idx));
                insIndex = indexRangeList.Count - 1;
            }
            Merge(insIndex);
        }

        /// <summary>
        /// Example: removing 5 from [2-8] splits it into [2-4][6-8], removing 2 gives [3-8], and
        /// removing an index that is in no range changes nothing, count included.
        /// </summary>
        public void Remove(int idx) 
        {
            int removeIndex = -1;
            for (int i = 0; i < indexRangeList.Count; i++) 
            {
                IndexRange ri = (IndexRange) indexRangeList[i];
                if (idx >= ri.First && idx <= ri.Last) 
                {
                    removeIndex = i;
                    break;
                }
            }
            if (removeIndex != -1) 
            {
                this.count--;
                IndexRange ri = (IndexRange) indexRangeList[removeIndex];
                if (ri.First == idx) 
                {
                    if (ri.Last == idx) 
                    {
                        indexRangeList.RemoveAt(removeIndex);
                    } 
                    else 
                    {
                        ri.First++;
                    }
                } 
                else
                    if (ri.Last == idx) 
                {
                    ri.Last--;
                } 
                else 
                {
                    // The new left part is inserted before ri, which keeps the list in ascending
                    // order.
                    IndexRange nr = new IndexRange( -1);
                    indexRangeList.Insert(removeIndex, nr);
                    nr.First = ri.First;
                    nr.Last = idx - 1;
                    ri.First = idx + 1;
                }
            }
        }

        public override int GetHashCode() 
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares the count and the ranges of two lists.
        /// </summary>
        public override bool Equals(object obj) 
        {
            if (obj == this) 
            {
                return true;
            }
            // An object of another type makes this cast throw InvalidCastException. Ranges are
            // matched regardless of position: each range here must appear in irl with the same
            // First and Last.
            IndexRangeList irl = (IndexRangeList) obj;
            if (this.count != irl.count) 
            {
                return false;
            }
            if (this.indexRangeList.Count != irl.indexRangeList.Count) 
            {
                return false;
            }

            for (int i = 0; i < indexRangeList.Count; i++) 
            {
                IndexRange ri = (IndexRange) indexRangeList[i];
                bool trovato = false;
                for (int j = 0; j < indexRangeList.Count; j++) 
                {
                    IndexRange t = (IndexRange) irl.indexRangeList[j];
                    trovato = (ri.First == t.First) && (ri.Last == t.Last);
                    if (trovato) 
                    {
                        break;
                    }
                }
                if (!trovato)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Example: ranges [0-2] and [5-5] with count 4 give "(4) [0-2] [5-5] " with a trailing
        /// space.
        /// </summary>
        public override string ToString() 
        {
            string s = "";
            foreach (IndexRange ri in indexRangeList) 
            {
                s += "[" + ri.First + "-" + ri.Last + "] ";
            }
            return "(" + this.count + ") " + s;
        }

        /// <summary>
        /// Linear scan over the ranges that stops at the first one containing val.
        /// </summary>
        public bool Contains(int val) 
        {
            for (int i = 0; i < indexRangeList.Count; i++) 
            {
                IndexRange ri = (IndexRange) indexRangeList[i];
                if (ri.Contains(val))
                    return true;
            }
            return false;
        }
    }
}
