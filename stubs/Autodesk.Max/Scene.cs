// Stand-in for Autodesk.Max (the 3ds Max host's .NET API): the scene. A Node has a name, children, a
// world transform (TM), an object (a TriObject holding a Mesh), a material (StdMat), and its selected and
// hidden states. A Mesh holds vertices, triangles with material ids, and one UV channel (TVerts/TvFace).
// Objects are not animated: every time gives the same transforms.
using System;
using System.Collections.Generic;

namespace Autodesk.Max
{
    public interface IReferenceMaker
    {
        void DeleteMe();
    }

    public interface IObject
    {
        SClass_ID SuperClassID { get; }
        IClass_ID ClassID { get; }
        int CanConvertToType(IClass_ID cid);
        IObject ConvertToType(int t, IClass_ID cid);
    }

    public interface ITriObject : IObject
    {
        IMesh Mesh_ { get; }
    }

    public interface IObjectState
    {
        IObject Obj { get; }
    }

    public class ObjectState : IObjectState
    {
        public IObject Obj { get; set; }
    }

    public interface IControl
    {
        object GetInterface(InterfaceID id);
    }

    public interface IModifier { }

    public interface IINode
    {
        string Name { get; }
        int NumberOfChildren { get; }
        IINode GetChildNode(int i);
        bool Selected { get; }
        bool IsObjectHidden { get; }
        IObjectState EvalWorldState(int t, bool evalHidden);
        IMatrix3 GetNodeTM(int t, IInterval valid);
        IMatrix3 GetParentTM(int t);
        IMatrix3 GetObjectTM(int t, IInterval valid);
        IMatrix3 GetObjTMAfterWSM(int t, IInterval valid);
        IInterval GetTimeRange(int flags);
        IPoint3 ObjOffsetPos { get; }
        IQuat ObjOffsetRot { get; }
        IScaleValue ObjOffsetScale { get; }
        IControl TMController { get; }
    }

    public class Node : IINode
    {
        private List<Node> children = new List<Node>();

        public Node Parent;
        public Matrix3 TM = new Matrix3();
        public IObject ObjectRef;
        public IMtl Mtl;

        public Node(string name) { Name = name; }

        public string Name { get; set; }
        public bool Selected { get; set; }
        public bool IsObjectHidden { get; set; }

        public Node AddChild(Node child)
        {
            child.Parent = this;
            children.Add(child);
            return child;
        }

        public int NumberOfChildren { get { return children.Count; } }
        public IINode GetChildNode(int i) { return children[i]; }

        public IObjectState EvalWorldState(int t, bool evalHidden) { return new ObjectState { Obj = ObjectRef }; }

        public IMatrix3 GetNodeTM(int t, IInterval valid) { return new Matrix3(TM); }
        public IMatrix3 GetParentTM(int t) { return Parent == null ? new Matrix3() : new Matrix3(Parent.TM); }
        public IMatrix3 GetObjectTM(int t, IInterval valid) { return new Matrix3(TM); }
        public IMatrix3 GetObjTMAfterWSM(int t, IInterval valid) { return new Matrix3(TM); }
        public IInterval GetTimeRange(int flags) { return ((IInterface7)GlobalInterface.Instance.COREInterface7).AnimRange; }

        public IPoint3 ObjOffsetPos { get { return new Point3(0, 0, 0); } }
        public IQuat ObjOffsetRot { get { return new Quat(); } }
        public IScaleValue ObjOffsetScale { get { return new ScaleValue(); } }
        public IControl TMController { get { return null; } }
    }

    public interface IFace
    {
        uint SmGroup { get; }
        uint GetVert(int i);
    }

    public class Face : IFace
    {
        public uint[] V;
        public int MatID;

        public Face(uint a, uint b, uint c, int matId = 0) { V = new uint[] { a, b, c }; MatID = matId; }

        public uint SmGroup { get; set; } = 1;
        public uint GetVert(int i) { return V[i]; }
    }

    public interface ITVFace
    {
        uint[] T { get; }
    }

    public class TVFace : ITVFace
    {
        public uint[] T { get; set; }

        public TVFace(uint a, uint b, uint c) { T = new uint[] { a, b, c }; }
    }

    public interface IRNormal
    {
        IPoint3 Normal { get; }
        uint SmGroup { get; }
    }

    public interface IRVertex
    {
        uint RFlags { get; }
        IRNormal Rn { get; }
        IRNormal Ern { get; }
    }

    /// <summary>A render vertex with no normals stored on it (RFlags 0), so the face normal is used.</summary>
    public class RVertex : IRVertex
    {
        public uint RFlags { get { return 0; } }
        public IRNormal Rn { get { return null; } }
        public IRNormal Ern { get { return null; } }
    }

