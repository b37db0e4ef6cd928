using System;

namespace Weldatix.Open3D.MathLib
{
    /// <summary>
    /// A 4x4 transformation matrix, rows first (m03 is row 0, column 3). Points are column
    /// vectors, so the translation sits in m03, m13 and m23.
    /// </summary>
    public struct Matrix4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static readonly Matrix4 Identity = new Matrix4(1, 0, 0, 0,
                                                              0, 1, 0, 0,
                                                              0, 0, 1, 0,
                                                              0, 0, 0, 1);

        public Matrix4(float m00, float m01, float m02, float m03,
                       float m10, float m11, float m12, float m13,
                       float m20, float m21, float m22, float m23,
                       float m30, float m31, float m32, float m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
            this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
            this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
            this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }

        /// <summary>
        /// val[row, column].
        /// </summary>
        public Matrix4(float[,] val)
            : this(val[0, 0], val[0, 1], val[0, 2], val[0, 3],
                   val[1, 0], val[1, 1], val[1, 2], val[1, 3],
                   val[2, 0], val[2, 1], val[2, 2], val[2, 3],
                   val[3, 0], val[3, 1], val[3, 2], val[3, 3])
        {
        }

        public float this[int row, int col]
        {
            get
            {
                switch (row * 4 + col)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
                }
                throw new IndexOutOfRangeException("Matrix4 has no element [" + row + "," + col + "]");
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: m00 = value; return; case 1: m01 = value; return; case 2: m02 = value; return; case 3: m03 = value; return;
                    case 4: m10 = value; return; case 5: m11 = value; return; case 6: m12 = value; return; case 7: m13 = value; return;
                    case 8: m20 = value; return; case 9: m21 = value; return; case 10: m22 = value; return; case 11: m23 = value; return;
                    case 12: m30 = value; return; case 13: m31 = value; return; case 14: m32 = value; return; case 15: m33 = value; return;
                }
                throw new IndexOutOfRangeException("Matrix4 has no element [" + row + "," + col + "]");
            }
        }

        public Vector3 Translation
        {
            get { return new Vector3(m03, m13, m23); }
            set { m03 = value.x; m13 = value.y; m23 = value.z; }
        }

        /// <summary>
        /// The diagonal m00, m11, m22.
        /// </summary>
        public Vector3 Scale
        {
            get { return new Vector3(m00, m11, m22); }
            set { m00 = value.x; m11 = value.y; m22 = value.z; }
        }

        /// <summary>
        /// The rotation in the upper 3x3 part, with no translation.
        /// </summary>
        public static Matrix4 FromMatrix3(Matrix3 m)
        {
            return new Matrix4(m.m00, m.m01, m.m02, 0,
                               m.m10, m.m11, m.m12, 0,
                               m.m20, m.m21, m.m22, 0,
                               0, 0, 0, 1);
        }

        public Matrix4 Transpose()
        {
            return new Matrix4(m00, m10, m20, m30,
                               m01, m11, m21, m31,
                               m02, m12, m22, m32,
                               m03, m13, m23, m33);
        }

        /// <summary>
        /// The inverse by cofactors; a singular matrix gives infinities or NaN.
        /// </summary>
        public Matrix4 Inverse()
        {
            // 2x2 minors of the lower two rows and of the upper two rows.
            float s0 = m20 * m31 - m21 * m30, s1 = m20 * m32 - m22 * m30, s2 = m20 * m33 - m23 * m30;
            float s3 = m21 * m32 - m22 * m31, s4 = m21 * m33 - m23 * m31, s5 = m22 * m33 - m23 * m32;
            float c0 = m00 * m11 - m01 * m10, c1 = m00 * m12 - m02 * m10, c2 = m00 * m13 - m03 * m10;
            float c3 = m01 * m12 - m02 * m11, c4 = m01 * m13 - m03 * m11, c5 = m02 * m13 - m03 * m12;

            float det = c0 * s5 - c1 * s4 + c2 * s3 + c3 * s2 - c4 * s1 + c5 * s0;
            float inv = 1.0f / det;

            return new Matrix4(
                ( m11 * s5 - m12 * s4 + m13 * s3) * inv,
                (-m01 * s5 + m02 * s4 - m03 * s3) * inv,
                ( m31 * c5 - m32 * c4 + m33 * c3) * inv,
                (-m21 * c5 + m22 * c4 - m23 * c3) * inv,

                (-m10 * s5 + m12 * s2 - m13 * s1) * inv,
                ( m00 * s5 - m02 * s2 + m03 * s1) * inv,
                (-m30 * c5 + m32 * c2 - m33 * c1) * inv,
                ( m20 * c5 - m22 * c2 + m23 * c1) * inv,

                ( m10 * s4 - m11 * s2 + m13 * s0) * inv,
                (-m00 * s4 + m01 * s2 - m03 * s0) * inv,
                ( m30 * c4 - m31 * c2 + m33 * c0) * inv,
                (-m20 * c4 + m21 * c2 - m23 * c0) * inv,

                (-m10 * s3 + m11 * s1 - m12 * s0) * inv,
                ( m00 * s3 - m01 * s1 + m02 * s0) * inv,
                (-m30 * c3 + m31 * c1 - m32 * c0) * inv,
                ( m20 * c3 - m21 * c1 + m22 * c0) * inv);
        }

        /// <summary>
        /// Copies the 16 values into arr, row by row.
        /// </summary>
        public void MakeFloatArray(float[] arr)
        {
            arr[0] = m00;  arr[1] = m01;  arr[2] = m02;  arr[3] = m03;
            arr[4] = m10;  arr[5] = m11;  arr[6] = m12;  arr[7] = m13;
            arr[8] = m20;  arr[9] = m21;  arr[10] = m22; arr[11] = m23;
            arr[12] = m30; arr[13] = m31; arr[14] = m32; arr[15] = m33;
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            Matrix4 r = new Matrix4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        /// <summary>
        /// Transforms the point (x, y, z, 1) and divides by the resulting w.
        /// </summary>
        public static Vector3 operator *(Matrix4 m, Vector3 v)
        {
            float w = 1.0f / (m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33);
            return new Vector3((m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03) * w,
                               (m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13) * w,
                               (m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23) * w);
        }

        public static bool operator ==(Matrix4 a, Matrix4 b)
        {
            for (int i = 0; i < 16; i++)
                if (a[i / 4, i % 4] != b[i / 4, i % 4])
                    return false;
            return true;
        }

        public static bool operator !=(Matrix4 a, Matrix4 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix4 && this == (Matrix4)obj;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < 16; i++)
                hash = hash * 31 + this[i / 4, i % 4].GetHashCode();
            return hash;
        }
    }
}
