/*
 * Builds render-ready vertex and normal arrays for one sub-mesh. It reads the sub-mesh's index
 * buffer, then copies each vertex it uses once, in the order it first appears, after scaling it
 * and transforming it to world space. The instance's vertex and normal arrays are the same array
 * objects held by its MeshInfo. Apply passes them, together with the owning mesh's transforms,
 * into LoadData.
 */
using Axiom.Core;
using Axiom.Graphics;
using log4net;
using System;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage {
    public unsafe class ObjectMeshRenderable_Ogre : ObjectMeshRenderable {
        private static ILog log = LogManager.GetLogger("ObjectMeshRenderable_Ogre");

        ObjectMeshAnimated_Ogre mesh;
        MeshInfo meshInfo;
        public float unityScaleFactor;

        float[] vertices;
        float[] normals;
        int numVertices;

        public ObjectMeshRenderable_Ogre(ObjectMeshAnimated_Ogre mesh, MeshInfo meshInfo) {
            this.mesh = mesh;
            this.meshInfo = meshInfo;
            unityScaleFactor = mesh.UnityScaleFactor;
            this.numVertices = meshInfo.numVertices;
            this.vertices = meshInfo.vertices;
            this.normals = meshInfo.normals;
        }

        /// <summary>
        /// Output order follows the first use of each index. For indices [5, 2, 5, 7] the map
        /// becomes {5→0, 2→1, 7→2}, and nine floats are produced. Normals are transformed by
        /// localToWorldN but not scaled, and they are produced only when both normal arrays are
        /// non-null.
        /// </summary>
        public static void LoadData(float[] vertices, float[] normals, IndexData indexData, float[] out_vertices, float[] out_normals, Matrix4 localToWorld, Matrix4 localToWorldN, float unityScaleFactor) {
            HardwareIndexBuffer idxBuf = indexData.indexBuffer;

            int indexCount = indexData.indexCount;

            List<float> vertexList = new List<float>();

            bool computeNormals = out_normals != null && normals != null;
            List<float> normalList = new List<float>();

            Dictionary<int, int> vertexMap = new Dictionary<int, int>();
            int[] idx = new int[indexCount];

            // A 16-bit index buffer is read as unsigned shorts, so indices up to 65535 stay
            // valid.
            bool isInt32 = idxBuf.Type == IndexType.Size32;

            // The indices are copied into idx while the buffer is locked read-only. This lets the
            // buffer be unlocked before any vertex work begins.
            IntPtr pIdx =  idxBuf.Lock(BufferLocking.ReadOnly);

            vertexMap.Clear();
            if (!isInt32) {
                ushort* pShort = (ushort*)pIdx.ToPointer();

                for (int i = 0; i < indexCount; i++) {
                    idx[i] = *pShort++;
                }
            } else {
                int* pShort = (int*)pIdx.ToPointer();

                for (int i = 0; i < indexCount; i++) {
                    idx[i] = *pShort++;
                }
            }

            idxBuf.Unlock();

            Vector3 vTrx = new Vector3();
            for (int i = 0; i < indexCount; i++) {
                int vidx = idx[i];

                // The map skips indices that repeat across triangles, so each source vertex is
                // transformed and written only once.
                if (!vertexMap.ContainsKey(vidx)) {
                    vertexMap.Add(vidx, vertexList.Count / 3);

                    // Offset of the vertex's x component in the flat three-floats-per-vertex
                    // arrays.
                    int trividx = vidx * 3;

                    vTrx.x = vertices[trividx] * unityScaleFactor;
                    vTrx.y = vertices[trividx + 1] * unityScaleFactor;
                    vTrx.z = vertices[trividx + 2] * unityScaleFactor;
                    vTrx = localToWorld * vTrx;
                    vertexList.Add(vTrx.x);
                    vertexList.Add(vTrx.y);
                    vertexList.Add(vTrx.z);

                    if (computeNormals) {
                        vTrx.x = normals[trividx];
                        vTrx.y = normals[trividx + 1];
                        vTrx.z = normals[trividx + 2];

                        vTrx = localToWorldN * vTrx;

                        normalList.Add(vTrx.x);
                        normalList.Add(vTrx.y);
                        normalList.Add(vTrx.z);
                    }
                }
            }

            // The number of floats copied is the length of the output array, not the length of the
            // built list.
            System.Array.Copy(vertexList.ToArray(), out_vertices, out_vertices.Length);
            if (computeNormals)
                System.Array.Copy(normalList.ToArray(), out_normals, out_normals.Length);
        }

        public void Apply(ObjectMeshAnimation_Ogre anim, float clipTime, float clipWeight, bool resetMoveAxe) {
            // Uses the index data of the sub-mesh selected by the inherited index, and writes into
            // the inherited render arrays.
            LoadData(vertices, normals, meshInfo.mesh.GetSubMesh(index).indexData, render_vertices, render_normals, mesh.localToWorld, mesh.localToWorldN, unityScaleFactor);
        }
        /// <summary>
        /// Delegates to the owning mesh's animation at animIdx. The test flag selects head mode
        /// there.
        /// </summary>
        public ObjectMeshAnimationTrajectory GetHipTrajectory(int animIdx, bool testMode) => mesh.animationList[animIdx].GetHipTrajectory(testMode);

    }
}
