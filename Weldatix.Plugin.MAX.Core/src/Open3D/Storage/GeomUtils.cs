/*
 * Geometry helpers for indexed triangle meshes stored as flat arrays: vertices hold three floats
 * per vertex and faces hold three vertex indices per triangle. Face normals come from the
 * normalized cross product of two triangle edges, computed by CrossAndNormalize. The vertex-normal
 * methods first record, for each vertex, a GeomUtilsVertexStorage list of the faces that use it,
 * then average those faces' normals. Counts come from integer division, so trailing entries short
 * of a full triple are ignored.
 */
using System;

using log4net;

namespace Weldatix.Open3D.Storage
{
	/// <summary>
	/// Growable list of the face numbers that touch one vertex; only the first Size entries of
	/// FaceList are valid.
	/// </summary>
	class GeomUtilsVertexStorage
	{
		public int[] FaceList;
		public int Size;

		public GeomUtilsVertexStorage()
		{
			FaceList = new int[8];
			Size = 0;
		}
       
		/// <summary>
		/// Doubles capacity when full and copies the existing entries, so the ninth Add grows the
		/// initial 8 slots to 16.
		/// </summary>
		public void Add(int faceIdx)
		{
			if (Size == FaceList.Length)
			{				
				int[] listTmp = new int[Size*2];
				for (int i = 0 ; i < Size ; i++)
					listTmp[i] = FaceList[i];	

			   FaceList = listTmp;
			}
		
			FaceList[Size++] = faceIdx;
		}
	}	
	
	public class GeomUtils
	{
	    static private ILog log = LogManager.GetLogger("GeomUtils");

		/// <summary>
		/// Writes the unit cross product v1 × v2 back into v1 and leaves v2 untouched; parallel or
		/// zero-length inputs give the zero vector instead of dividing by zero. Example: v1 (1,0,0)
		/// and v2 (0,1,0) make v1 (0,0,1).
		/// </summary>
		public static void CrossAndNormalize(float[] v1, float[] v2)
		{
			float crossX,crossY,crossZ,norm;

			crossX = v1[1]*v2[2] - v2[1]*v1[2];
			crossY = v1[2]*v2[0] - v2[2]*v1[0];
			crossZ = v1[0]*v2[1] - v2[0]*v1[1];
						
			norm = (float)System.Math.Sqrt(crossX*crossX + crossY*crossY + crossZ*crossZ);
			if (norm != 0)
			{
				v1[0] = crossX = crossX / norm;
				v1[1] = crossY = crossY / norm;
				v1[2] = crossZ = crossZ / norm;
				
			}
			else
			{
				v1[0] = v1[1] = v1[2] = 0;
			}
		}	
		
