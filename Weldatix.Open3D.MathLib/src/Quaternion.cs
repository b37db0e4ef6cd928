using System;

namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// A rotation as a quaternion w + xi + yj + zk; new Quaternion(1, 0, 0, 0) is no rotation.
    /// </summary>
    public struct Quaternion
    {
        public float w;
        public float x;
        public float y;
        public float z;

        public static readonly Quaternion Zero = new Quaternion(0, 0, 0, 0);
        public static readonly Quaternion Identity = new Quaternion(1, 0, 0, 0);

        public Quaternion(float w, float x, float y, float z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Rotation by angle (radians) about axis, which must be unit length.
        /// </summary>
        public static Quaternion FromAngleAxis(float angle, Vector3 axis)
        {
            float half = 0.5f * angle;
            float sin = (float)Math.Sin(half);
            return new Quaternion((float)Math.Cos(half), sin * axis.x, sin * axis.y, sin * axis.z);
        }

        public Matrix3 ToRotationMatrix()
        {
            float tx = 2 * x, ty = 2 * y, tz = 2 * z;
            float twx = tx * w, twy = ty * w, twz = tz * w;
            float txx = tx * x, txy = ty * x, txz = tz * x;
            float tyy = ty * y, tyz = tz * y, tzz = tz * z;

            return new Matrix3(1 - (tyy + tzz), txy - twz, txz + twy,
                               txy + twz, 1 - (txx + tzz), tyz - twx,
                               txz - twy, tyz + twx, 1 - (txx + tyy));
        }

        /// <summary>
        /// Rotates the vector by this (unit) quaternion.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 uv = u.Cross(v);
            Vector3 uuv = u.Cross(uv);
            return v + (uv * q.w + uuv) * 2.0f;
        }

        public static bool operator ==(Quaternion a, Quaternion b)
        {
            return a.w == b.w && a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && this == (Quaternion)obj;
        }

        public override int GetHashCode()
        {
            return w.GetHashCode() ^ x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        }
    }
}
