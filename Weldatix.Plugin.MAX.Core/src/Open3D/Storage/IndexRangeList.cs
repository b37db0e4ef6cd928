using System;
using System.Collections;

namespace Weldatix.Open3D.Storage
{
	/// <summary>
	/// Inclusive range. A range built from one value has Count 1.
	/// </summary>
	public class IndexRange
	{
		public int First = -1;
		public int Last = -1;
		public int Count
		{
			get
			{
				return Last - First + 1;
			}
		}

		public IndexRange(int val)
		{
			First = Last = val;
		}
		public bool Contains(int val)
		{
			if(val >= First && val <= Last)
				return true;
			return false;
		}
	}
	/// <summary>
	/// A list of IndexRange. Used to make conversion from sequential to indexed geom.
	/// </summary>
	public class IndexRangeList
	{
		/// <summary>
		/// Number of element in the IndexRange list
		/// </summary>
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
				return indexRangeList;
			}
		}
		/// <summary>
		/// count is kept separately from the ranges, and the Count setter can make it disagree with
		/// them.
		/// </summary>
		protected int count = 0;
		protected ArrayList indexRangeList = new ArrayList();
		ArrayList toCheck = new ArrayList();
		
		public IndexRangeList()
		{
		}
		/// <summary>
		/// Merge a range with its neighbours if they are adjacent
		/// </summary>
		/// <param name="i"></param>
		private void Merge(int i)
		{
			toCheck.Clear();
			IndexRange range = null;
			IndexRange range1 = null;
			IndexRange range2 = null;

			range = (IndexRange)indexRangeList[i];
			if(i > 0)
				range1 = (IndexRange)indexRangeList[i - 1];
			if(i < indexRangeList.Count - 1)
				range2 = (IndexRange)indexRangeList[i + 1];
			// go backward
			if(range1 != null)
			{ 
				if(range1.Last + 1 == range.First)
				{
					// When the earlier range is longer, it absorbs the new one. The local then
					// points at it so the forward check extends the kept range.
					if(range1.Last - range1.First > range.Last - range.First)
					{
						range1.Last = range.Last;
						range = range1;
						toCheck.Add(i);
					}
					else
					{
						range.First = range1.First;
						toCheck.Add(i - 1);
					}
				}
			}
			// go forwward
			if(range2 != null)
			{
				if(range2.First == range.Last + 1)
				{
					if(range2.Last - range2.First > range.Last - range.First)
					{
						range2.First = range.First;
						toCheck.Add(i);
					}
					else
					{
						range.Last = range2.Last;
						toCheck.Add(i + 1);
					}
				}
			}
			if(toCheck.Count >= 1)
				indexRangeList.RemoveAt((int)toCheck[0]);
			// When both neighbours were merged, the first removal shifts later indexes down by
			// one, hence the -1.
			if(toCheck.Count == 2)
				indexRangeList.RemoveAt((int)toCheck[1] - 1);
		}
		/// <summary>
		/// Empty the list.
		/// </summary>
		public void Clear()
		{
			count = 0;
			indexRangeList.Clear();
			toCheck.Clear();
		}
		/// <summary>
		/// Initialize the list to a single range from 0 to n.
		/// </summary>
		/// <param name="num">Number of element.</param>
		public void SetAll(int num)
		{
			Clear();
			IndexRange range = new IndexRange(0);
			range.Last = num - 1;
			indexRangeList.Add(range);
			count = num;
		}
		/// <summary>
		/// Add a range to this list.
		/// </summary>
		/// <param name="range"></param>
		public void Add(IndexRange range)
		{
			indexRangeList.Add(range);
			count += range.Count;
		}
		/// <summary>
		/// Add a range from first to last to the end of this list.
		/// </summary>
		public void Add(int first, int last)
		{
			IndexRange range = new IndexRange(first);
			range.First = first;
			range.Last = last;
			indexRangeList.Add(range);
			count += range.Count;
		}
		/// <summary>
		/// Add a value to this list (automatically merge together range that are next to each other.)
		/// </summary>
		/// <param name="idx">Value to add.</param>
		public void Add(int idx)
		{
			if(Contains(idx))
				return;
			count++;
			// search to insert
			int i = -1;
			for(int j = 0 ; j < indexRangeList.Count ; j++)
			{
				IndexRange range = (IndexRange)indexRangeList[j];
				if(idx < range.First)
				{
					indexRangeList.Insert(j, new IndexRange(idx));
					i = j;
					break;
				}
			}
			if(i == -1)
			{				
				indexRangeList.Add(new IndexRange(idx));
				i = indexRangeList.Count - 1;
			}
			Merge(i);
		}
		/// <summary>
		/// Remove an element in the list.
		/// </summary>
		public void Remove(int idx)
		{
			int i = -1;
			for(int j = 0 ; j < indexRangeList.Count ; j++)
			{
				IndexRange range = (IndexRange)indexRangeList[j];
				if(idx >= range.First && idx <= range.Last)
				{
					i = j;
					break;
				}
			}

			if(i == -1)
				return;
			
			count--;
			IndexRange r = (IndexRange)indexRangeList[i];
			// single element or beginning of a range
			if(r.First == idx)
			{
				if(r.Last == idx)
					indexRangeList.RemoveAt(i);
				else
					r.First++;
				return;
			}
			// else, end of a range
			if(r.Last == idx)
			{
				r.Last--;
				return;
			}
			// else, middle of a range
			IndexRange tmp = new IndexRange(-1);		
			indexRangeList.Insert(i, tmp);
			tmp.First = r.First;
			tmp.Last = idx - 1;
			r.First = idx + 1;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Compares ranges as a set, ignoring order. Casting a non-IndexRangeList argument throws.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == this) return true;
			IndexRangeList r = (IndexRangeList)obj;
			if(count != r.count) return false;
			if(indexRangeList.Count != r.indexRangeList.Count) return false;
			for(int i = 0 ; i < indexRangeList.Count ; i++)
			{
				IndexRange r1 = (IndexRange)indexRangeList[i];

				bool passed = false;
				for(int j = 0 ; j < indexRangeList.Count ; j++)
				{
					IndexRange r2 = (IndexRange)r.indexRangeList[j];
					passed = r1.First == r2.First && r1.Last == r2.Last;
					if(passed)
					{
						break;
					}
				}
				if(!passed)
					return false;
			}
			return true;
		}
		 
		public override string ToString()
		{
			string txt = "";
			foreach(IndexRange m in indexRangeList)
				txt += "[" + m.First + "-" + m.Last + "] ";
			return  "(" + count + ") " + txt;
		}

		public bool Contains(int val)
		{
			for(int i = 0 ; i < indexRangeList.Count ; i++)
			{
				if(((IndexRange)indexRangeList[i]).Contains(val))
					return true;
			}
			return false;
		}
	}
}
