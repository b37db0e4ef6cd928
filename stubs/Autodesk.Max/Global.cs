// Stand-in for Autodesk.Max (the 3ds Max host's .NET API): the global interface and the core interface.
// GlobalInterface.Instance is the host: its core holds the scene (RootNode), the open file's name, the
// animation range (frames 0..100 at 160 ticks a frame), the prompt line (written to the console and kept
// in Prompts) and the plug-in classes registered with AddClass. The system unit is MasterScale metres.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Max.Plugins;
using M3 = Autodesk.Max.Matrix3;
using P3 = Autodesk.Max.Point3;
using AP = Autodesk.Max.AffineParts;

namespace Autodesk.Max
{
    public enum SClass_ID { GeomObject, SceneExport, Utility }

    public enum InterfaceID { }

    public interface IClass_ID
    {
        uint PartA { get; }
        uint PartB { get; }
    }

    public class Class_ID : IClass_ID
    {
        public uint PartA { get; private set; }
        public uint PartB { get; private set; }

        public Class_ID(uint a, uint b) { PartA = a; PartB = b; }

        public override bool Equals(object obj)
        {
            IClass_ID o = obj as IClass_ID;
            return o != null && o.PartA == PartA && o.PartB == PartB;
        }

        public override int GetHashCode() { return (int)(PartA ^ PartB); }
    }

    public interface IInterval
    {
        int Start { get; }
        int End { get; }
    }

    public class Interval : IInterval
    {
        public int Start { get; set; }
        public int End { get; set; }

        public Interval(int start, int end) { Start = start; End = end; }
    }

    public interface IActionItem
    {
        void Execute();
    }

    public interface IExpInterface { }

    public interface IIUtil { }

    public interface IInterface
    {
        IINode RootNode { get; }
        void AddClass(ClassDesc2 desc);
    }

    public interface IInterface7 : IInterface
    {
        IInterval AnimRange { get; }
    }

    public interface IInterface13 : IInterface7
    {
        void PushPrompt(string s);
        string CurFileName { get; }
        int Time { get; }
    }

    /// <summary>The host's core: scene, open file, time, prompt line and registered classes.</summary>
    public class CoreInterface : IInterface13
    {
        public Node Root = new Node("Scene Root");
        public List<string> Prompts = new List<string>();
        public List<ClassDesc2> Classes = new List<ClassDesc2>();

        public IINode RootNode { get { return Root; } }
        public IInterval AnimRange { get; set; } = new Interval(0, 100 * 160);
        /// <summary>Full path of the open scene file; empty for a scene never saved.</summary>
        public string CurFileName { get; set; } = "";
        public int Time { get; set; }

        public void PushPrompt(string s)
        {
            Prompts.Add(s);
            Console.WriteLine("[3ds Max] " + s);
        }

        public void AddClass(ClassDesc2 desc)
        {
            Classes.Add(desc);
        }
    }

    public class Class_IDFactory
    {
        public IClass_ID Create(uint a, uint b) { return new Class_ID(a, b); }
    }

    public class Point3Factory
    {
        public IPoint3 Create(float x, float y, float z) { return new Point3(x, y, z); }
    }

    public class Point4Factory
    {
        public IPoint4 Create(float x, float y, float z, float w) { return new Point4(x, y, z, w); }
    }

    public class AffinePartsFactory
    {
        public IAffineParts Create() { return new AffineParts(); }
    }

    public class Matrix3Factory
    {
        public IMatrix3 Create() { return new Matrix3(); }
        public IMatrix3 Create(IPoint3 u, IPoint3 v, IPoint3 n, IPoint3 t) { return new Matrix3(u, v, n, t); }
    }

    public class GMatrixFactory
    {
        public IGMatrix Create() { return new GMatrix(); }
    }

    public class Box3Factory
    {
        public IBox3 Create() { return new Box3(); }
    }

    public interface IGlobal
    {
        IInterface COREInterface { get; }
        IInterface7 COREInterface7 { get; }
        IInterface13 COREInterface13 { get; }
        IIGameScene IGameInterface { get; }
        IIGameConversionManager ConversionManager { get; }
        Class_IDFactory Class_ID { get; }
        Point3Factory Point3 { get; }
        Point4Factory Point4 { get; }
        AffinePartsFactory AffineParts { get; }
        Matrix3Factory Matrix3 { get; }
        GMatrixFactory GMatrix { get; }
        Box3Factory Box3 { get; }
        int TicksPerFrame { get; }
        double GetMasterScale(int type);
        IMatrix3 Inverse(IMatrix3 m);
        void MatrixMultiply(IMatrix3 result, IMatrix3 a, IMatrix3 b);
        void PreRotateMatrix(IMatrix3 m, IQuat q);
        void ApplyScaling(IMatrix3 m, IScaleValue s);
        void DecompAffine(IMatrix3 m, IAffineParts parts);
        void AngAxisFromQ(IQuat q, IntPtr angle, IPoint3 axis);
    }

