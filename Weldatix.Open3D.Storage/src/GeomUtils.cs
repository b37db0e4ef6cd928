/*
 * Computes per-face and per-vertex normals for triangle meshes stored as flat arrays, with three
 * floats per vertex and three vertex indices per triangle, and expands per-vertex UV pairs into
 * per-triangle UV lists. Each normal method starts with the same face pass: it takes two edge
 * vectors from the triangle's first corner, hands them to CrossAndNormalize, and stores the unit
 * result, negated when flipNormals is set. The vertex methods then walk a per-vertex list of
 * adjacent faces, built during that pass, and combine those face normals into one unit normal per
 * vertex. No state is kept between calls apart from the logger.
 */
using System;
using log4net;

namespace Weldatix.Open3D.Storage
{
	/// <summary>
	/// Geometry helper functions (normals, UV conversion).
	/// </summary>
	public class GeomUtils
	{
		#region Member Variables
		// used for logging
		private static ILog log = LogManager.GetLogger( "GeomUtils" );

		#endregion

        /// <summary>
        /// Writes the unit cross product v1 × v2 back into v1 and leaves v2 untouched, so callers
        /// read the result from v1. Parallel or zero-length inputs give length 0 and yield (0,0,0)
        /// instead of a division by zero. Example: v1 = (-1,0,0) and v2 = (0,-1,0) give sx = 0, sy
        /// = 0, sz = 1, so v1 becomes (0,0,1).
        /// </summary>
        public static void CrossAndNormalize(float[] v1, float[] v2)
        {
            float sx = (v1[1] * v2[2]) - (v2[1] * v1[2]);
            float sy = (v1[2] * v2[0]) - (v2[2] * v1[0]);
            float sz = (v1[0] * v2[1]) - (v2[0] * v1[1]);

            float len = (float)Math.Sqrt(sx * sx + sy * sy + sz * sz);

            if (len != 0)
            {
                v1[0] = sx = sx / len;
                v1[1] = sy = sy / len;
                v1[2] = sz = sz / len;
            }
            else
            {
                v1[0] = 0;
                v1[1] = 0;
                v1[2] = 0;
            }
        }



		/// <summary>
		/// Same as the four-argument overload with stopOnError false, so a bad face is patched and
		/// logged instead of aborting the call.
		/// </summary>
		public static float[] ComputeFaceNormals( float [] vertices, int [] faces, bool flipNormals )
		{
			return ComputeFaceNormals( vertices, faces, flipNormals, false );
		}
        
        /// <summary>
        /// Returns three floats per triangle, in face order; trailing values that don't fill a
        /// whole vertex or triangle are dropped by the integer divisions. A failing face either
        /// makes the whole call return null (stopOnError) or is overwritten in the caller's faces
        /// array, so the input may have changed on return.
        /// </summary>
        public static float[] ComputeFaceNormals(float[] vertices, int[] faces, bool flipNormals, bool stopOnError)
        {
            int numVertices = vertices.Length / 3;
            int numFaces = faces.Length / 3;


            float[] faceNormalList = new float[numFaces * 3];  // computed face normals


            // The list of vertex storage (for storing geometric average)
            GeomUtilsVertexStorage[] vsl = new GeomUtilsVertexStorage[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                vsl[i] = new GeomUtilsVertexStorage();
            }

            // just some space for calculations and calculation results
            float[] v1 = new float[3];
            float[] v2 = new float[3];


            // faceIndex counts triangles, while i is the matching offset into both faces and
            // faceNormalList and always equals 3 * faceIndex.
            for (int faceIndex = 0, i = 0; faceIndex < numFaces; faceIndex++, i += 3)
            {
                try
                {
                    int p0 = faces[i];
                    int p1 = faces[i + 1];
                    int p2 = faces[i + 2];

                    // adding to the vertex -> face connected list
                    vsl[p0].Add(faceIndex);
                    vsl[p1].Add(faceIndex);
                    vsl[p2].Add(faceIndex);

                    // From here p0, p1 and p2 are offsets of each corner's x coordinate in
                    // vertices, not vertex indices.
                    p0 *= 3;
                    p1 *= 3;
                    p2 *= 3;

                    // calculation of the face normals
                    v1[0] = vertices[p0] - vertices[p1];
                    v1[1] = vertices[p0 + 1] - vertices[p1 + 1];
                    v1[2] = vertices[p0 + 2] - vertices[p1 + 2];
                    v2[0] = vertices[p0] - vertices[p2];
                    v2[1] = vertices[p0 + 1] - vertices[p2 + 1];
                    v2[2] = vertices[p0 + 2] - vertices[p2 + 2];

                    // (p0 - p1) × (p0 - p2) equals (p1 - p0) × (p2 - p0), so corners listed
                    // counter-clockwise as seen from the front give a normal pointing toward the
                    // viewer.
                    CrossAndNormalize(v1, v2);

                    if (flipNormals)
                    {
                        faceNormalList[i] = -v1[0];
                        faceNormalList[i + 1] = -v1[1];
                        faceNormalList[i + 2] = -v1[2];
                    }
                    else
                    {
                        faceNormalList[i] = v1[0];
                        faceNormalList[i + 1] = v1[1];
                        faceNormalList[i + 2] = v1[2];
                    }
                }
                catch (Exception ex)
                {
                    // An index outside the vertices or vsl arrays throws IndexOutOfRangeException
                    // and lands here; the number logged is the offset i, which is three times the
                    // face index.
                    string error = "Error computing face normal for face: "+i+" ("+ex.ToString()+")";
                    log.Error(error);
                    if (stopOnError)
                    {
                        return null;
                    }
                    // Rimpiazzo le facce con errori con la prima faccia
                    faces[i] = 0;
                    faces[i+1] = 0;
                    faces[i+2] = 0;

                    // The degenerate triangle gets the fixed unit normal (0,1,0), so every face in
                    // the result still has a unit-length normal.
                    faceNormalList[i] = 0;
                    faceNormalList[i + 1] = 1;
                    faceNormalList[i + 2] = 0;
                }
            }

            return faceNormalList;
        }

