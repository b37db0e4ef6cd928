// Stand-in for Autodesk.Max (the 3ds Max host's .NET API): points, quaternions, matrices and boxes.
// Matrices are 3ds Max's 4x3 row matrices: a point is a row vector, p' = p * M, the fourth row is the
// translation; A.Multiply(B) applies A, then B.
using System;

namespace Autodesk.Max
{
    public interface IPoint3
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        float Length { get; }
        IPoint3 MultiplyBy(float f);
        /// <summary>0 when every component is within epsilon of p's.</summary>
        int Equals(IPoint3 p, float epsilon);
    }

    public interface IPoint4
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        float W { get; set; }
        IPoint4 MultiplyBy(float f);
        int Equals(IPoint4 p, float epsilon);
    }

    public interface IQuat
    {
        float X { get; }
        float Y { get; }
        float Z { get; }
        float W { get; }
    }

    public interface IScaleValue
    {
        IPoint3 S { get; }
    }

    public interface IMatrix3
    {
        IPoint3 Trans { get; }
        IPoint3 PointTransform(IPoint3 p);
        void Invert();
        IMatrix3 Multiply(IMatrix3 m);
        void IdentityMatrix();
        void PreTranslate(IPoint3 p);
    }

    public interface IGMatrix
    {
        void SetRow(int row, IPoint4 p);
        IMatrix3 ExtractMatrix3();
    }

    public interface IAffineParts
    {
        IPoint3 T { get; }
        IQuat Q { get; }
        IPoint3 K { get; }
    }

    public interface IBox3
    {
        IPoint3 Min { get; }
        IPoint3 Max { get; }
        IPoint3 Pmin { set; }
        IPoint3 Pmax { set; }
    }

    public class Point3 : IPoint3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Point3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float Length { get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public IPoint3 MultiplyBy(float f) { X *= f; Y *= f; Z *= f; return this; }

        public int Equals(IPoint3 p, float epsilon)
        {
            return Math.Abs(X - p.X) <= epsilon && Math.Abs(Y - p.Y) <= epsilon && Math.Abs(Z - p.Z) <= epsilon ? 0 : 1;
        }
    }

    public class Point4 : IPoint4
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; }

        public Point4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public IPoint4 MultiplyBy(float f) { X *= f; Y *= f; Z *= f; W *= f; return this; }

        public int Equals(IPoint4 p, float epsilon)
        {
            return Math.Abs(X - p.X) <= epsilon && Math.Abs(Y - p.Y) <= epsilon && Math.Abs(Z - p.Z) <= epsilon && Math.Abs(W - p.W) <= epsilon ? 0 : 1;
        }
    }

    public class Quat : IQuat
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; } = 1;
    }

    public class ScaleValue : IScaleValue
    {
        public IPoint3 S { get; set; } = new Point3(1, 1, 1);
    }

    public class Matrix3 : IMatrix3
    {
        public float[,] M = new float[4, 3];

        /// <summary>The identity.</summary>
        public Matrix3() { IdentityMatrix(); }

        public Matrix3(IPoint3 u, IPoint3 v, IPoint3 n, IPoint3 t)
        {
            IPoint3[] rows = { u, v, n, t };
            for (int r = 0; r < 4; r++) { M[r, 0] = rows[r].X; M[r, 1] = rows[r].Y; M[r, 2] = rows[r].Z; }
        }

        public Matrix3(Matrix3 m) { Set(m); }

        public static Matrix3 Translation(float x, float y, float z)
        {
            Matrix3 m = new Matrix3();
            m.M[3, 0] = x; m.M[3, 1] = y; m.M[3, 2] = z;
            return m;
        }

        public void Set(Matrix3 m) { Array.Copy(m.M, M, 12); }

        public IPoint3 Trans { get { return new Point3(M[3, 0], M[3, 1], M[3, 2]); } }

        public IPoint3 PointTransform(IPoint3 p)
        {
            return new Point3(p.X * M[0, 0] + p.Y * M[1, 0] + p.Z * M[2, 0] + M[3, 0],
                              p.X * M[0, 1] + p.Y * M[1, 1] + p.Z * M[2, 1] + M[3, 1],
                              p.X * M[0, 2] + p.Y * M[1, 2] + p.Z * M[2, 2] + M[3, 2]);
        }

        public IMatrix3 Multiply(IMatrix3 other)
        {
            Matrix3 b = (Matrix3)other;
            Matrix3 r = new Matrix3();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 3; j++)
                    r.M[i, j] = M[i, 0] * b.M[0, j] + M[i, 1] * b.M[1, j] + M[i, 2] * b.M[2, j] + (i == 3 ? b.M[3, j] : 0);
            return r;
        }

        public void Invert()
        {
            float a = M[0, 0], b = M[0, 1], c = M[0, 2], d = M[1, 0], e = M[1, 1], f = M[1, 2], g = M[2, 0], h = M[2, 1], k = M[2, 2];
            float det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            float[,] inv = new float[4, 3];
            inv[0, 0] = (e * k - f * h) / det; inv[0, 1] = (c * h - b * k) / det; inv[0, 2] = (b * f - c * e) / det;
            inv[1, 0] = (f * g - d * k) / det; inv[1, 1] = (a * k - c * g) / det; inv[1, 2] = (c * d - a * f) / det;
            inv[2, 0] = (d * h - e * g) / det; inv[2, 1] = (b * g - a * h) / det; inv[2, 2] = (a * e - b * d) / det;
            for (int j = 0; j < 3; j++)
                inv[3, j] = -(M[3, 0] * inv[0, j] + M[3, 1] * inv[1, j] + M[3, 2] * inv[2, j]);
            M = inv;
        }

        public void IdentityMatrix()
        {
            M = new float[4, 3];
            M[0, 0] = M[1, 1] = M[2, 2] = 1;
        }

        public void PreTranslate(IPoint3 p)
        {
            Set((Matrix3)Translation(p.X, p.Y, p.Z).Multiply(this));
        }

        public static Matrix3 FromQuat(IQuat q)
        {
            Matrix3 m = new Matrix3();
            float x = q.X, y = q.Y, z = q.Z, w = q.W;
            m.M[0, 0] = 1 - 2 * (y * y + z * z); m.M[0, 1] = 2 * (x * y + w * z); m.M[0, 2] = 2 * (x * z - w * y);
            m.M[1, 0] = 2 * (x * y - w * z); m.M[1, 1] = 1 - 2 * (x * x + z * z); m.M[1, 2] = 2 * (y * z + w * x);
            m.M[2, 0] = 2 * (x * z + w * y); m.M[2, 1] = 2 * (y * z - w * x); m.M[2, 2] = 1 - 2 * (x * x + y * y);
            return m;
        }

        /// <summary>The rotation of a pure rotation matrix, as FromQuat builds it.</summary>
        public static IQuat ToQuat(Matrix3 m)
        {
            Quat q = new Quat();
            float t = m.M[0, 0] + m.M[1, 1] + m.M[2, 2];
            if (t > 0)
            {
                float s = (float)Math.Sqrt(t + 1) * 2;
                q.W = s / 4; q.X = (m.M[1, 2] - m.M[2, 1]) / s; q.Y = (m.M[2, 0] - m.M[0, 2]) / s; q.Z = (m.M[0, 1] - m.M[1, 0]) / s;
            }
            else if (m.M[0, 0] > m.M[1, 1] && m.M[0, 0] > m.M[2, 2])
            {
                float s = (float)Math.Sqrt(1 + m.M[0, 0] - m.M[1, 1] - m.M[2, 2]) * 2;
                q.X = s / 4; q.W = (m.M[1, 2] - m.M[2, 1]) / s; q.Y = (m.M[0, 1] + m.M[1, 0]) / s; q.Z = (m.M[2, 0] + m.M[0, 2]) / s;
            }
            else if (m.M[1, 1] > m.M[2, 2])
            {
                float s = (float)Math.Sqrt(1 + m.M[1, 1] - m.M[0, 0] - m.M[2, 2]) * 2;
                q.Y = s / 4; q.W = (m.M[2, 0] - m.M[0, 2]) / s; q.X = (m.M[0, 1] + m.M[1, 0]) / s; q.Z = (m.M[1, 2] + m.M[2, 1]) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1 + m.M[2, 2] - m.M[0, 0] - m.M[1, 1]) * 2;
                q.Z = s / 4; q.W = (m.M[0, 1] - m.M[1, 0]) / s; q.X = (m.M[2, 0] + m.M[0, 2]) / s; q.Y = (m.M[1, 2] + m.M[2, 1]) / s;
            }
            return q;
        }
    }

    /// <summary>A general 4x4 matrix; ExtractMatrix3 keeps the first three columns.</summary>
    public class GMatrix : IGMatrix
    {
        private float[,] m = new float[4, 4];

        public void SetRow(int row, IPoint4 p) { m[row, 0] = p.X; m[row, 1] = p.Y; m[row, 2] = p.Z; m[row, 3] = p.W; }

        public IMatrix3 ExtractMatrix3()
        {
            Matrix3 r = new Matrix3();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 3; j++)
                    r.M[i, j] = m[i, j];
            return r;
        }
    }

    public class AffineParts : IAffineParts
    {
        public IPoint3 T { get; set; } = new Point3(0, 0, 0);
        public IQuat Q { get; set; } = new Quat();
        public IPoint3 K { get; set; } = new Point3(1, 1, 1);
    }

    /// <summary>Starts empty: Min above Max, so the first point taken in becomes both.</summary>
    public class Box3 : IBox3
    {
        private Point3 min = new Point3(1e30f, 1e30f, 1e30f);
        private Point3 max = new Point3(-1e30f, -1e30f, -1e30f);

        public IPoint3 Min { get { return new Point3(min.X, min.Y, min.Z); } }
        public IPoint3 Max { get { return new Point3(max.X, max.Y, max.Z); } }
        public IPoint3 Pmin { set { min = new Point3(value.X, value.Y, value.Z); } }
        public IPoint3 Pmax { set { max = new Point3(value.X, value.Y, value.Z); } }
    }
}
