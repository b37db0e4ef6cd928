// Stand-in for RhinoCommon (the Rhino host's .NET API): the objects of a document, their attributes and
// layers, and the document's object and layer tables. Every object of the stand-in is a mesh object (or a
// block instance of such objects); meshing an object hands back a copy of its mesh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        Mesh = 32,
        InstanceReference = 4096,
        AnyObject = 0xFFFFFFFF
    }

    public class Material
    {
        public Color AmbientColor { get; set; }
        public Color DiffuseColor { get; set; }
    }

    public class Layer
    {
        public int Index { get; internal set; }
        public string Name { get; set; }

        /// <summary>The stand-in's layers have no parents, so the full path is the name.</summary>
        public string FullPath { get { return Name; } }
    }

    public class ObjectAttributes
    {
        readonly Dictionary<string, string> userStrings = new Dictionary<string, string>();

        public int LayerIndex { get; set; }

        public string GetUserString(string key)
        {
            string value;
            return userStrings.TryGetValue(key, out value) ? value : null;
        }

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }

        internal ObjectAttributes Duplicate()
        {
            ObjectAttributes a = new ObjectAttributes();
            a.LayerIndex = LayerIndex;
            foreach (var kv in userStrings)
                a.userStrings[kv.Key] = kv.Value;
            return a;
        }
    }

    public class RhinoObject
    {
        internal RhinoDoc doc;
        internal bool selected;

        internal RhinoObject(ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; private set; }
        public ObjectAttributes Attributes { get; set; }

        public bool CommitChanges()
        {
            return doc != null;
        }

        /// <summary>
        /// Meshes the objects: each mesh object gives a copy of its mesh, moved by xform, with its
        /// attributes. The host shows no meshing dialog, so parameters and uiStyle stay as they are.
        /// Objects that are no meshes give nothing; when nothing is left the result is Nothing.
        /// </summary>
        public static Result MeshObjects(IEnumerable<RhinoObject> rhinoObjects, ref MeshingParameters parameters, ref int uiStyle, Transform xform, out Mesh[] meshes, out ObjectAttributes[] attributes)
        {
            List<Mesh> ms = new List<Mesh>();
            List<ObjectAttributes> atts = new List<ObjectAttributes>();
            foreach (RhinoObject obj in rhinoObjects)
                AddMeshes(obj, obj.Attributes, xform, ms, atts);
            meshes = ms.ToArray();
            attributes = atts.ToArray();
            return ms.Count == 0 ? Result.Nothing : Result.Success;
        }

        /// <summary>A block instance gives the meshes of its sub-objects, with the instance's attributes.</summary>
        static void AddMeshes(RhinoObject obj, ObjectAttributes attributes, Transform xform, List<Mesh> ms, List<ObjectAttributes> atts)
        {
            InstanceObject io = obj as InstanceObject;
            if (io != null)
            {
                foreach (RhinoObject sub in io.GetSubObjects())
                    AddMeshes(sub, attributes, xform, ms, atts);
                return;
            }
            Mesh m = ((MeshObject)obj).MeshGeometry.DuplicateMesh();
            m.Transform(xform);
            ms.Add(m);
            atts.Add(attributes);
        }
    }

    public class MeshObject : RhinoObject
    {
        internal MeshObject(Mesh mesh, ObjectAttributes attributes) : base(attributes)
        {
            MeshGeometry = mesh;
        }

        public Mesh MeshGeometry { get; private set; }
    }

    /// <summary>A block instance: its definition's objects placed by InstanceXform.</summary>
    public class InstanceObject : RhinoObject
    {
        readonly RhinoObject[] definition;

        internal InstanceObject(RhinoObject[] definition, Transform xform, ObjectAttributes attributes) : base(attributes)
        {
            this.definition = definition;
            InstanceXform = xform;
        }

        public Transform InstanceXform { get; private set; }

        /// <summary>Copies of the definition's objects, moved into place (nested instances keep theirs).</summary>
        public RhinoObject[] GetSubObjects()
        {
            RhinoObject[] subs = new RhinoObject[definition.Length];
            for (int i = 0; i < definition.Length; i++)
            {
                MeshObject mo = definition[i] as MeshObject;
                if (mo != null)
                {
                    Mesh m = mo.MeshGeometry.DuplicateMesh();
                    m.Transform(InstanceXform);
                    subs[i] = new MeshObject(m, mo.Attributes.Duplicate());
                }
                else
                {
                    InstanceObject io = (InstanceObject)definition[i];
                    subs[i] = new InstanceObject(io.definition, InstanceXform * io.InstanceXform, io.Attributes.Duplicate());
                }
                subs[i].doc = doc;
            }
            return subs;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> layers = new List<Layer>();

        public int Add(string layerName, Color layerColor)
        {
            layers.Add(new Layer { Index = layers.Count, Name = layerName });
            return layers.Count - 1;
        }

        public IEnumerator<Layer> GetEnumerator() { return layers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return layers.GetEnumerator(); }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc;
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        Guid Add(RhinoObject obj)
        {
            obj.doc = doc;
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes)
        {
            return Add(new MeshObject(mesh, attributes));
        }

        /// <summary>A block instance of the given objects (which stay out of the document itself).</summary>
        public Guid AddInstanceObject(RhinoObject[] definition, Transform instanceXform, ObjectAttributes attributes)
        {
            return Add(new InstanceObject(definition, instanceXform, attributes));
        }

        public bool Select(Guid objectId)
        {
            RhinoObject obj = objects.Find(o => o.Id == objectId);
            if (obj == null)
                return false;
            obj.selected = true;
            return true;
        }

        /// <summary>Never null: a layer without objects gives an empty array.</summary>
        public RhinoObject[] FindByLayer(Layer layer)
        {
            return objects.FindAll(o => o.Attributes.LayerIndex == layer.Index).ToArray();
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips)
        {
            return objects.FindAll(o => o.selected);
        }

        public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter)
        {
            return objects.FindAll(o => (o is MeshObject && (typeFilter & ObjectType.Mesh) != 0)
                || (o is InstanceObject && (typeFilter & ObjectType.InstanceReference) != 0));
        }

        public IEnumerator<RhinoObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }
    }
}