		/**	Compute face normals of a mesh.
		*	@return: the list of normals (3 floats per face).
		*/
		public static float[] ComputeFaceNormals(float[] vertices, int[] faces, bool flipNormals)
		{
			// Delegates with stopOnError false, so a failing face is logged and patched rather
			// than ending the computation.
			return ComputeFaceNormals(vertices, faces, flipNormals, false);
		}
		/// <summary>
		/// Returns three floats per face, or null when stopOnError is set and a face throws. Each
		/// normal is (p1−p2)×(p1−p3), which equals (p2−p1)×(p3−p1), so it follows the right-hand
		/// rule for the winding p1, p2, p3: corners (0,0,0), (1,0,0), (0,1,0) give (0,0,1), and
		/// flipNormals negates it.
		/// </summary>
		public static float[] ComputeFaceNormals(float[] vertices, int[] faces, bool flipNormals, bool stopOnError)
		{
			int nVerts = vertices.Length / 3;
			int nFaces = faces.Length / 3;
			
			float[] computedFaceNormals = new float[nFaces*3];
			GeomUtilsVertexStorage[] sharedFaces = new GeomUtilsVertexStorage[nVerts];			

			for (int i = 0 ; i < nVerts ; i++)
				sharedFaces[i] = new GeomUtilsVertexStorage();

			float[] v1 = new float[3];
			float[] v2 = new float[3];
            		
			int faceIdx = 0;
			int faceIdxMul3 = 0;
			while (faceIdx < nFaces)
			{			    
                try
                {
                    int f1 = faces[faceIdxMul3];
                    int f2 = faces[faceIdxMul3 + 1];
                    int f3 = faces[faceIdxMul3 + 2];

                    // A vertex index outside the vertex range throws here, which sends the face to
                    // the catch block.
                    sharedFaces[f1].Add(faceIdx);					
                    sharedFaces[f2].Add(faceIdx);					
                    sharedFaces[f3].Add(faceIdx);

                    f1 = f1 * 3;
                    f2 = f2 * 3;
                    f3 = f3 * 3;

                    v1[0] = vertices[f1] - vertices[f2];
                    v1[1] = vertices[f1 + 1] - vertices[f2 + 1];
                    v1[2] = vertices[f1 + 2] - vertices[f2 + 2];

                    v2[0] = vertices[f1] - vertices[f3];
                    v2[1] = vertices[f1 + 1] - vertices[f3 + 1];
                    v2[2] = vertices[f1 + 2] - vertices[f3 + 2];

                    GeomUtils.CrossAndNormalize(v1, v2);
                    if (flipNormals)
                    {
                        computedFaceNormals[faceIdxMul3] = -v1[0];
                        computedFaceNormals[faceIdxMul3 + 1] = -v1[1];
                        computedFaceNormals[faceIdxMul3 + 2] = -v1[2];
                    }
                    else
                    {
                        computedFaceNormals[faceIdxMul3] = v1[0];
                        computedFaceNormals[faceIdxMul3 + 1] = v1[1];
                        computedFaceNormals[faceIdxMul3 + 2] = v1[2];
                    }
                }
			    catch (System.Exception e)
			    {
			        // The message reports faceIdxMul3, the face's offset in faces (three times its
			        // number), not the face number. Without stopOnError the face's three indices
			        // are overwritten with 0 in the caller's array and it gets the fixed normal
			        // (0,1,0), so the caller's faces array comes back changed.
			        log.Error("Error computing face normals for face: "+faceIdxMul3+" ("+e.ToString()+")");
			        if(stopOnError) return null;
                    
			        faces[faceIdxMul3]=0;
                    faces[faceIdxMul3 + 1]=0;
                    faces[faceIdxMul3 + 2]=0;

                    computedFaceNormals[faceIdxMul3] = 0;
                    computedFaceNormals[faceIdxMul3 + 1] = 1;
                    computedFaceNormals[faceIdxMul3 + 2] = 0;
			    }
               
                faceIdx++;
				faceIdxMul3 += 3;
			}
			
			return computedFaceNormals;
		}

