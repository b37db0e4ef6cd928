/*
 * Growable array: Add doubles the buffer when full, or makes 32 slots if it is empty, and ToArray
 * returns an array of exactly Count items, trimming the buffer to it.
 */
using System;

namespace Weldatix.Open3D.Storage.LWO
{
	/// <summary>
	/// Description of SmartArray.
	/// </summary>
	public class SmartArray<T>
	{
		int count;
		public int Count{get{return count;}}
		T[] list = new T[32];
		
		public SmartArray( )
		{
			
		}
		
		public void Add(T t)
		{
			if(count == list.Length)
			{
				T[] newBuffer = new T[list.Length == 0 ? 32 : list.Length*2];
				Array.Copy(list,newBuffer,count);
				list = null;
				list = newBuffer;
			}
			list[count++] = t;
		}
		
		public T[] ToArray()
		{
			if(count != list.Length)
			{
				T[] newBuffer = new T[count];
				Array.Copy(list,newBuffer,count);
				list = null;
				list = newBuffer;
			}
			return list;		
		}
	}
}
