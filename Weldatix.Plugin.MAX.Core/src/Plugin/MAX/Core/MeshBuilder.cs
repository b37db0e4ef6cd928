using System.Collections.Generic;
using Weldatix.Open3D.Storage;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Turns the meshes that ExExporter collected into layers of an ObjectMesh: one layer per node, or one
    /// layer per material, in which the sub-meshes of every node that use that material are joined.
    /// </summary>
    public class MeshBuilder
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger("MeshBuilder");

        /// <summary>
        /// One layer per node, named after it, with the material of its first sub-mesh.
        /// </summary>
        public void BuildByNode(ObjectMesh mesh, ExExporter exporter)
        {
            foreach (ExMesh em in exporter.meshList)
            {
                ObjectLayer layer = null;
                foreach (ExSubMesh sub in em.SubList)
                {
                    ObjectLayer subLayer = BuildLayer(em.m_name, sub);
                    if (layer == null)
                        layer = subLayer;
                    else
                        layer.Add(subLayer);
                }
                if (layer != null && layer.NumFaces > 0)
                {
                    log.Info("Layer " + layer.Name + ": v#:" + layer.NumVertices + " f#:" + layer.NumFaces);
                    mesh.Layers.Add(layer);
                }
            }
        }

        /// <summary>
        /// One layer per material name, kept in layerMap; sub-meshes of a material already there are added to its layer.
        /// </summary>
        public void BuildByMat(ObjectMesh mesh, ExExporter exporter, Dictionary<string, ObjectLayer> layerMap)
        {
            foreach (ExMesh em in exporter.meshList)
            {
                foreach (ExSubMesh sub in em.SubList)
                {
                    if (sub.m_faces.Count == 0)
                        continue;
                    ObjectLayer layer;
                    ObjectLayer subLayer = BuildLayer(sub.m_mat.m_name, sub);
                    if (layerMap.TryGetValue(subLayer.Name, out layer))
                    {
                        layer.Add(subLayer);
                    }
                    else
                    {
                        layerMap[subLayer.Name] = subLayer;
                        mesh.Layers.Add(subLayer);
                    }
                }
            }
            foreach (ObjectLayer layer in layerMap.Values)
                log.Info("Layer " + layer.Name + ": v#:" + layer.NumVertices + " f#:" + layer.NumFaces);
        }

        /// <summary>
        /// Vertices (x, y, z), triangles and, when every face has them, texture coordinates per face corner.
        /// </summary>
        private ObjectLayer BuildLayer(string name, ExSubMesh sub)
        {
            ObjectLayer layer = new ObjectLayer();
            layer.Name = name;
            layer.Material = BuildMaterial(sub.m_mat);

            float[] vertices = new float[sub.m_vertices.Count * 3];
            for (int i = 0; i < sub.m_vertices.Count; i++)
            {
                vertices[i * 3] = sub.m_vertices[i].vPos.X;
                vertices[i * 3 + 1] = sub.m_vertices[i].vPos.Y;
                vertices[i * 3 + 2] = sub.m_vertices[i].vPos.Z;
            }

            int[] faces = new int[sub.m_faces.Count * 3];
            float[] uv = new float[sub.m_faces.Count * 6];
            for (int i = 0; i < sub.m_faces.Count; i++)
            {
                ExFace face = sub.m_faces[i];
                for (int j = 0; j < 3; j++)
                    faces[i * 3 + j] = face.vertices[j];
                if (uv != null && face.uv != null)
                    face.uv.CopyTo(uv, i * 6);
                else
                    uv = null;
            }

            layer.Vertices = vertices;
            layer.Faces = faces;
            if (uv != null && uv.Length > 0)
            {
                layer.Textures = uv;
                layer.TxtPerVertex = 2;
            }
            layer.BuildBound();
            return layer;
        }

        private MaterialStorage BuildMaterial(ExMaterial mat)
        {
            MaterialStorage material = new MaterialStorage();
            material.Name = mat.m_name;
            if (mat.m_ambient != null)
                material.AmbientColor = new RGBColor(mat.m_ambient.X, mat.m_ambient.Y, mat.m_ambient.Z);
            if (mat.m_diffuse != null)
                material.DiffuseColor = new RGBColor(mat.m_diffuse.X, mat.m_diffuse.Y, mat.m_diffuse.Z);
            return material;
        }
    }
}