        /// <summary>
        /// Variant of ComputeVertexNormals in which every adjacent triangle counts once, so a flat
        /// area split into many triangles outweighs a single face. There is no try/catch here, so a
        /// face index outside the vertex range throws to the caller.
        /// </summary>
        public static float[] ComputeVertexNormals_old(float[] vertices, int[] faces, bool flipNormals)
        {
            int numVertices = vertices.Length / 3;
            int numFaces = faces.Length / 3;


            float[] faceNormalList = new float[numFaces * 3];  // computed face normals
            float[] vertexNormalList = new float[numVertices * 3];  // computed vertex normals


            // The list of vertex storage (for storing geometric average)
            GeomUtilsVertexStorage[] vsl = new GeomUtilsVertexStorage[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                vsl[i] = new GeomUtilsVertexStorage();
            }

            // just some space for calculations and calculation results
            float[] v1 = new float[3];
            float[] v2 = new float[3];


            // Same face pass as ComputeFaceNormals, but it also records in vsl which faces use
            // each vertex, which the averaging loop below depends on.
            for (int faceIndex = 0, i = 0; faceIndex < numFaces; faceIndex++, i += 3)
            {
                int p0 = faces[i];
                int p1 = faces[i + 1];
                int p2 = faces[i + 2];

                // adding to the vertex -> face connected list
                vsl[p0].Add(faceIndex);
                vsl[p1].Add(faceIndex);
                vsl[p2].Add(faceIndex);

                p0 *= 3;
                p1 *= 3;
                p2 *= 3;

                // calculation of the face normals
                v1[0] = vertices[p0] - vertices[p1];
                v1[1] = vertices[p0 + 1] - vertices[p1 + 1];
                v1[2] = vertices[p0 + 2] - vertices[p1 + 2];
                v2[0] = vertices[p0] - vertices[p2];
                v2[1] = vertices[p0 + 1] - vertices[p2 + 1];
                v2[2] = vertices[p0 + 2] - vertices[p2 + 2];

                CrossAndNormalize(v1, v2);

                if (flipNormals)
                {
                    faceNormalList[i] = -v1[0];
                    faceNormalList[i + 1] = -v1[1];
                    faceNormalList[i + 2] = -v1[2];
                }
                else
                {
                    faceNormalList[i] = v1[0];
                    faceNormalList[i + 1] = v1[1];
                    faceNormalList[i + 2] = v1[2];
                }
            }



            float x, y, z;
            int j, p;
            // now we have a normalized face normal in faceNormalList
            // so what we need now is to compute a normalizedsum of all adjacent face normals
            // To compute such a sum, we just go thru our vertex -> face list to get our required faces
            for (int vertexIndex = 0, i = 0; vertexIndex < numVertices; vertexIndex++, i += 3)
            {
                x = y = z = 0;
                for (j = 0; j < vsl[vertexIndex].Size; j++)
                {
                    p = vsl[vertexIndex].FaceList[j] * 3;
                    x += faceNormalList[p];
                    y += faceNormalList[p + 1];
                    z += faceNormalList[p + 2];
                }
                // Dividing by Size doesn't change the direction; the renormalization sets the
                // length. Example: faces (0,0,1) and (1,0,0) average to (0.5,0,0.5), length 0.707,
                // giving (0.707,0,0.707).
                if (vsl[vertexIndex].Size > 0)
                {
                    x /= vsl[vertexIndex].Size;
                    y /= vsl[vertexIndex].Size;
                    z /= vsl[vertexIndex].Size;

                    // here we renormalize the normal sum
                    float len = (float)Math.Sqrt(x * x + y * y + z * z);

                    if (len != 0)
                    {
                        vertexNormalList[i] = x / len;
                        vertexNormalList[i + 1] = y / len;
                        vertexNormalList[i + 2] = z / len;
                    }
                    else
                    {
                        // Normals that cancel exactly, such as (0,0,1) and (0,0,-1), leave the
                        // zero vector here.
                        vertexNormalList[i] = x;
                        vertexNormalList[i + 1] = y;
                        vertexNormalList[i + 2] = z;
                    }
                }
                else
                {
                    // A vertex used by no face gets the fixed unit normal (1,0,0).
                    vertexNormalList[i] = 1;
                    vertexNormalList[i + 1] = 0;
                    vertexNormalList[i + 2] = 0;
                }
            }

            return vertexNormalList;
        }


