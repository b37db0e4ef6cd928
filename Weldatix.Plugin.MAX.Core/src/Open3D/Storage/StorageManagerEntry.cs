/*
 * Pairs a reader or writer type with the format it handles, and sorts formats by their first
 * Formats entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Weldatix.Open3D.Storage
{
	internal class StorageManagerEntry
	{
		public Type objIOType;
		public ObjectFormat format;

		public StorageManagerEntry(Type objIOType, ObjectFormat format)
		{
			this.objIOType = objIOType;
			this.format = format;
		}
	}

	class FilterSorter : System.Collections.IComparer
	{

		/// <summary>
		/// The same reference returns 0 at once. Otherwise the two formats are ordered by comparing
		/// their first Formats entries.
		/// </summary>
		public int Compare(object x, object y)
		{
			if (x == y) return 0;   // If same object, return 0
			ObjectFormat firstFilt = x as ObjectFormat;
			ObjectFormat secondFilt = y as ObjectFormat;
			return firstFilt.Formats[0].CompareTo(secondFilt.Formats[0]);
		}
	}
}