		/**	Compute vertex normals of a mesh with basic Normal averaging method.
		*	@return: the list of normals (3 floats per vertex).
		*/
		public static float[] ComputeVertexNormals_old(float[] vertices, int[] faces, bool flipNormals)
		{			
			// Plain averaging: every face touching a vertex counts once, including faces with
			// near-identical normals. A vertex used by no face gets (1,0,0), and an average of
			// zero length, e.g. from two opposite faces, is stored as the zero vector.
			int nVerts = vertices.Length / 3;
			int nFaces = faces.Length / 3;
			
			float[] computedFaceNormals = new float[nFaces*3];
			float[] vertexNormals = new float[nVerts*3];
			GeomUtilsVertexStorage[] sharedFaces = new GeomUtilsVertexStorage[nVerts];			

			for (int i = 0 ; i < nVerts ; i++)
				sharedFaces[i] = new GeomUtilsVertexStorage();

			float[] v1 = new float[3];
			float[] v2 = new float[3];
			
			int face, faceX3;
			for (face = 0, faceX3 = 0 ; face < nFaces ; face++, faceX3 += 3)
			{
				int f1 = faces[faceX3];
				int f2 = faces[faceX3+1];
				int f3 = faces[faceX3+2];

				sharedFaces[f1].Add(face);					
				sharedFaces[f2].Add(face);					
				sharedFaces[f3].Add(face);

				f1 = f1*3;
				f2 = f2*3;
				f3 = f3*3;

				v1[0] = vertices[f1] - vertices[f2];
				v1[1] = vertices[f1+1] - vertices[f2+1];
				v1[2] = vertices[f1+2] - vertices[f2+2];

				v2[0] = vertices[f1] - vertices[f3];
				v2[1] = vertices[f1+1] - vertices[f3+1];
				v2[2] = vertices[f1+2] - vertices[f3+2];
                
				GeomUtils.CrossAndNormalize(v1, v2);
				if (flipNormals)
				{
					computedFaceNormals[faceX3] = -v1[0];
					computedFaceNormals[faceX3+1] = -v1[1];
					computedFaceNormals[faceX3+2] = -v1[2];
				}
				else
				{
					computedFaceNormals[faceX3] = v1[0];
					computedFaceNormals[faceX3+1] = v1[1];
					computedFaceNormals[faceX3+2] = v1[2];
				}
			}
			
			int vertex, vertexX3;
			for (vertex = 0, vertexX3 = 0 ; vertex < nVerts ; vertex++, vertexX3+=3)
			{
				float normalX=0.0f,normalY=0.0f,normalZ=0.0f;
				int face_x3;

				for (int sharedFace = 0 ; sharedFace < sharedFaces[vertex].Size ; sharedFace++)
				{
					face_x3 = sharedFaces[vertex].FaceList[sharedFace] * 3;
					normalX += computedFaceNormals[face_x3];
					normalY += computedFaceNormals[face_x3+1];
					normalZ += computedFaceNormals[face_x3+2];
				}
				
				if (sharedFaces[vertex].Size > 0)
				{
					normalX /= sharedFaces[vertex].Size;
					normalY /= sharedFaces[vertex].Size;
					normalZ /= sharedFaces[vertex].Size;
					
					float norm = (float) System.Math.Sqrt(normalX*normalX + normalY*normalY + normalZ*normalZ);
					if (norm != 0)
					{
						vertexNormals[vertexX3] = normalX / norm;
						vertexNormals[vertexX3+1] = normalY / norm;
						vertexNormals[vertexX3+2] = normalZ / norm;
					}
					else
					{
						vertexNormals[vertexX3] = normalX;
						vertexNormals[vertexX3+1] = normalY;
						vertexNormals[vertexX3+2] = normalZ;
					}
				}
				else
				{
					vertexNormals[vertexX3] = 1;
					vertexNormals[vertexX3+1] = 0;
					vertexNormals[vertexX3+2] = 0;
				}
			}
			
			return vertexNormals;
		}
		/// <summary>
		/// Like the plain average, but a face normal within 0.01 per component of an earlier face
		/// in the same vertex's list is skipped, so a flat region split into many triangles counts
		/// once. Example: normals (0,0,1), (0,0,1), (1,0,0) average to (0.5,0,0.5), about
		/// (0.707,0,0.707) once normalized, where plain averaging gives about (0.447,0,0.894).
		/// </summary>
		public static float[] ComputeVertexNormals(float[] vertices, int[] faces, bool flipNormals)
		{			
			int nVerts = vertices.Length / 3;
			int nFaces = faces.Length / 3;
			
			float[] computedFaceNormals = new float[nFaces*3];
			float[] vertexNormals = new float[nVerts*3];
			GeomUtilsVertexStorage[] sharedFaces = new GeomUtilsVertexStorage[nVerts];			

			for (int i = 0 ; i < nVerts ; i++)
				sharedFaces[i] = new GeomUtilsVertexStorage();

			float[] v1 = new float[3];
			float[] v2 = new float[3];
			
			int face, faceX3;
			for (face = 0, faceX3 = 0 ; face < nFaces ; face++, faceX3 += 3)
			{
				int f1 = faces[faceX3];
				int f2 = faces[faceX3+1];
				int f3 = faces[faceX3+2];

				sharedFaces[f1].Add(face);					
				sharedFaces[f2].Add(face);					
				sharedFaces[f3].Add(face);

				f1 = f1*3;
				f2 = f2*3;
				f3 = f3*3;

				v1[0] = vertices[f1] - vertices[f2];
				v1[1] = vertices[f1+1] - vertices[f2+1];
				v1[2] = vertices[f1+2] - vertices[f2+2];

				v2[0] = vertices[f1] - vertices[f3];
				v2[1] = vertices[f1+1] - vertices[f3+1];
				v2[2] = vertices[f1+2] - vertices[f3+2];
                
				GeomUtils.CrossAndNormalize(v1, v2);
				if (flipNormals)
				{
					computedFaceNormals[faceX3] = -v1[0];
					computedFaceNormals[faceX3+1] = -v1[1];
					computedFaceNormals[faceX3+2] = -v1[2];
				}
				else
				{
					computedFaceNormals[faceX3] = v1[0];
					computedFaceNormals[faceX3+1] = v1[1];
					computedFaceNormals[faceX3+2] = v1[2];
				}
			}
			
			// Per-component tolerance for treating two face normals as the same direction.
			float epsilon = 0.01f;
			int vertex, vertexX3;
            float normalX, normalY, normalZ, normal;
            int nbAdd;
            for (vertex = 0, vertexX3 = 0; vertex < nVerts; vertex++, vertexX3 += 3)
            {
                normal = normalX = normalY = normalZ = 0;
                nbAdd = 0;
                for (int sharedFace = 0; sharedFace < sharedFaces[vertex].Size; sharedFace++)
                {
                    bool found = false;
                    int face_x3 = sharedFaces[vertex].FaceList[sharedFace] * 3;
                    // Compares only against faces earlier in this vertex's list, so the first face
                    // is always added and nbAdd is at least 1 whenever Size is positive.
                    for (int sharedFace2 = 0; sharedFace2 < sharedFace; sharedFace2++)
                    {
                        int face2_x3 = sharedFaces[vertex].FaceList[sharedFace2] * 3;
                        if (System.Math.Abs(computedFaceNormals[face_x3] - computedFaceNormals[face2_x3]) < epsilon)
                            if (System.Math.Abs(computedFaceNormals[face_x3 + 1] - computedFaceNormals[face2_x3 + 1]) < epsilon)
                                if (System.Math.Abs(computedFaceNormals[face_x3 + 2] - computedFaceNormals[face2_x3 + 2]) < epsilon)
                                {
                                    found = true;
                                    break;
                                }
                    }
                    if(!found)
                    {
                        nbAdd++;
                        normalX += computedFaceNormals[face_x3];
                        normalY += computedFaceNormals[face_x3 + 1];
                        normalZ += computedFaceNormals[face_x3 + 2];
                    }
                }

                // Dividing by nbAdd rather than Size averages only the distinct normals; the check
                // on Size keeps nbAdd from being zero.
                if (sharedFaces[vertex].Size > 0)
                {
                    normalX /= nbAdd;
                    normalY /= nbAdd;
                    normalZ /= nbAdd;

                    normal = (float)System.Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ);
                    if (normal != 0)
                    {
                        vertexNormals[vertexX3] = normalX / normal;
                        vertexNormals[vertexX3 + 1] = normalY / normal;
                        vertexNormals[vertexX3 + 2] = normalZ / normal;
                    }
                    else
                    {
                        // When the distinct normals cancel, e.g. (0,0,1) and (0,0,-1), the vertex
                        // takes the normal of its first listed face instead of a zero vector.
                        vertexNormals[vertexX3] = computedFaceNormals[3 * sharedFaces[vertex].FaceList[0]];
                        vertexNormals[vertexX3 + 1] = computedFaceNormals[3 * sharedFaces[vertex].FaceList[0] + 1];
                        vertexNormals[vertexX3 + 2] = computedFaceNormals[3 * sharedFaces[vertex].FaceList[0] + 2];
                    }
                }
                else
                {
                    // A vertex used by no face gets (1,0,0), as in the plain method.
                    vertexNormals[vertexX3] = 1;
                    vertexNormals[vertexX3 + 1] = 0;
                    vertexNormals[vertexX3 + 2] = 0;
                }
            }
			