        /// <summary>
        /// Like ComputeVertexNormals_old, but an adjacent face whose normal is within 0.01 on every
        /// component of an earlier face of the same vertex is skipped. Each orientation around a
        /// vertex therefore counts once, however many triangles share it. Example: three faces at
        /// (0,0,1) and one at (1,0,0) give (0.707,0,0.707) here, while the _old variant gives
        /// (0.316,0,0.949). Flipping carries through because the sums use the already flipped face
        /// normals.
        /// </summary>
        public static float[] ComputeVertexNormals(float[] vertices, int[] faces, bool flipNormals)
        {
            int numVertices = vertices.Length / 3;
            int numFaces = faces.Length / 3;


            float[] faceNormalList = new float[numFaces * 3];  // computed face normals
            float[] vertexNormalList = new float[numVertices * 3];  // computed vertex normals


            // The list of vertex storage (for storing geometric average)
            GeomUtilsVertexStorage[] vsl = new GeomUtilsVertexStorage[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                vsl[i] = new GeomUtilsVertexStorage();
            }

            // just some space for calculations and calculation results
            float[] v1 = new float[3];
            float[] v2 = new float[3];


            for (int faceIndex = 0, i = 0; faceIndex < numFaces; faceIndex++, i += 3)
            {
                int p0 = faces[i];
                int p1 = faces[i + 1];
                int p2 = faces[i + 2];

                // adding to the vertex -> face connected list
                vsl[p0].Add(faceIndex);
                vsl[p1].Add(faceIndex);
                vsl[p2].Add(faceIndex);

                p0 *= 3;
                p1 *= 3;
                p2 *= 3;

                // calculation of the face normals
                v1[0] = vertices[p0] - vertices[p1];
                v1[1] = vertices[p0 + 1] - vertices[p1 + 1];
                v1[2] = vertices[p0 + 2] - vertices[p1 + 2];
                v2[0] = vertices[p0] - vertices[p2];
                v2[1] = vertices[p0 + 1] - vertices[p2 + 1];
                v2[2] = vertices[p0 + 2] - vertices[p2 + 2];

                CrossAndNormalize(v1, v2);

                if (flipNormals)
                {
                    faceNormalList[i] = -v1[0];
                    faceNormalList[i + 1] = -v1[1];
                    faceNormalList[i + 2] = -v1[2];
                }
                else
                {
                    faceNormalList[i] = v1[0];
                    faceNormalList[i + 1] = v1[1];
                    faceNormalList[i + 2] = v1[2];
                }
            }


            // Here y counts the faces kept, while x, z and last_x accumulate the x, y and z
            // components of the normal sum, in that order.
            float x, y, z,last_x;
            float tollerance = 0.01f;
            int j, p,q;
            // now we have a normalized face normal in faceNormalList
            // so what we need now is to compute a normalizedsum of all adjacent face normals
            // To compute such a sum, we just go thru our vertex -> face list to get our required faces
            for (int vertexIndex = 0, i = 0; vertexIndex < numVertices; vertexIndex++, i += 3)
            {
                x = y = z = last_x = 0;
                for (j = 0; j < vsl[vertexIndex].Size; j++)
                {
                    bool add_me = false;
                    p = vsl[vertexIndex].FaceList[j] * 3;
                    // se il dato è analogo a uno precendente lo cancello
                    for (int l = 0; l < j; l++)
                    {
                        q = vsl[vertexIndex].FaceList[l] * 3;
                        // A match against any earlier face of this vertex, kept or skipped, sets
                        // add_me and excludes face j from the sum.
                        if ( (Math.Abs(faceNormalList[p] - faceNormalList[q]) < tollerance) &&
                            (Math.Abs(faceNormalList[p + 1] - faceNormalList[q + 1]) < tollerance) &&
                            (Math.Abs(faceNormalList[p + 2] - faceNormalList[q + 2]) < tollerance))
                        {
                            add_me = true;
                            break;
                        }
                    }

                    // The first face (j = 0) has no earlier face to match, so y is at least 1
                    // whenever Size > 0 and the division below is never by zero.
                    if (!add_me)
                    {
                        y++;
                        x += faceNormalList[p];
                        z += faceNormalList[p + 1];
                        last_x += faceNormalList[p + 2];
                    }
                }
                if (vsl[vertexIndex].Size > 0)
                {
                    x /= y;
                    z /= y;
                    last_x /= y;

                    // here we renormalize the normal sum
                    float len = (float)Math.Sqrt(x * x + z * z + last_x * last_x);

                    if (len != 0)
                    {
                        vertexNormalList[i] = x / len;
                        vertexNormalList[i + 1] = z / len;
                        vertexNormalList[i + 2] = last_x / len;
                    }
                    else
                    {
                        // When the kept normals cancel, the vertex falls back to its first
                        // adjacent face's normal instead of a zero vector.
                        vertexNormalList[i] = faceNormalList[3 * vsl[vertexIndex].FaceList[0]];
                        vertexNormalList[i + 1] = faceNormalList[3 * vsl[vertexIndex].FaceList[0] + 1];
                        vertexNormalList[i + 2] = faceNormalList[3 * vsl[vertexIndex].FaceList[0] + 2];
                    }
                }
                else
                {
                    // Vertices that no face references get (1,0,0), as in the _old variant.
                    vertexNormalList[i] = 1;
                    vertexNormalList[i + 1] = 0;
                    vertexNormalList[i + 2] = 0;
                }
            }

            return vertexNormalList;
        }






