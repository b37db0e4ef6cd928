using System;
using System.Collections.Generic;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// A model: its layers, the version of the reader that loaded it, and the optional map from
    /// layer names to the layer each one belongs to (DifferentLayerMap, filled by some readers).
    /// </summary>
    public class ObjectMesh
    {
        private ObjectLayerCollection layers = new ObjectLayerCollection();
        private int version;
        private Dictionary<string, string> differentLayerMap;

        public ObjectMesh()
        {
        }

        public ObjectLayerCollection Layers
        {
            get { return layers; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public Dictionary<string, string> DifferentLayerMap
        {
            get { return differentLayerMap; }
            set { differentLayerMap = value; }
        }

        public int NumVertices
        {
            get
            {
                int n = 0;
                foreach (ObjectLayer layer in layers)
                    n += layer.NumVertices;
                return n;
            }
        }

        public int NumFaces
        {
            get
            {
                int n = 0;
                foreach (ObjectLayer layer in layers)
                    n += layer.NumFaces;
                return n;
            }
        }

        /// <summary>
        /// Run after loading: builds each layer's bounds and fits its texture builder to its faces.
        /// </summary>
        public void Normalize()
        {
            foreach (ObjectLayer layer in layers)
            {
                layer.BuildBound();
                layer.EnsureIntegrity();
            }
        }

        /// <summary>
        /// One layer per layer and material: a layer whose material has another name is renamed
        /// "layer_material". Layers that get the same name are joined.
        /// </summary>
        public ObjectMesh CreateRenamedMesh(ReadOptions options)
        {
            return Regroup(delegate (ObjectLayer layer)
            {
                string mat = layer.Material == null ? null : layer.Material.Name;
                if (string.IsNullOrEmpty(mat) || mat == layer.Name)
                    return layer.Name;
                return layer.Name + "_" + mat;
            });
        }

        /// <summary>
        /// One layer per material, named after it; layers without a material name keep their own.
        /// </summary>
        public ObjectMesh CreateMaterialMesh(ReadOptions options)
        {
            return Regroup(delegate (ObjectLayer layer)
            {
                string mat = layer.Material == null ? null : layer.Material.Name;
                return string.IsNullOrEmpty(mat) ? layer.Name : mat;
            });
        }

        /// <summary>
        /// Joins the layers that DifferentLayerMap maps to the same name; unmapped layers stay as
        /// they are.
        /// </summary>
        public ObjectMesh CreateLayerMeshFrom_DifferentLayerMap(ReadOptions options)
        {
            return Regroup(delegate (ObjectLayer layer)
            {
                string name;
                if (differentLayerMap != null && differentLayerMap.TryGetValue(layer.Name, out name))
                    return name;
                return layer.Name;
            });
        }

        private ObjectMesh Regroup(Func<ObjectLayer, string> nameOf)
        {
            ObjectMesh mesh = new ObjectMesh();
            mesh.version = version;
            mesh.differentLayerMap = differentLayerMap;
            Dictionary<string, ObjectLayer> byName = new Dictionary<string, ObjectLayer>();
            foreach (ObjectLayer layer in layers)
            {
                string name = nameOf(layer);
                ObjectLayer target;
                // Keyed as ObjectLayerCollection.Add compares names: upper-cased.
                if (byName.TryGetValue(name.ToUpper(), out target))
                {
                    target.Add(layer);
                }
                else
                {
                    target = layer.Duplicate();
                    target.Name = name;
                    target.Id = layer.Id;
                    byName[name.ToUpper()] = target;
                    mesh.layers.Add(target);
                }
            }
            return mesh;
        }

        public virtual void Dispose()
        {
            layers.Dispose();
        }
    }
}
