/*
 * Reduces mesh triangle counts through MeshLODBuilder, either by merging all layers into one
 * decimated layer or by decimating each layer in place. The merged path tags every vertex with its
 * source layer index in the normal channel, concatenates the geometry with MergeGeometry,
 * decimates it, and then reads the tag back per triangle to rebuild face sublayer assignments.
 * Both paths fill a decimator Mesh with ConcatGeometry, run BuildLOD and pull the results out with
 * LoadRealSize. A nonzero BuildLOD result means the output is discarded.
 */
using System;
using log4net;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.MeshVCG;

namespace Weldatix.Open3D.Storage
{
    public class MeshLodService
    {
        static ILog log = LogManager.GetLogger("MeshLodService");
        public MeshLodService()
        {
        }

        /// <summary>
        /// Packs a layer index into the x component as the index plus 0.5, so layer 2 becomes 2.5.
        /// DecodeLayer truncates that back to 2, and any drift under 0.5 during decimation still
        /// decodes to the same layer.
        /// </summary>
        static Vector3 EncodeLayer(int layer, int totalCount)
        {
            return new Vector3(0.5f + layer, 0f, 0f);
        }

        static int DecodeLayer(float x, float y, float z, int totalCount)
        {
            return (int)x;
        }

        /// <summary>
        /// Returns a new single-layer mesh holding the decimated union of all layers, or null when
        /// BuildLOD fails. finalSize is a target triangle count. With computeLayers set, each input
        /// layer's Normals array is overwritten with layer tags, so the input mesh is modified.
        /// </summary>
        public static ObjectMesh DecimateMesh(ObjectMesh mesh, LOD_Setup setup, int finalSize, bool computeLayers = true)
        {
            // These count array entries, not elements: three indices per triangle and three floats
            // per vertex.
            int totTri = 0;
            int totVertex = 0;
            MeshLodService_MeshType meshType = MeshLodService_MeshType.MeshVN;
            int l = 0;
            foreach (ObjectLayer layer in mesh.Layers)
            {
                totVertex += layer.Vertices.Length;
                totTri += layer.Faces.Length;
                meshType = MeshLodService_MeshType.MeshV;
                if (computeLayers)
                {
                    meshType = MeshLodService_MeshType.MeshVN;
                    // One tag triple per vertex, matching the x, y, z layout of Vertices.
                    layer.Normals = new float[layer.Vertices.Length];
                    Vector3 layerEncoded = EncodeLayer(l, mesh.Layers.Count);
                    for (int i = 0; i < layer.Vertices.Length; i+=3)
                    {
                        layer.Normals[i] = layerEncoded.x;
                        layer.Normals[i + 1] = layerEncoded.y;
                        layer.Normals[i + 2] = layerEncoded.z;
                    }
                }
                l++;
            }
            float[] finalV;
            float[] finalN;
            int[] finalF;
            MergeGeometry(mesh, totTri, totVertex, meshType, out finalV, out finalN, out finalF);
            // Turns the triangle target into a fraction of the merged triangle count. For example,
            // 3000 indices give 1000 triangles, so a finalSize of 500 sets PercentSize to 0.5.
            // Note that totTri / 3 is integer division.
            setup.PercentSize = (float)finalSize / (totTri / 3);
            Mesh m  = null;
            if(meshType == MeshLodService_MeshType.MeshVN)
                m = new Mesh(MeshType.MeshType_DecimatorVN);
            else
                m = new Mesh(MeshType.MeshType_DecimatorV);
            m.ConcatGeometry(finalV, finalN, finalF);
            DateTime dt = DateTime.Now;
            int doneOk = MeshLODBuilder.BuildLOD(m, setup);
            log.Debug("Reduction time: " + (DateTime.Now - dt).ToString());
            if (doneOk != 0) return null;
            // Output buffers are sized from the merged input and passed by ref, so LoadRealSize
            // can fill or replace them.
            float[] vertices = new float[finalV.Length];
            float[] normals = new float[finalV.Length];
            int[]   faces = new int[finalF.Length];
            m.LoadRealSize(ref vertices, ref normals, ref faces);
            // Throws if any decimated coordinate is NaN or infinite, before the result is used.
            PerformCheck(vertices);
            ObjectMesh retMesh = new ObjectMesh();
            ObjectLayer retLayer = new ObjectLayer();
            retLayer.Name = "LODlayer";
            retLayer.Vertices = vertices;
            retLayer.Faces = faces;
            if (computeLayers)
            {
                string[] layerNames = new string[mesh.Layers.Count];
                for (int i = 0; i < mesh.Layers.Count; i++)
                    layerNames[i] = mesh.Layers[i].Name;
                retLayer.FaceSublayersNames = layerNames;
                retLayer.FaceSublayers = new int[faces.Length/3];
                // Each triangle takes the layer tag of its first corner. If faces[f] is 7, the tag
                // is read from normals[21..23], and an x of 2.5 assigns the triangle to layer 2.
                for (int f = 0, fSub = 0; f < faces.Length; f+=3, fSub++)
                {
                    int ff = faces[f]*3;
                    retLayer.FaceSublayers[fSub] = DecodeLayer(normals[ff+0], normals[ff+1], normals[ff+2], mesh.Layers.Count);
                }
            }
            retLayer.Material = new MaterialStorage();
            retLayer.Material.Name = "NewMaterial";
            // The merged layer reuses the first input layer's transform, so the input needs at
            // least one layer.
            retLayer.Transform = mesh.Layers[0].Transform;
            retMesh.Layers.Add(retLayer);
            m = null;
            return retMesh;
        }

