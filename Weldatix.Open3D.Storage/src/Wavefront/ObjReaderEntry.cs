/*
 * Collects the faces of one object from Wavefront OBJ face lines into an ObjectLayer. Add parses a
 * face line into zero-based vertex, texture and normal indices, splits the polygon into a triangle
 * fan and drops triangles of zero area. AddVertex copies each used vertex and texture coordinate
 * once into compact lists and records the remapped index for each corner. Build must run after all
 * lines to move the lists into layer.
 */
using System;
using log4net;
using System.Collections;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.Wavefront
{
	public class ObjReaderEntry
	{
		ArrayList	txtFaceList = new ArrayList();        // Texture Face Array
		ArrayList	faceList = new ArrayList();        // Face Array
		ArrayList	vertexList = new ArrayList();      // Vertex Array
		ArrayList	txtList = new ArrayList();      // Texture Array
		/// <summary>
		/// Map an index into the source arrays to its position in the compacted lists, so shared
		/// corners are copied once.
		/// </summary>
		Dictionary<int, int>	mappedVertex = new Dictionary<int, int>();
		Dictionary<int, int>	mappedTxt = new Dictionary<int, int>();
		public	ObjectLayer		layer = new ObjectLayer();
		float[]		v, n, t;
		int			numTxtPerVertex;
		bool		invertAxes;
		
		public ObjReaderEntry(float[] v, float[] n, float[] t, int numTxtPerVertex, bool invertAxes)
		{
			this.v = v;
			this.n = n;
			this.t = t;
			this.invertAxes = invertAxes;
			this.numTxtPerVertex = numTxtPerVertex;
			layer.Material = new MaterialStorage();
		}

		static ILog log = LogManager.GetLogger("ObjReader");
		
		public void Build()
		{
			layer.Vertices = (float[]) vertexList.ToArray(typeof(float));
			layer.Faces = (int[]) faceList.ToArray(typeof(int));
			
			if (txtList.Count > 0)
			{
				// If SetTextures throws, the error is logged and the layer keeps no textures,
				// while vertices and faces stay set.
				try
				{
					layer.SetTextures((float[]) txtList.ToArray(typeof(float)), (int[]) txtFaceList.ToArray(typeof(int)));
				} catch (Exception e)
				{
					log.Error(e.ToString());
					layer.Textures = null;
				}
				
			}
    	}


		private void AddVertex(int offset)
    	{
			// Reads the corner's vertex index from row offset of the table that Add has just
			// filled.
			int index = v_aus[offset,0];
			int mappedIndex;

			if (!mappedVertex.ContainsKey(index))
			{
				int pos = index * 3;
				// When invertAxes is false the y and z axes are swapped with the new y negated;
				// when true the coordinates pass unchanged.
				if (invertAxes) {
					vertexList.Add(v[pos + 0]);
					vertexList.Add(v[pos + 1]);
					vertexList.Add(v[pos + 2]);
				} else {
					vertexList.Add(v[pos + 0]);
					vertexList.Add(-v[pos + 2]);
					vertexList.Add(v[pos + 1]);
				}
				// Calculates the new vertex position
				mappedIndex = (vertexList.Count - 1)/3;
				// After the second new vertex Count is 6, so (6-1)/3 gives index 1.
				mappedVertex.Add(index, mappedIndex);
			} else 	mappedIndex = mappedVertex[index];

			// Adds the index to the triangle array
			faceList.Add(mappedIndex);
			if (t.Length > 0)
			{
			    if (n != null)
			        index = v_aus[offset,2];
			    else index = v_aus[offset,2];
			    if (index >= 0)
			    {
					// An index beyond the texture array falls back to coordinate 0.
					if (index >= (t.Length / numTxtPerVertex))
						index = 0;
			        if (!mappedTxt.ContainsKey(index))
					{
						int pos = index*numTxtPerVertex;
						txtList.Add(t[pos + 0]);
						// The second texture component is stored negated.
						if (numTxtPerVertex > 1)
							txtList.Add(- t[pos + 1]);
						// Calculates the new texture coordinate position
						mappedIndex = (txtList.Count - 1) / 2;
						mappedTxt.Add(index, mappedIndex);
					} else 	mappedIndex = mappedTxt[index];
				}
				
				txtFaceList.Add(mappedIndex);
			}

    	}

        // Adds a polygon
		public void Add(string line, int currVerts, int currNorms, int currText)
    	{
			string[] parse;
			string[] parse2;
	    	int		pos = 0;
	    	int		i;

			parse2 = ObjReader.Split(line, ' ');
			parse = new string[parse2.Length];
			for (i = 0; i < parse2.Length; i++)
			{
				// Drops the leading f keyword and the empty tokens left by repeated spaces.
				if (parse2[i] != "" && parse2[i] != "f")
				    parse[pos++] = parse2[i];
			}
			// v_aus is static and shared by all instances; it grows only when a polygon has more
			// corners than it has rows.
			if (pos > v_aus.GetLength(0))
				v_aus = new int[pos, 3];
			
            for (i = 0; i < pos; i++)
            {
				parse2 = ObjReader.Split(parse[i], '/');
            	v_aus[i, 0] = int.Parse(parse2[0]);
            	// OBJ indices are one-based, or negative relative to the count so far: with
            	// currVerts 10, -1 becomes 9 and 1 becomes 0.
            	if (v_aus[i, 0] < 0)
            		v_aus[i, 0] = currVerts + v_aus[i, 0];
            	else v_aus[i, 0]--;
            	// A corner without a texture index takes coordinate 0, as an out-of-range one does.
            	v_aus[i, 2] = 0;
			    if (parse2.Length > 1 && parse2[1].Length > 0)
			    {
			        if (t.Length != 0) {
			        	v_aus[i, 2] = int.Parse(parse2[1]);
			        	if (v_aus[i, 2] < 0)
			        		v_aus[i, 2] = currText + v_aus[i, 2];
			        	else v_aus[i, 2]--;
			        } else if (n.Length != 0) {
			        	v_aus[i, 1] = int.Parse(parse2[1]);
			        	if (v_aus[i, 1] < 0)
			        		v_aus[i, 1] = currNorms + v_aus[i, 1];
			        	else v_aus[i, 1]--;
			        }
			    }
            	if (parse2.Length > 2) {
            		v_aus[i, 1] = int.Parse(parse2[2]);
            		if (v_aus[i, 1] < 0)
            			v_aus[i, 1] = currText + v_aus[i, 1];
            		else v_aus[i, 1]--;
            	}
            }
            // Fan triangulation: a quad with corners 0 to 3 yields triangles (0,1,2) and (0,2,3),
            // each kept only if CheckTriangle passes.
            for (i = 1; i < pos-1; i++)
		    {
		    	int v0, v1, v2;
				v0 = v_aus[0, 0];
				v1 = v_aus[i, 0];
				v2 = v_aus[i+1, 0];
				if (CheckTriangle(v0, v1, v2)) 
				{
					AddVertex(0);
					AddVertex(i);
					AddVertex(i+1);
				}
    		}
    	}

		private bool IsVertexIndex(int index)
		{
			return index >= 0 && index < v.Length / 3;
		}

		private bool CheckTriangle(int v0, int v1, int v2)
		{
			// Indices outside the vertex array reject the triangle instead of throwing.
			if (!IsVertexIndex(v0) || !IsVertexIndex(v1) || !IsVertexIndex(v2))
				return false;
			int pos = v0 * 3;
			Vector3 A = new Vector3(v[pos + 0], v[pos + 1], v[pos + 2]);
			pos = v1 * 3;
			Vector3 B = new Vector3(v[pos + 0], v[pos + 1], v[pos + 2]);
			pos = v2 * 3;
			Vector3 C = new Vector3(v[pos + 0], v[pos + 1], v[pos + 2]);
			
			float c, a, b, s, area;
			c = (B - A).Length;
			a = (C - B).Length;
			b = (A - C).Length;
			s = (c + a + b) / 2;
			// Heron's formula without the square root gives the squared area; collinear or
			// repeated points give zero or close to it and fail the Epsilon test.
			area = s * (s - c) * (s - a) * (s - b);
			
			return area > Single.Epsilon;
		}

		private static int[,] v_aus = new int[1000, 3];

   	}
}
