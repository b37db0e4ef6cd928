/*
 * Growable list of face indices: Add appends, and FaceList entries past Size are unused.
 */
using System;

namespace Weldatix.Open3D.Storage
{
	using i32 = Int32;

	internal class GeomUtilsVertexStorage
	{
		public int[] FaceList;
		public int Size;

		public GeomUtilsVertexStorage() {
			FaceList = new int[8];
			Size = 0;
		}
		public void Add(int faceIdx)
		{
			if (Size == FaceList.Length)
			{
				// Doubling when full: the ninth Add grows 8 slots to 16 and copies the first 8.
				int[] NewList = new int[Size * 2];
				for (i32 i = 0; i < Size; i++)
				{
					NewList[i] = FaceList[i];
				}
				FaceList = NewList;
			}
			FaceList[Size++] = faceIdx;
		}
	}
}
