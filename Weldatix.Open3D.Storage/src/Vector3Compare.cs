using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Geometry3D
{
    /// <summary>
    /// Orders positions by x, then y, then z, so that ObjectLayer.JoinDuplicateVertices finds
    /// vertices with equal coordinates in a SortedList.
    /// </summary>
    public class Vector3Compare : IComparer<Vector3>
    {
        public int Compare(Vector3 a, Vector3 b)
        {
            int c = a.x.CompareTo(b.x);
            if (c != 0) return c;
            c = a.y.CompareTo(b.y);
            if (c != 0) return c;
            return a.z.CompareTo(b.z);
        }
    }
}