        /// <summary>
        /// Wraps raw vertex and face arrays in a one-layer mesh and writes it to merged.obj through
        /// StorageManager.Singleton.
        /// </summary>
        static void Save(float[] v, int[] f)
        {
            ObjectMesh retMesh = new ObjectMesh();
            ObjectLayer retLayer = new ObjectLayer();
            retLayer.Name    = "LODlayer";
            retLayer.Vertices = v;
            retLayer.Faces = f;
            retLayer.Material = new MaterialStorage();
            retLayer.Material.Name = "NewMaterial";
            retMesh.Layers.Add(retLayer);
            StorageManager.Singleton.Save(retMesh, "merged.obj");
        }

        /// <summary>
        /// Decimates each layer separately and in place, using finalFraction[i] as the PercentSize
        /// for layer i. A fraction of exactly 1.0 leaves the layer untouched, and a layer whose
        /// BuildLOD fails is left as it was.
        /// </summary>
        public static void DecimateMesh(ObjectMesh mesh, LOD_Setup setup, MeshLodService_MeshType type, float[] finalFraction)
        {
            // The length check runs before the empty check, so an empty mesh still needs an empty
            // fraction array.
            if (finalFraction.Length != mesh.Layers.Count) throw new Exception("Bad dimension sizes");
            if (mesh.Layers.Count == 0) return;
            
            int totVertex = 0;
            int totTri = 0;

            // Normals and UVs are carried only when the requested type includes them and layer 0
            // has them; that single decision then applies to every layer.
            bool ComputeNormals = (type == MeshLodService_MeshType.MeshVN || type == MeshLodService_MeshType.MeshVNT) && mesh.Layers[0].Normals != null;
            bool ComputeUVs = (type == MeshLodService_MeshType.MeshVT || type == MeshLodService_MeshType.MeshVNT) && mesh.Layers[0].Textures != null;
            bool PerFaceUVs = false;

            int nutri = 0;
            foreach (ObjectLayer layer in mesh.Layers)
            {
                totVertex = layer.Vertices.Length;
                totTri = layer.Faces.Length;

                setup.PercentSize = finalFraction[nutri];
                nutri++;
                if (setup.PercentSize == 1.0f) continue;

                float[] vertexmerge = new float[totVertex];
                float[] normalmerge = null;
                float[] texmerge = null;
                int[] trimerge = new int[totTri];

                int posVert = 0;
                int posTri = 0;
                int facenum = 0;

                float[] v = layer.Vertices;
                for (int i = 0; i < v.Length; i++)
                {
                    vertexmerge[posVert++] = v[i];
                }
                int[] ff = layer.Faces;
                for (int i = 0; i < ff.Length; i++)
                {
                    // facenum stays 0 within a single layer, so face indices are copied unchanged.
                    trimerge[posTri++] = (facenum + ff[i]);
                }
                facenum += layer.Vertices.Length / 3;

                if (ComputeNormals)
                {
                    normalmerge = new float[totVertex];
                    int posNorm = 0;
                    float[] n = layer.Normals;
                    for (int i = 0; i < v.Length; i++)
                    {
                        normalmerge[posNorm++] = n[i];
                    }
                }
                if (ComputeUVs)
                {
                    int texLen = layer.Textures.Length;
                    // Six floats per triangle means the UVs are stored per face corner. They are
                    // scattered into a per-vertex array by vertex index: for triangle (5,6,7),
                    // tt[0..1] goes to texmerge[10..11]. Where corners sharing a vertex carry
                    // different UVs, the last triangle written wins.
                    if (texLen == (layer.NumFaces * 6))
                    {
                        PerFaceUVs = true;
                        int posTex = 0;
                        int posTri2 = 0;
                        texmerge = new float[layer.numVertices * 2];
                        float[] tt = layer.Textures;
                        for (int i = 0; i < texLen; i += 6, posTex++, posTri2 += 3)
                        {
                            int f0 = ff[posTri2 + 0];
                            int f1 = ff[posTri2 + 1];
                            int f2 = ff[posTri2 + 2];
                            texmerge[f0 * 2 + 0] = tt[i + 0];
                            texmerge[f0 * 2 + 1] = tt[i + 1];
                            texmerge[f1 * 2 + 0] = tt[i + 2];
                            texmerge[f1 * 2 + 1] = tt[i + 3];
                            texmerge[f2 * 2 + 0] = tt[i + 4];
                            texmerge[f2 * 2 + 1] = tt[i + 5];
                        }
                    }
                    else
                    {
                        // Otherwise the UV array is treated as already per-vertex and copied as
                        // is.
                        texmerge = new float[texLen];
                        float[] tt = layer.Textures;
                        int posTex = 0;
                        for (int i = 0; i < texLen; i++)
                        {
                            texmerge[posTex++] = tt[i];
                        }
                    }
                }

                Mesh m = null;
                if (type == MeshLodService_MeshType.MeshVN)
                    m = new Mesh(MeshType.MeshType_DecimatorVN);
                else if (type == MeshLodService_MeshType.MeshVNT)
                    m = new Mesh(MeshType.MeshType_DecimatorVNT);
                else if (type == MeshLodService_MeshType.MeshVT)
                    m = new Mesh(MeshType.MeshType_DecimatorVT);
                else
                    m = new Mesh(MeshType.MeshType_DecimatorV);
                m.ConcatGeometry(vertexmerge, normalmerge, texmerge, trimerge);
                int res = MeshLODBuilder.BuildLOD(m, setup);
                if (res != 0) continue;
                float[] vertmerge = new float[vertexmerge.Length];
                float[] normmerge = new float[vertexmerge.Length];
                float[] texxmerge = new float[vertexmerge.Length * 2];
                int[] trimerge2 = new int[trimerge.Length];
                m.LoadRealSize(ref vertmerge, ref normmerge, ref texxmerge, ref trimerge2);
                layer.Vertices = vertmerge;
                layer.Faces = trimerge2;
                if (ComputeNormals) layer.Normals = normmerge;

                // Rebuilds per-corner UVs from the decimated per-vertex ones, six floats per
                // triangle, so the layer keeps the UV layout it came in with.
                if (PerFaceUVs)
                {
                    int texLen = trimerge2.Length * 2;
                    float[] tofinal = new float[trimerge2.Length * 2];
                    int vertNum = vertmerge.Length / 3;
                    for (int i = 0, posTri2 = 0, posTex = 0; posTex < texLen; i++, posTri2 += 3, posTex += 6)
                    {
                        int f0 = trimerge2[posTri2 + 0];
                        int f1 = trimerge2[posTri2 + 1];
                        int f2 = trimerge2[posTri2 + 2];
                        tofinal[posTex + 0] = texxmerge[f0 * 2 + 0];
                        tofinal[posTex + 1] = texxmerge[f0 * 2 + 1];
                        tofinal[posTex + 2] = texxmerge[f1 * 2 + 0];
                        tofinal[posTex + 3] = texxmerge[f1 * 2 + 1];
                        tofinal[posTex + 4] = texxmerge[f2 * 2 + 0];
                        tofinal[posTex + 5] = texxmerge[f2 * 2 + 1];
                    }
                    layer.Textures = tofinal;
                }
                else layer.Textures = texxmerge;
                m = null;
            }
        }