    public interface IMeshNormalSpec
    {
        int NumNormals { get; }
        IPoint3 GetNormal(int face, int corner);
    }

    public interface IMesh
    {
        int NumVerts { get; }
        int NumFaces { get; }
        int NumTVerts { get; }
        int NumMaps { get; }
        bool MapSupport(int channel);
        IList<IFace> Faces { get; }
        IList<IPoint3> TVerts { get; }
        IList<ITVFace> TvFace { get; }
        int GetFaceMtlIndex(int face);
        IPoint3 GetVert(int i);
        void BuildNormals();
        IPoint3 FaceNormal(uint face, bool normalize);
        IMeshNormalSpec SpecifiedNormals { get; }
        IRVertex GetRVertPtr(int vert);
    }

    public class Mesh : IMesh
    {
        public List<IPoint3> Verts = new List<IPoint3>();
        private List<IFace> faces = new List<IFace>();
        private List<IPoint3> tverts = new List<IPoint3>();
        private List<ITVFace> tvFaces = new List<ITVFace>();
        private List<IPoint3> faceNormals = new List<IPoint3>();

        public int NumVerts { get { return Verts.Count; } }
        public int NumFaces { get { return faces.Count; } }
        public int NumTVerts { get { return tverts.Count; } }
        /// <summary>Channels 0 (vertex colours) and 1 (UVs), as in the host, whether the mesh has UVs or not.</summary>
        public int NumMaps { get { return 2; } }
        public bool MapSupport(int channel) { return channel < NumMaps; }
        public IList<IFace> Faces { get { return faces; } }
        public IList<IPoint3> TVerts { get { return tverts; } }
        public IList<ITVFace> TvFace { get { return tvFaces; } }
        public int GetFaceMtlIndex(int face) { return ((Face)faces[face]).MatID; }
        public IPoint3 GetVert(int i) { IPoint3 p = Verts[i]; return new Point3(p.X, p.Y, p.Z); }

        public void BuildNormals()
        {
            faceNormals.Clear();
            foreach (IFace f in faces)
            {
                IPoint3 a = Verts[(int)f.GetVert(0)], b = Verts[(int)f.GetVert(1)], c = Verts[(int)f.GetVert(2)];
                float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                Point3 n = new Point3(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
                float l = n.Length;
                faceNormals.Add(l > 0 ? n.MultiplyBy(1 / l) : n);
            }
        }

        public IPoint3 FaceNormal(uint face, bool normalize) { return faceNormals[(int)face]; }
        public IMeshNormalSpec SpecifiedNormals { get { return null; } }
        public IRVertex GetRVertPtr(int vert) { return new RVertex(); }
    }

    public interface IMtl
    {
        string Name { get; }
    }

    public interface IStdMat2 : IMtl
    {
        bool AmbDiffTexLock { get; }
        bool TwoSided { get; }
        bool Wire { get; }
        bool IsFaceted { get; }
        int Shading { get; }
    }

    /// <summary>A standard material: colours 0..1, specular level, glossiness, opacity and self-illumination 0..1.</summary>
    public class StdMat : IStdMat2
    {
        public string Name { get; set; }
        public IPoint3 Ambient = new Point3(0.6f, 0.6f, 0.6f);
        public IPoint3 Diffuse = new Point3(0.6f, 0.6f, 0.6f);
        public IPoint3 Specular = new Point3(0.9f, 0.9f, 0.9f);
        public float SpecularLevel;
        public float Glossiness = 0.1f;
        public float Opacity = 1;
        public float SelfIllum;

        public StdMat(string name) { Name = name; }

        public bool AmbDiffTexLock { get; set; } = true;
        public bool TwoSided { get; set; }
        public bool Wire { get; set; }
        public bool IsFaceted { get; set; }
        /// <summary>0 Phong, 1 Blinn.</summary>
        public int Shading { get; set; } = 1;
    }
}

namespace Autodesk.Max.Wrappers
{
    public class ReferenceMaker : IReferenceMaker
    {
        public bool Deleted;

        public void DeleteMe() { Deleted = true; }
    }

    /// <summary>A triangle-mesh object (class id 9,0), what the host converts geometry to.</summary>
    public class TriObject : ReferenceMaker, ITriObject
    {
        public static readonly IClass_ID TriObjectClassID = new Class_ID(9, 0);

        public TriObject(IMesh mesh) { Mesh_ = mesh; }

        public IMesh Mesh_ { get; private set; }
        public SClass_ID SuperClassID { get { return SClass_ID.GeomObject; } }
        public IClass_ID ClassID { get { return TriObjectClassID; } }
        public int CanConvertToType(IClass_ID cid) { return TriObjectClassID.Equals(cid) ? 1 : 0; }
        public IObject ConvertToType(int t, IClass_ID cid) { return CanConvertToType(cid) != 0 ? this : null; }
    }
}
