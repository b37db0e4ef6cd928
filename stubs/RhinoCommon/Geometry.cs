// Stand-in for RhinoCommon (the Rhino host's .NET API): meshes, meshing parameters and transforms.
// A mesh holds its vertices, triangle/quad faces and texture coordinates in lists; meshing parameters
// are plain values (the stand-in's objects are meshes already, so nothing is tessellated).
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct Point2f
    {
        public Point2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>A triangle repeats its third index as the fourth (C == D).</summary>
    public struct MeshFace
    {
        int a, b, c, d;

        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }

        public MeshFace(int a, int b, int c, int d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public bool IsTriangle { get { return c == d; } }
        public bool IsQuad { get { return c != d; } }

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return a;
                    case 1: return b;
                    case 2: return c;
                    case 3: return d;
                }
                throw new IndexOutOfRangeException();
            }
        }
    }

    public class Mesh
    {
        public Mesh()
        {
            Vertices = new MeshVertexList();
            Faces = new MeshFaceList();
            TextureCoordinates = new MeshTextureCoordinateList();
        }

        public MeshVertexList Vertices { get; private set; }
        public MeshFaceList Faces { get; private set; }
        public MeshTextureCoordinateList TextureCoordinates { get; private set; }

        public Mesh DuplicateMesh()
        {
            Mesh m = new Mesh();
            m.Vertices.points.AddRange(Vertices.points);
            m.Faces.faces.AddRange(Faces.faces);
            m.TextureCoordinates.uvs.AddRange(TextureCoordinates.uvs);
            return m;
        }

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.points.Count; i++)
                Vertices.points[i] = xform.Apply(Vertices.points[i]);
            return true;
        }
    }

    public enum MeshingParameterTextureRange
    {
        Unset = 0,
        UnpackedUnscaledNormalized = 1,
        PackedScaledNormalized = 2
    }

    public class MeshingParameters
    {
        public MeshingParameters()
        {
            GridAmplification = 1;
            GridAngle = Math.PI / 9;
            GridAspectRatio = 6;
            GridMinCount = 16;
            RefineGrid = true;
            RefineAngle = Math.PI / 9;
            ClosedObjectPostProcess = true;
            RelativeTolerance = 0.3;
            TextureRange = MeshingParameterTextureRange.PackedScaledNormalized;
        }

        public double GridAngle { get; set; }
        public double GridAspectRatio { get; set; }
        public double MinimumEdgeLength { get; set; }
        public double MaximumEdgeLength { get; set; }
        public double Tolerance { get; set; }
        public int GridMinCount { get; set; }
        public bool SimplePlanes { get; set; }
        public bool RefineGrid { get; set; }
        public double RefineAngle { get; set; }
        public bool JaggedSeams { get; set; }
        public bool ComputeCurvature { get; set; }
        public bool ClosedObjectPostProcess { get; set; }
        public double GridAmplification { get; set; }
        public int GridMaxCount { get; set; }
        public double MinimumTolerance { get; set; }
        public double RelativeTolerance { get; set; }
        public MeshingParameterTextureRange TextureRange { get; set; }
    }

    /// <summary>A 4x4 matrix acting on column vectors (row r, column c in m[r, c]).</summary>
    public struct Transform
    {
        double[,] m;

        public static Transform Identity
        {
            get
            {
                Transform t = new Transform();
                t.m = new double[4, 4];
                for (int i = 0; i < 4; i++)
                    t.m[i, i] = 1;
                return t;
            }
        }

        /// <summary>By Gaussian elimination with partial pivoting.</summary>
        public double Determinant
        {
            get
            {
                double[,] a = (double[,])(m ?? Identity.m).Clone();
                double det = 1;
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                        if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                            p = r;
                    if (a[p, c] == 0)
                        return 0;
                    if (p != c)
                    {
                        det = -det;
                        for (int k = 0; k < 4; k++)
                        {
                            double t = a[p, k]; a[p, k] = a[c, k]; a[c, k] = t;
                        }
                    }
                    det *= a[c, c];
                    for (int r = c + 1; r < 4; r++)
                    {
                        double f = a[r, c] / a[c, c];
                        for (int k = c; k < 4; k++)
                            a[r, k] -= f * a[c, k];
                    }
                }
                return det;
            }
        }

        public static Transform Translation(double dx, double dy, double dz)
        {
            Transform t = Identity;
            t.m[0, 3] = dx;
            t.m[1, 3] = dy;
            t.m[2, 3] = dz;
            return t;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[,] x = a.m ?? Identity.m, y = b.m ?? Identity.m;
            Transform t = new Transform();
            t.m = new double[4, 4];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++)
                        t.m[r, c] += x[r, k] * y[k, c];
            return t;
        }

        internal float[] Apply(float[] p)
        {
            double[,] a = m ?? Identity.m;
            double[] r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = a[i, 0] * p[0] + a[i, 1] * p[1] + a[i, 2] * p[2] + a[i, 3];
            double w = r[3] == 0 ? 1 : r[3];
            return new float[] { (float)(r[0] / w), (float)(r[1] / w), (float)(r[2] / w) };
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        internal readonly List<float[]> points = new List<float[]>();

        public int Count { get { return points.Count; } }

        public int Add(float x, float y, float z)
        {
            points.Add(new float[] { x, y, z });
            return points.Count - 1;
        }

        /// <summary>x, y, z of each vertex in turn.</summary>
        public float[] ToFloatArray()
        {
            float[] a = new float[points.Count * 3];
            for (int i = 0; i < points.Count; i++)
                Array.Copy(points[i], 0, a, i * 3, 3);
            return a;
        }
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly List<MeshFace> faces = new List<MeshFace>();

        public int TriangleCount { get { return faces.FindAll(f => f.IsTriangle).Count; } }
        public int QuadCount { get { return faces.FindAll(f => f.IsQuad).Count; } }

        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            faces.Add(new MeshFace(vertex1, vertex2, vertex3));
            return faces.Count - 1;
        }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            faces.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return faces.Count - 1;
        }

        public IEnumerator<MeshFace> GetEnumerator() { return faces.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return faces.GetEnumerator(); }
    }

    public class MeshTextureCoordinateList
    {
        internal readonly List<Point2f> uvs = new List<Point2f>();

        public int Count { get { return uvs.Count; } }
        public Point2f this[int index] { get { return uvs[index]; } }

        public int Add(float s, float t)
        {
            uvs.Add(new Point2f(s, t));
            return uvs.Count - 1;
        }
    }
}