    public class Global : IGlobal
    {
        public CoreInterface Core = new CoreInterface();
        /// <summary>Metres in one system unit.</summary>
        public double MasterScale = 1.0;

        private IGameScene igame = new IGameScene();
        private IGameConversionManagerImpl conversion = new IGameConversionManagerImpl();

        public IInterface COREInterface { get { return Core; } }
        public IInterface7 COREInterface7 { get { return Core; } }
        public IInterface13 COREInterface13 { get { return Core; } }
        public IIGameScene IGameInterface { get { return igame; } }
        public IIGameConversionManager ConversionManager { get { return conversion; } }
        public Class_IDFactory Class_ID { get; } = new Class_IDFactory();
        public Point3Factory Point3 { get; } = new Point3Factory();
        public Point4Factory Point4 { get; } = new Point4Factory();
        public AffinePartsFactory AffineParts { get; } = new AffinePartsFactory();
        public Matrix3Factory Matrix3 { get; } = new Matrix3Factory();
        public GMatrixFactory GMatrix { get; } = new GMatrixFactory();
        public Box3Factory Box3 { get; } = new Box3Factory();
        public int TicksPerFrame { get { return 160; } }

        /// <summary>The system unit in the unit type asked; the plug-in asks type 5, metres.</summary>
        public double GetMasterScale(int type)
        {
            if (type != 5)
                throw new NotSupportedException("unit type " + type);
            return MasterScale;
        }

        public IMatrix3 Inverse(IMatrix3 m)
        {
            M3 r = new M3((M3)m);
            r.Invert();
            return r;
        }

        public void MatrixMultiply(IMatrix3 result, IMatrix3 a, IMatrix3 b)
        {
            ((M3)result).Set((M3)a.Multiply(b));
        }

        public void PreRotateMatrix(IMatrix3 m, IQuat q)
        {
            ((M3)m).Set((M3)M3.FromQuat(q).Multiply(m));
        }

        public void ApplyScaling(IMatrix3 m, IScaleValue s)
        {
            M3 sc = new M3();
            sc.M[0, 0] = s.S.X; sc.M[1, 1] = s.S.Y; sc.M[2, 2] = s.S.Z;
            ((M3)m).Set((M3)m.Multiply(sc));
        }

        /// <summary>Translation, rotation and scale of a matrix without shear.</summary>
        public void DecompAffine(IMatrix3 m, IAffineParts parts)
        {
            M3 a = (M3)m;
            AP p = (AP)parts;
            p.T = a.Trans;
            float[] k = new float[3];
            M3 rot = new M3();
            for (int r = 0; r < 3; r++)
            {
                k[r] = (float)Math.Sqrt(a.M[r, 0] * a.M[r, 0] + a.M[r, 1] * a.M[r, 1] + a.M[r, 2] * a.M[r, 2]);
                for (int c = 0; c < 3; c++)
                    rot.M[r, c] = k[r] == 0 ? 0 : a.M[r, c] / k[r];
            }
            p.K = new P3(k[0], k[1], k[2]);
            p.Q = M3.ToQuat(rot);
        }

        /// <summary>Writes the angle (radians, a float) at the given address and the axis into axis.</summary>
        public void AngAxisFromQ(IQuat q, IntPtr angle, IPoint3 axis)
        {
            float w = Math.Max(-1f, Math.Min(1f, q.W));
            float a = 2f * (float)Math.Acos(w);
            float s = (float)Math.Sqrt(1 - w * w);
            if (s < 1e-6f) { axis.X = 1; axis.Y = 0; axis.Z = 0; }
            else { axis.X = q.X / s; axis.Y = q.Y / s; axis.Z = q.Z / s; }
            Marshal.Copy(new float[] { a }, 0, angle, 1);
        }
    }

    public static class GlobalInterface
    {
        /// <summary>The running host; a new one starts with an empty scene.</summary>
        public static IGlobal Instance = new Global();
    }
}