        /// <summary>
        /// Euclidean length of a vector of any size; an empty array gives 0.
        /// </summary>
        public static float VectorLength(float[] a)
        {
            float sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += a[i] * a[i];
            return (float)Math.Sqrt(sum);
        }

        /// <summary>
        /// Converte coordinate UV per vertice in coordinate per triangolo.
        /// Le coordinate dei vertici condivisi devono essere esplicitamente definite per ogni triangolo.
        /// </summary>
        /// <param name="vertexUV"></param>
        /// <param name="triangleMap"></param>
        /// <returns></returns>
        public static float[] ConvertUVToPerTriangles(float[] vertexUV, int[] triangleMap)
        {
            // vertexUV holds two floats (u, v) per vertex and the result holds six per triangle,
            // one pair per corner in triangleMap order, so shared vertices are written once per
            // triangle. Example: triangleMap {2,0,1} yields {u2,v2,u0,v0,u1,v1}.
            int tris = triangleMap.Length / 3;
            int i = 0;
            float[] uv = new float[tris * 6];
            int m = 0;
            for (int x = 0; x < tris; x++)
            {
                uv[i++] = vertexUV[triangleMap[m] * 2];
                uv[i++] = vertexUV[triangleMap[m] * 2 + 1];

                uv[i++] = vertexUV[triangleMap[m + 1] * 2];
                uv[i++] = vertexUV[triangleMap[m + 1] * 2 + 1];

                uv[i++] = vertexUV[triangleMap[m + 2] * 2];
                uv[i++] = vertexUV[triangleMap[m + 2] * 2 + 1];
                m += 3;
            }
            return uv;
        }

	}

}