			return vertexNormals;
		}

		/* Compute the length of a vector.
		*	@return: the vector length.
		*/
		public static float VectorLength(float[] a)
		{
			// Euclidean length of an array of any size; an empty array gives 0.
			float norm = 0;
			for (int i = 0 ; i < a.Length ; i++)
				norm += a[i]*a[i];
			return (float)System.Math.Sqrt(norm);
		}

		/* Convert per vertex UV coordinates to per triangles mapping.
		*	@return: the list of mapped UVs.
		*/
		public static float[] ConvertUVToPerTriangles(float[] vertexUV, int[] triangleMap)
		{
			// vertexUV holds two floats per vertex, and the result holds six per triangle, one u,v
			// pair per corner in the triangle's order, so a vertex shared by several triangles is
			// repeated. Example: triangle (2,0,1) starts with vertexUV[4] and vertexUV[5].
			int nbTri = triangleMap.Length / 3;
			int idx = 0;
			float[] uv = new float[nbTri * 6];
			for(int i = 0, idxTri = 0;i < nbTri;i++, idxTri += 3)
			{
				uv[idx++] = vertexUV[triangleMap[idxTri] * 2];			// u
				uv[idx++] = vertexUV[triangleMap[idxTri] * 2 + 1];		// v

				uv[idx++] = vertexUV[triangleMap[idxTri + 1] * 2];		// u
				uv[idx++] = vertexUV[triangleMap[idxTri + 1] * 2 + 1];	// v

				uv[idx++] = vertexUV[triangleMap[idxTri + 2] * 2];		// u
				uv[idx++] = vertexUV[triangleMap[idxTri + 2] * 2 + 1];	// v
			}
			return uv;
		}
	}
}
