/*
 * Small component-wise Vector3 helpers and AxisAlignedBox queries used by the LOD code: size and
 * half-size, box overlap, point containment and ray hit distance. Each query works only on the
 * box's minimum and maximum corners and its center.
 */
using System;
using System.Linq;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.LOD
{
    public static class VextorExtensions
    {
        /// <summary>
        /// Multiplies component by component, which is not a dot or cross product.
        /// </summary>
        public static Vector3 Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
        public static Vector3 Min(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        }
        public static Vector3 Max(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        }
        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).Length;
        }
        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.Dot(b);
        }
        public static Vector3 Normalized(this Vector3 a)
        {
            var temp = a;
            temp.Normalize();
            return temp;
        }
    }
    public static class AxisAlignedExtensions
    {

        public static Vector3 center(this AxisAlignedBox box) => box.Center;
        public static Vector3 size(this AxisAlignedBox box) => box.maxVector - box.minVector;
        /// <summary>
        /// Half of the Extents for each axis
        /// </summary>
        public static Vector3 extents(this AxisAlignedBox box) => (box.maxVector - box.minVector) * 0.5f;
        /// <summary>
        /// Two boxes overlap only when, on every axis, the distance between their centers is at
        /// most the sum of their half-sizes. Because the test uses &lt;=, boxes that only touch on
        /// a face count as intersecting.
        /// </summary>
        public static bool Intersects(this AxisAlignedBox lhs, AxisAlignedBox b)
        {
            var dist = lhs.Center - b.Center;
            Vector3 lext = extents(lhs);
            Vector3 rext = extents(b);
            var intersectionX = Math.Abs(dist.x) <= (lext.x + rext.x);
            var intersectionY = Math.Abs(dist.y) <= (lext.y + rext.y);
            var intersectionZ = Math.Abs(dist.z) <= (lext.z + rext.z);
            return intersectionX && intersectionY && intersectionZ;
        }
        /// <summary>
        /// Both bounds are inclusive, so a point lying on a face or corner of the box is contained.
        /// </summary>
        public static bool Contains(this AxisAlignedBox box, Vector3 b)
        {
            Vector3 gt = box.Minimum;
            Vector3 lt = box.Maximum;

            return b.x >= gt.x && b.x <= lt.x
                && b.y >= gt.y && b.y <= lt.y
                && b.z >= gt.z && b.z <= lt.z;
        }
        /// <summary>
        /// AABB-Ray test. From Cyrus & Beck
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="dist"></param>
        /// <returns></returns>
        public static bool IntersectRay(this AxisAlignedBox box, Ray ray, out float dist)
        {
            dist = 0;

            Vector3 eye = ray.Origin;
            // A zero direction component divides to an infinity in float arithmetic. That axis's
            // range then becomes unbounded, as long as the origin lies strictly between its
            // planes.
            var invDir = new Vector3(1f / ray.Direction.x, 1f / ray.Direction.y, 1f / ray.Direction.z);
            int[] sign = new int[3];
            // When the direction on an axis is negative, the ray reaches the maximum plane first.
            // The sign entry (1) then selects bnds[1] as the near bound and bnds[0] as the far
            // one.
            sign[0] = invDir.x < 0 ? 1 : 0;
            sign[1] = invDir.y < 0 ? 1 : 0;
            sign[2] = invDir.z < 0 ? 1 : 0;

            Vector3[] bnds = new Vector3[2] { box.Minimum, box.Maximum };


            float tmin = (bnds[sign[0]].x - eye.x) * invDir.x;
            float tmax = (bnds[1 - sign[0]].x - eye.x) * invDir.x;
            float tymin = (bnds[sign[1]].y - eye.y) * invDir.y;
            float tymax = (bnds[1 - sign[1]].y - eye.y) * invDir.y;
            // The x and y ranges must overlap; otherwise the ray passes beside the box.
            if ((tmin > tymax) || (tymin > tmax))
                return false;
            if (tymin > tmin)
                tmin = tymin;
            if (tymax < tmax)
                tmax = tymax;
            var tzmin = (bnds[sign[2]].z - eye.z) * invDir.z;
            var tzmax = (bnds[1 - sign[2]].z - eye.z) * invDir.z;
            if ((tmin > tzmax) || (tzmin > tmax))
                return false;
            if (tzmin > tmin)
                tmin = tzmin;
            if (tzmax < tmax)
                tmax = tzmax;
            // The whole range lies behind the origin, so the box is behind the ray.
            if (tmax < 0)
                return false;
            // Example: box (0,0,0) to (2,2,2), origin (-1,1,1), direction (1,0,0). X gives tmin 1
            // and tmax 3, while y and z give -inf to +inf, so the result is dist 1. If the origin
            // is inside the box, tmin is negative and dist is clamped to 0.
            dist = Math.Max(tmin, 0f);
            return true;
        }
    }
}