        /// <summary>
        /// Reports the vertex index i / 3 of the first bad coordinate, so a NaN at array position 7
        /// names vertex 2.
        /// </summary>
        static void PerformCheck(float[] v)
        {
            for (int i = 0; i < v.Length; i++)
                if (float.IsNaN(v[i]) || float.IsInfinity(v[i]))
                    throw new Exception("Vertex coordinate is not a number! Vertex nr: "+(i/3).ToString());
        }

        /// <summary>
        /// Concatenates all layers into one vertex array and one index array, shifting each layer's
        /// indices by the number of vertices before it. If layer 0 has 4 vertices, layer 1's index
        /// 0 becomes 4. Normals are concatenated only for MeshVN; otherwise dst_n stays null.
        /// </summary>
        static void MergeGeometry(ObjectMesh mesh, int totTri, int totVertex, MeshLodService_MeshType type,
            out float[] dst_v, out float[] dst_n, out int[] dst_f)
        {
            dst_v = new float[totVertex];
            dst_n = null;
            dst_f = new int[totTri];
            int posTri = 0;
            int posVert = 0;
            int facenum = 0;
            log.Debug(type);
            foreach (ObjectLayer layer in mesh.Layers)
            {
                float[] v = layer.Vertices;
                int[]   f = layer.Faces;
                for (int i = 0; i < v.Length; i+=3)
                {
                    dst_v[posVert + 0] = v[i + 0];
                    dst_v[posVert + 1] = v[i + 1];
                    dst_v[posVert + 2] = v[i + 2];
                    posVert += 3;
                }
                for (int i = 0; i < f.Length; i ++)
                {
                    dst_f[posTri++] = (facenum + f[i]);
                }
                facenum += layer.Vertices.Length / 3;
            }
            if (type == MeshLodService_MeshType.MeshVN)
            {
                posVert = 0;
                dst_n = new float[totVertex];
                foreach (ObjectLayer layer in mesh.Layers)
                {
                    float[] n = layer.Normals;
                    for (int i = 0; i < n.Length; i+=3)
                    {
                        dst_n[posVert + 0] = n[i + 0];
                        dst_n[posVert + 1] = n[i + 1];
                        dst_n[posVert + 2] = n[i + 2];
                        posVert += 3;
                    }
                }
            }
        }
    }
}
