// Stand-in for RMA.Rhino of Rhino_DotNET (the Rhino 4 host's .NET API): the document, its layer table and
// objects, the object iterator and the meshing calls of RhUtil. An MRhinoDoc is a view of a document of
// the RhinoCommon stand-in (in Rhino both APIs wrap the same native document): WrapNativePointer takes the
// pointer that Rhino.Runtime.Interop.NativeRhinoDocPointer hands out and gives that document's one MRhinoDoc.
// What RhinoCommon's stand-in has no place for is kept here: each layer's material and the render mesh
// settings of the document and its objects. The stand-in's layers are all visible.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RMA.OpenNURBS;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace RMA.Rhino
{
    public class MRhinoDoc
    {
        static readonly ConditionalWeakTable<RhinoDoc, MRhinoDoc> docs = new ConditionalWeakTable<RhinoDoc, MRhinoDoc>();

        internal readonly RhinoDoc doc;
        readonly Dictionary<RhinoObject, MRhinoObject> objects = new Dictionary<RhinoObject, MRhinoObject>();
        readonly MRhinoDocProperties properties = new MRhinoDocProperties();

        MRhinoDoc(RhinoDoc doc)
        {
            this.doc = doc;
            m_layer_table = new MRhinoLayerTable(this);
        }

        internal static MRhinoDoc Of(RhinoDoc doc)
        {
            return doc == null ? null : docs.GetValue(doc, d => new MRhinoDoc(d));
        }

        /// <summary>The document behind a native document pointer (a GCHandle of the RhinoCommon document).</summary>
        public static MRhinoDoc WrapNativePointer(IntPtr pointer, bool bConst, bool bDeleteOnDispose)
        {
            return Of((RhinoDoc)GCHandle.FromIntPtr(pointer).Target);
        }

        public MRhinoLayerTable m_layer_table { get; private set; }

        public IOn.unit_system UnitSystem()
        {
            return (IOn.unit_system)(int)doc.ModelUnitSystem;
        }

        public MRhinoDocProperties Properties()
        {
            return properties;
        }

        /// <summary>Empty when the document was never saved.</summary>
        public string GetPathName()
        {
            return doc.Path ?? "";
        }

        /// <summary>The objects on the layer (an empty array when there are none); returns their count.</summary>
        public int LookupObject(IRhinoLayer layer, ref MRhinoObject[] objectList)
        {
            objectList = doc.Objects.FindByLayer(((MRhinoLayer)layer).layer).Select(Object).ToArray();
            return objectList.Length;
        }

        internal MRhinoObject Object(RhinoObject obj)
        {
            MRhinoObject o;
            if (!objects.TryGetValue(obj, out o))
                objects[obj] = o = new MRhinoObject(this, obj);
            return o;
        }

        /// <summary>
        /// Host's side: writes the document through the loaded RMA file-export plug-in that lists the
        /// file's extension (as Rhino's Export command does).
        /// </summary>
        public bool Export(string filePath)
        {
            return MRhinoPlugIn.Export(this, filePath);
        }
    }

    public class MRhinoDocProperties
    {
        readonly OnMeshParameters renderMeshSettings = new OnMeshParameters();

        public IOnMeshParameters RenderMeshSettings()
        {
            return renderMeshSettings;
        }
    }

    public interface IRhinoMaterial
    {
    }

    public class MRhinoMaterial : OnMaterial, IRhinoMaterial
    {
    }

    public interface IRhinoLayer
    {
        bool IsVisible();
    }

    public class MRhinoLayer : IRhinoLayer
    {
        internal readonly Layer layer;
        readonly MRhinoMaterial material = new MRhinoMaterial();

        internal MRhinoLayer(Layer layer)
        {
            this.layer = layer;
        }

        public string LayerName() { return layer.Name; }
        public int LayerIndex() { return layer.Index; }
        public bool IsVisible() { return true; }

        /// <summary>The layer's render material (the host sets its colours on it).</summary>
        public IRhinoMaterial LayerMaterial() { return material; }
    }

    public class MRhinoLayerTable
    {
        readonly MRhinoDoc doc;
        readonly Dictionary<Layer, MRhinoLayer> layers = new Dictionary<Layer, MRhinoLayer>();

        internal MRhinoLayerTable(MRhinoDoc doc)
        {
            this.doc = doc;
        }

        public MRhinoLayer this[int index]
        {
            get { return Layer(doc.doc.Layers.First(l => l.Index == index)); }
        }

        /// <summary>The layers in the table's order.</summary>
        public int GetSortedList(out IRhinoLayer[] sortedList)
        {
            sortedList = doc.doc.Layers.OrderBy(l => l.Index).Select(l => (IRhinoLayer)Layer(l)).ToArray();
            return sortedList.Length;
        }

        MRhinoLayer Layer(Layer layer)
        {
            MRhinoLayer l;
            if (!layers.TryGetValue(layer, out l))
                layers[layer] = l = new MRhinoLayer(layer);
            return l;
        }
    }

    public interface IRhinoObject
    {
    }

    public class MRhinoObject : IRhinoObject
    {
        readonly MRhinoDoc doc;
        internal readonly RhinoObject obj;
        OnMeshParameters renderMeshParameters;

        internal MRhinoObject(MRhinoDoc doc, RhinoObject obj)
        {
            this.doc = doc;
            this.obj = obj;
        }

        /// <summary>1 when the object is selected, else 0.</summary>
        public int IsSelected()
        {
            return doc.doc.Objects.GetSelectedObjects(false, false).Contains(obj) ? 1 : 0;
        }

        public int Select()
        {
            return doc.doc.Objects.Select(obj.Id) ? 1 : 0;
        }

        public IRhinoLayer ObjectLayer()
        {
            return doc.m_layer_table[obj.Attributes.LayerIndex];
        }

        /// <summary>A mesh object's mesh; null for a block instance.</summary>
        public IOnGeometry Geometry()
        {
            MeshObject mo = obj as MeshObject;
            return mo == null ? null : RhUtil.ToOnMesh(mo.MeshGeometry);
        }

        /// <summary>The object's own settings if it has any, else the document's.</summary>
        public bool GetRenderMeshParameters(ref OnMeshParameters mp)
        {
            mp = new OnMeshParameters(renderMeshParameters ?? doc.Properties().RenderMeshSettings());
            return true;
        }

        public void SetRenderMeshParameters(IOnMeshParameters mp)
        {
            renderMeshParameters = new OnMeshParameters(mp);
        }
    }

    public static class IRhinoObjectIterator
    {
        public enum object_state
        {
            undeleted_objects = 7
        }

        public enum object_category
        {
            active_and_reference_objects = 3
        }
    }

    /// <summary>
    /// Walks the objects of the active document. The stand-in's documents hold neither deleted objects,
    /// reference objects, lights nor grips, so every state, category and include flag gives them all.
    /// </summary>
    public class MRhinoObjectIterator
    {
        MRhinoObject[] list;
        int next;

        public MRhinoObjectIterator(IRhinoObjectIterator.object_state s, IRhinoObjectIterator.object_category c)
        {
        }

        public void IncludeLights(bool b) { }
        public void IncludeGrips(bool b) { }

        public MRhinoObject First()
        {
            MRhinoDoc doc = MRhinoDoc.Of(RhinoDoc.ActiveDoc);
            list = doc == null ? new MRhinoObject[0] : doc.doc.Objects.Select(doc.Object).ToArray();
            next = 0;
            return Next();
        }

        public MRhinoObject Next()
        {
            return next < list.Length ? list[next++] : null;
        }
    }

    public class OnObjectAttributes
    {
        public int m_layer_index;
    }

    public class MRhinoObjectMesh
    {
        readonly OnMesh mesh;

        internal MRhinoObjectMesh(OnMesh mesh, int layerIndex)
        {
            this.mesh = mesh;
            m_mesh_attributes = new OnObjectAttributes { m_layer_index = layerIndex };
        }

        public OnObjectAttributes m_mesh_attributes { get; private set; }

        public OnMesh GetMesh() { return mesh; }
    }

    public class ArrayMRhinoObjectMesh : List<MRhinoObjectMesh>
    {
    }

    public class MRhinoObjRef
    {
        readonly OnMesh mesh;

        internal MRhinoObjRef(OnMesh mesh)
        {
            this.mesh = mesh;
        }

        public IOnMesh Mesh() { return mesh; }
    }

    public class ArrayMRhinoObjRef
    {
        internal readonly List<MRhinoObjRef> refs = new List<MRhinoObjRef>();

        public int m_count { get { return refs.Count; } }
        public MRhinoObjRef this[int index] { get { return refs[index]; } }
    }

    public static class RhUtil
    {
        static readonly MRhinoApp app = new MRhinoApp();

        public static MRhinoApp RhinoApp()
        {
            return app;
        }

        /// <summary>
        /// Meshes the objects (a block instance gives the meshes of its objects, on the instance's layer).
        /// The host shows no meshing dialog, so the parameters and ui_style stay as they are; nothing to
        /// mesh gives result.nothing.
        /// </summary>
        public static IRhinoCommand.result RhinoMeshObjects(IRhinoObject[] objects, ref OnMeshParameters mp, ref int ui_style, ref ArrayMRhinoObjectMesh meshes)
        {
            Mesh[] ms;
            ObjectAttributes[] atts;
            IRhinoCommand.result result = MeshAll(objects.Cast<MRhinoObject>(), out ms, out atts);
            for (int i = 0; i < ms.Length; i++)
                meshes.Add(new MRhinoObjectMesh(ToOnMesh(ms[i]), atts[i].LayerIndex));
            return result;
        }

        /// <summary>The render meshes of the objects, one reference per mesh; returns their count.</summary>
        public static int RhinoGetRenderMeshes(MRhinoObject[] objects, ref ArrayMRhinoObjRef meshes, bool bOkToCreate)
        {
            Mesh[] ms;
            ObjectAttributes[] atts;
            MeshAll(objects, out ms, out atts);
            foreach (Mesh m in ms)
                meshes.refs.Add(new MRhinoObjRef(ToOnMesh(m)));
            return ms.Length;
        }

        static IRhinoCommand.result MeshAll(IEnumerable<MRhinoObject> objects, out Mesh[] ms, out ObjectAttributes[] atts)
        {
            MeshingParameters parameters = new MeshingParameters();
            int uiStyle = 0;
            return (IRhinoCommand.result)RhinoObject.MeshObjects(objects.Select(o => o.obj), ref parameters, ref uiStyle, Transform.Identity, out ms, out atts);
        }

        internal static OnMesh ToOnMesh(Mesh m)
        {
            OnMesh om = new OnMesh();
            float[] v = m.Vertices.ToFloatArray();
            for (int i = 0; i < v.Length; i += 3)
                om.m_V.points.Add(new[] { v[i], v[i + 1], v[i + 2] });
            foreach (MeshFace f in m.Faces)
                om.m_F.faces.Add(new OnMeshFace(f[0], f[1], f[2], f[3]));
            for (int i = 0; i < m.TextureCoordinates.Count; i++)
                om.m_T.points.Add(new[] { m.TextureCoordinates[i].X, m.TextureCoordinates[i].Y });
            return om;
        }
    }
}
