/*
 * Fills per-face texture coordinates for a layer from its TextureBuilder, six floats per triangle
 * (u and v for each corner). A first pass copies stored UVs for operations that are not rotations.
 * A second pass box-projects only faces with no operation or with a rotation operation. It picks
 * the plane from the dominant axis of the rotated normal and scales by the reciprocal of txtSize.
 * Faces of non-rotation operations are skipped there, so their copied UVs stay. ProjectCubic
 * stores the result in obj.Textures, while ProjectLW returns it.
 */
using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Holds only static methods; instances carry no state.
    /// </summary>
    public class TxtMapper
    {
        public TxtMapper()
        {
        }

        public static void ProjectCubic(ObjectLayer obj, Vector3 txtSize)
        {
            Vector3 normal = new Vector3();
            Vector3[] p = new Vector3[3];
            float[,] w = new float[3, 3];

            Vector3 txtDim = txtSize;

            // Reciprocals of the texture size turn coordinates into texture repeats: with
            // txtSize.x 2, x = 5 gives u = 2.5. A zero component yields infinity rather than an
            // exception.
            float[] k = new float[] { 1 / txtDim.x, 1 / txtDim.y, 1 / txtDim.z };


            // Vertices are read as x, y, z per vertex, and Faces as three vertex indices per
            // triangle.
            float[] vertexCoords = obj.Vertices;
            Int32[] vertexIndices = obj.Faces;
            float[] faceNormals = obj.Normals;

            if (faceNormals == null) {
                // Missing normals are computed into the local array only and are not stored back
                // on the layer.
                faceNormals = GeomUtils.ComputeFaceNormals(vertexCoords, vertexIndices, false);
            }

            // Posizione delle texture nell'array delle texture
            Int32 texturesArrayIx = 0;
            
            // numFaces * 2 boh!? (6 => 3 punti per faccia * 2 coordinate u,v per ogni punto)
            TxtMapperStorage txtMapperStorage = obj.TextureBuilder;
            // Without a TextureBuilder the method returns before obj.Textures is touched.
            if (txtMapperStorage == null) return;
            // The array is sized at 6 floats per face and attached to obj.Textures before filling,
            // so both passes write straight into the layer's array. Faces that neither pass fills
            // stay 0.
            float[] texturesArray = new float[obj.NumFaces * 6];
            obj.Textures = texturesArray;

            // Entro in ogni operazione
            foreach (OperationIndexRangeList operationIndexRangeList in txtMapperStorage.OperationToIndexMap.Values)
            {
                if (!operationIndexRangeList.IsRotation && operationIndexRangeList.UVNurbs != null)
                {
                    float[] uvNurbs = operationIndexRangeList.UVNurbs;

                    // Entro in ogni suo intervallo della lista delle facce
                    Int32 txtPos = 0;
                    // UVNurbs is consumed six floats per face in the order the ranges enumerate.
                    // Range {First=4,Count=2} copies UVNurbs[0..5] to texturesArray[24..29] and
                    // UVNurbs[6..11] to texturesArray[30..35]. txtPos restarts for each operation.
                    foreach(Int32 face in operationIndexRangeList) {
                        Int32 facexPos = face * 6;
                        for (int u = 0, uPos = facexPos; u < 3; u++, uPos += 2)
                        {
                            texturesArray[uPos] = uvNurbs[txtPos++];
                            texturesArray[uPos + 1] = uvNurbs[txtPos++];
                        }
                    }
                }
            }

            int j = 0;
            // Avant toutes i triangles
            for (int i = 0; i < vertexIndices.Length; i += 3)
            {
                Quaternion rotation = Quaternion.Zero;
                Vector3 pivotOrigin = Vector3.Zero;
                // IndexToOperation is indexed by the face number j, which stays equal to i / 3.
                OperationIndexRangeList operationIndexRangeList = txtMapperStorage.IndexToOperation[j];
                // No operation means identity rotation about the origin, which projects plain
                // coordinates. A non-rotation operation leaves rotation at Zero, so the face keeps
                // the UVs from the first pass.
                if (operationIndexRangeList == null)
                {
                    rotation = Quaternion.Identity;
                }
                else if (operationIndexRangeList.IsRotation)
                {
                    rotation = operationIndexRangeList.Rotation;
                    pivotOrigin = operationIndexRangeList.Origin;
                }
                if (rotation != Quaternion.Zero)
                {
                    for (int u = 0; u < 3; u++)
                    {
                        p[u].x = vertexCoords[3 * vertexIndices[i + u]];
                        p[u].y = vertexCoords[3 * vertexIndices[i + u] + 1];
                        p[u].z = vertexCoords[3 * vertexIndices[i + u] + 2];
                        // Corners are shifted to the pivot before rotating, so the rotation turns
                        // about Origin.
                        p[u] = p[u] - pivotOrigin;

                    }
                    // Normals are read as three floats per face at offset i, the same offset as
                    // the face's first vertex index.
                    normal.x = faceNormals[i];
                    normal.y = faceNormals[i + 1];
                    normal.z = faceNormals[i + 2];
                    normal = rotation * normal;
                    // Only the magnitudes matter for picking the plane, so faces pointing either
                    // way along an axis map alike.
                    normal.x = normal.x > 0 ? normal.x : -normal.x;
                    normal.y = normal.y > 0 ? normal.y : -normal.y;
                    normal.z = normal.z > 0 ? normal.z : -normal.z;
                    for (int u = 0; u < 3; u++)
                    {
                        p[u] = rotation * p[u];
                    }

                    // Ties go to this first test, so equal abs(z) and abs(x) choose X,Y. A rotated
                    // normal of (0.6, -0.8, 0) has abs(y) largest and maps to X,Z. A normal of
                    // (0.7, 0.7, 0) fails both tests, since y is not strictly greater than x, and
                    // falls to Z,Y.
                    if ((normal.z >= normal.x) && (normal.z >= normal.y))
                    {
                        // X,Y
                        w[0, 0] = k[0] * p[0].x;
                        // v is the negated coordinate, so a higher y gives a lower v.
                        w[0, 1] = -k[1] * p[0].y;

                        w[1, 0] = k[0] * p[1].x;
                        w[1, 1] = -k[1] * p[1].y;

                        w[2, 0] = k[0] * p[2].x;
                        w[2, 1] = -k[1] * p[2].y;

                    }
                    else if ((normal.y > normal.x) && (normal.y > normal.z))
                    {
                        // X,Z
                        w[0, 0] = k[0] * p[0].x;
                        w[0, 1] = -k[2] * p[0].z;

                        w[1, 0] = k[0] * p[1].x;
                        w[1, 1] = -k[2] * p[1].z;

                        w[2, 0] = k[0] * p[2].x;
                        w[2, 1] = -k[2] * p[2].z;

                    }
                    else
                    {
                        // Z,Y
                        w[0, 0] = k[2] * p[0].z;
                        w[0, 1] = -k[1] * p[0].y;

                        w[1, 0] = k[2] * p[1].z;
                        w[1, 1] = -k[1] * p[1].y;

                        w[2, 0] = k[2] * p[2].z;
                        w[2, 1] = -k[1] * p[2].y;

                    }

                    for (int u = 0; u < 3; u++)
                    {
                        // texturesArrayIx advances by 6 per triangle in both branches, so it stays
                        // equal to 6 * j.
                        texturesArray[texturesArrayIx++] = w[u, 0]; texturesArray[texturesArrayIx++] = w[u, 1];
                    }
                }
                else
                    texturesArrayIx += 6;

                j++;
            }
        }

        /// <summary>
        /// Uses the same projection as ProjectCubic, but vertex and normal Y and Z are swapped on
        /// read and UV pairs are written as (v, u). The array is returned instead of being stored
        /// in obj.Textures.
        /// </summary>
        public static float[] ProjectLW(ObjectLayer obj, Vector3 txtSize)
        {
            Vector3 normal = new Vector3();
            Vector3[] p = new Vector3[3];
            float[,] w = new float[3, 3];

            Vector3 txtDim = txtSize;

            float[] k = new float[] { 1 / txtDim.x, 1 / txtDim.y, 1 / txtDim.z };


            float[] vertexCoords = obj.Vertices;
            Int32[] vertexIndices = obj.Faces;
            float[] faceNormals = obj.Normals;

            if (faceNormals == null)
            {
                faceNormals = GeomUtils.ComputeFaceNormals(vertexCoords, vertexIndices, false);
            }

            // Posizione delle texture nell'array delle texture
            Int32 texturesArrayIx = 0;

            // numFaces * 6 (6 => 3 punti per faccia * 2 coordinate u,v per ogni punto)
            TxtMapperStorage txtMapperStorage = obj.TextureBuilder;
            if (txtMapperStorage == null) return null;
            float[] texturesArray = new float[obj.NumFaces * 6];

            // Entro in ogni operazione
            foreach (OperationIndexRangeList operationIndexRangeList in txtMapperStorage.OperationToIndexMap.Values)
            {
                if (!operationIndexRangeList.IsRotation && operationIndexRangeList.UVNurbs != null)
                {
                    float[] uvNurbs = operationIndexRangeList.UVNurbs;

                    // Entro in ogni suo intervallo della lista delle facce
                    Int32 txtPos = 0;
                    foreach (Int32 face in operationIndexRangeList)
                    {
                        Int32 facexPos = face * 6;
                        // Scaling multiplies the first value of each pair by TxtSize[0] /
                        // txtSize.x and the second by TxtSize[1] / txtSize.y, so a stored size of
                        // 2 with txtSize.x 4 gives 0.5. Values 0 to 5 land at offsets 1, 0, 5, 4,
                        // 3, 2. Each pair is therefore swapped and corners 1 and 2 trade places.
                        texturesArray[facexPos + 1] = uvNurbs[txtPos++] * (k[0] * txtMapperStorage.TxtSize[0]);
                        texturesArray[facexPos + 0] = uvNurbs[txtPos++] * (k[1] * txtMapperStorage.TxtSize[1]);
                        texturesArray[facexPos + 5] = uvNurbs[txtPos++] * (k[0] * txtMapperStorage.TxtSize[0]);
                        texturesArray[facexPos + 4] = uvNurbs[txtPos++] * (k[1] * txtMapperStorage.TxtSize[1]);
                        texturesArray[facexPos + 3] = uvNurbs[txtPos++] * (k[0] * txtMapperStorage.TxtSize[0]);
                        texturesArray[facexPos + 2] = uvNurbs[txtPos++] * (k[1] * txtMapperStorage.TxtSize[1]);
                    }
                }
            }

            int j = 0;
            // Avant toutes i triangles
            for (int i = 0; i < vertexIndices.Length; i += 3)
            {
                Quaternion rotation = Quaternion.Zero;
                Vector3 pivotOrigin = Vector3.Zero;
                OperationIndexRangeList operationIndexRangeList = txtMapperStorage.IndexToOperation[j];
                if (operationIndexRangeList == null)
                {
                    rotation = Quaternion.Identity;
                }
                else if (operationIndexRangeList.IsRotation)
                {
                    rotation = operationIndexRangeList.Rotation;
                    pivotOrigin = operationIndexRangeList.Origin;
                }
                if (rotation != Quaternion.Zero)
                {
                    for (int u = 0; u < 3; u++)
                    {
                        p[u].x = vertexCoords[3 * vertexIndices[i + u]];
                        // Y and Z are read swapped, so the planes named below refer to the swapped
                        // axes.
                        p[u].y = vertexCoords[3 * vertexIndices[i + u] + 2];
                        p[u].z = vertexCoords[3 * vertexIndices[i + u] + 1];
                        p[u] = p[u] - pivotOrigin;

                    }
                    normal.x = faceNormals[i];
                    normal.y = faceNormals[i + 2];
                    normal.z = faceNormals[i + 1];
                    normal = rotation * normal;
                    normal.x = normal.x > 0 ? normal.x : -normal.x;
                    normal.y = normal.y > 0 ? normal.y : -normal.y;
                    normal.z = normal.z > 0 ? normal.z : -normal.z;
                    for (int u = 0; u < 3; u++)
                    {
                        p[u] = rotation * p[u];
                    }

                    if ((normal.z >= normal.x) && (normal.z >= normal.y))
                    {
                        // X,Y
                        w[0, 0] = k[0] * p[0].x;
                        w[0, 1] = -k[1] * p[0].y;

                        w[1, 0] = k[0] * p[1].x;
                        w[1, 1] = -k[1] * p[1].y;

                        w[2, 0] = k[0] * p[2].x;
                        w[2, 1] = -k[1] * p[2].y;

                    }
                    else if ((normal.y > normal.x) && (normal.y > normal.z))
                    {
                        // X,Z
                        w[0, 0] = k[0] * p[0].x;
                        w[0, 1] = -k[2] * p[0].z;

                        w[1, 0] = k[0] * p[1].x;
                        w[1, 1] = -k[2] * p[1].z;

                        w[2, 0] = k[0] * p[2].x;
                        w[2, 1] = -k[2] * p[2].z;

                    }
                    else
                    {
                        // Z,Y
                        w[0, 0] = k[2] * p[0].z;
                        w[0, 1] = -k[1] * p[0].y;

                        w[1, 0] = k[2] * p[1].z;
                        w[1, 1] = -k[1] * p[1].y;

                        w[2, 0] = k[2] * p[2].z;
                        w[2, 1] = -k[1] * p[2].y;

                    }

                    for (int u = 0; u < 3; u++)
                    {
                        // Each corner is written v first, then u.
                        texturesArray[texturesArrayIx++] = w[u, 1]; texturesArray[texturesArrayIx++] = w[u, 0];
                    }
                }
                else
                    texturesArrayIx += 6;

                j++;
            }

            foreach (OperationIndexRangeList operationIndexRangeList in txtMapperStorage.OperationToIndexMap.Values)
            {
                // Clears Tag on every non-rotation operation once both passes are done.
                if (!operationIndexRangeList.IsRotation)
                {
                    operationIndexRangeList.Tag = null;
                }
            }

            return texturesArray;
        }
    }
}
