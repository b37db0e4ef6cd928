/*
 * Computes vertex normals for an indexed triangle mesh given as flat arrays: vertices holds three
 * floats per vertex and faces three vertex indices per triangle. The first method averages
 * area-weighted face normals into one normal per vertex through VNormal chains. The second
 * delegates to GeomUtils. The third splits normals at creases: it links each triangle corner into
 * a per-vertex GLMnode list, averages corners whose face normals lie within the angle, and returns
 * outFaceNormals with one output-normal index per corner.
 */
using System;
using GeomUtils=Weldatix.Open3D.MathLib.GeomUtils;
using Weldatix.Open3D.MathLib;
using log4net;

namespace Weldatix.Open3D.Storage
{
	public class NormalSmoother
	{
		public NormalSmoother()
		{
		}
		
		/// <summary>
		/// Leaves a zero-length vector unchanged rather than dividing by zero.
		/// </summary>
		static private void Normalize(float[] v)
		{
			float length = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
			if (length == 0.0f)
				return;
			v[0] /= length; 
			v[1] /= length;
			v[2] /= length;
		}

		static float Dot(float[] v1, float[] v2)
		{
			return v1[0]*v2[0]+v1[1]*v2[1]+v1[2]*v2[2];
		}

		/// <summary>
		/// v1 and v2 are float offsets of each vector's x component, such as face * 3, not vector
		/// numbers.
		/// </summary>
		static float Dot(float[] normals,int v1,int v2)
		{
			return normals[v1]*normals[v2]+normals[v1+1]*normals[v2+1]+normals[v1+2]*normals[v2+2];
		}

		/// <summary>
		/// Returns, in radians, the angle between the incoming edge (previous corner to this one)
		/// and the outgoing edge. That is pi minus the interior angle, so a right-angle corner
		/// gives pi/2. A degenerate edge gives 0.
		/// </summary>
		private float FindVertexAngle(float[] vertices, int[] faces, int face, int corner)
		{
			int v1 = (corner + 1) % 3;
			int v2 = (corner + 2) % 3;
			Vector3[] temp = new Vector3[3];
			int index = faces[face*3] * 3;
			temp[0]=new Vector3(vertices[index],vertices[index+1],vertices[index+2]);
			index = faces[face*3+1] * 3;
			temp[1]=new Vector3(vertices[index],vertices[index+1],vertices[index+2]);
			index = faces[face*3+2] * 3;
			temp[2]=new Vector3(vertices[index],vertices[index+1],vertices[index+2]);
			Vector3 edge1 = temp[v1] - temp[corner];
			Vector3 edge2 = temp[corner] - temp[v2];
			float length = edge1.Length;
			if (length == 0.0)
				return length;
			edge1 = edge1 / length;
			length = edge2.Length;
			if (length == 0.0)
				return length;
			edge2 = edge2 / length;
			float dot = edge1.Dot(edge2);
			// Rounding can push a unit dot product just past ±1, where Math.Acos would return NaN.
			if (dot > 1.0)
				dot = 1.0f;
			if (dot < -1.0)
				dot = -1.0f;
			return (float) Math.Acos(dot);
		}
		
		public static void ComputeSmoothVertexNormals1(float[] vertices,float[] faceNormals, int[] faces, ref float[] outNormals,ref int[] outFaceNormals, float angle)
		{
			
			int nv = vertices.Length / 3;
			int nf = faces.Length / 3;
			float cangle = (float)Math.Cos(angle * 3.14159265358979323844 / 180.0);
			int v;

			int face;
			int k;
			int[] index;
			int index_0;
			
			VNormal [] vnormals = new VNormal[nv];
			Vector3[] newNormals = new Vector3[nf] ; 			
		    for( v=0;v<nv;v++)
		    	 vnormals[v] = new VNormal();
		    
		    // calcola normali dei triangoli
		    face=0;
		    index_0=0;
		    // Each face's cross product is added to its three vertices before it is normalized, so
		    // larger triangles weigh more. Smoothing group 1 makes every face share one entry per
		    // vertex.
		    for (; face < nf; face++,index_0+=3) {
		    	index=new int[3];
		    	index[0]=faces[index_0] * 3;
		    	index[1]=faces[index_0+1] * 3;
		    	index[2]=faces[index_0+2] * 3;
		    	Vector3 v1 = new Vector3(vertices[index[0]], vertices[index[0]+1], vertices[index[0]+2]);
				Vector3 v2 = new Vector3(vertices[index[1]], vertices[index[1]+1], vertices[index[1]+2]);
				Vector3 v3 = new Vector3(vertices[index[2]], vertices[index[2]+1], vertices[index[2]+2]);
			    Vector3 u = v2 - v1;
			    // (v2 - v1) × (v3 - v2) equals (v2 - v1) × (v3 - v1), so this matches the face
			    // normal computed in ComputeSmoothVertexNormals.
			    Vector3 w = v3 - v2;
				newNormals[face]= u.Cross(w);
				//angoli triangolo
				for ( k = 0; k < 3; k++)	
				     vnormals[faces[index_0 + k]].AddNormal(newNormals[face],1);		    	
				newNormals[face].Normalize(); 
		    }
		    
			for( v=0;v<nv;v++)
		    	 vnormals[v].Normalize(); // sistema le normali mediate calcolate sui vertici
		     
			 outNormals = new float[3 * nv];
			 v=0;
			 int poutNormals=0;
			 for (; v < nv; v++,poutNormals+=3) {
					VNormal n= vnormals[v];
					outNormals[poutNormals] = n.norm.x;
					outNormals[poutNormals+1] = n.norm.y;
					outNormals[poutNormals+2] = n.norm.z;
			 }
			
			 outFaceNormals = new int[nf*3];
			 v = 0;
			// Each corner keeps its vertex index as its normal index, because outNormals holds one
			// normal per vertex.
			for (; v < faces.Length; v++) {
				outFaceNormals[v] = faces[v];
			 }
		}
		
		public static void ComputeSmoothVertexNormals2(float[] vertices,float[] faceNormals, int[] faces, ref float[] outNormals,ref int[] outFaceNormals, float angle)
		{
			int nv = vertices.Length / 3;
			int nf = faces.Length / 3;
         	outNormals=GeomUtils.ComputeVertexNormals(vertices,faces, false);
         	 outFaceNormals = new int[nf*3];
			 int v = 0;
			// The face list is copied unchanged into outFaceNormals.
			for (; v < faces.Length; v++) {
				outFaceNormals[v] = faces[v];
			 }

		}
		
		/// <summary>
		/// faceNormals must hold three floats per face, since it is read at face * 3. outNormals is
		/// rebuilt with one entry per distinct corner result, and outFaceNormals maps each faces
		/// slot to an outNormals entry.
		/// </summary>
		public static void ComputeSmoothVertexNormals(float[] vertices,float[] faceNormals, int[] faces, ref float[] outNormals,ref int[] outFaceNormals, float angle)
		{
			ILog logger = log4net.LogManager.GetLogger("computesmootvertnormals");
			GLMnode[] v; GLMnode vnode; 
			float[] net;    
			int normalIndex; 
			float dot,cangle;
			int nv = vertices.Length / 3;
			int nf = faces.Length / 3;
	        // With angle 30, cangle is about 0.866. Because of the Math.Abs below, faces smooth
	        // together when their normals differ by less than 30° or by more than 150°.
	        cangle = (float)Math.Cos(angle * 3.14159265358979323844 / 180.0);
	        
		    float [] newNormals = new float[faceNormals.Length];
		    int face;
		    int k;
		    int faceIndex;
			face=0;
		    faceIndex=0;
		    // The unnormalized cross products, twice the triangle area in length, make the
		    // averages below area-weighted.
		    for (; face < nf; face++, faceIndex+=3) {

		    	Vector3 v1 = new Vector3(vertices[faces[faceIndex]*3], vertices[faces[faceIndex]*3 +1], vertices[faces[faceIndex]*3 +2]);

				Vector3 v2 = new Vector3(vertices[faces[faceIndex+1]*3], vertices[faces[faceIndex+1]*3 +1], vertices[faces[faceIndex+1]*3 +2]);

				Vector3 v3 = new Vector3(vertices[faces[faceIndex+2]*3], vertices[faces[faceIndex+2]*3 +1], vertices[faces[faceIndex+2]*3 +2]);
				

				
			    Vector3 u = v2 - v1;
			    Vector3 w = v3 - v1;
				Vector3 newnormal = u.Cross(w);
				newNormals[faceIndex]=newnormal.x;
				newNormals[faceIndex+1]=newnormal.y;
				newNormals[faceIndex+2]=newnormal.z;
				
		    }
		    k=0;
		    normalIndex=0;
			v= new GLMnode[nv];
			GLMnode[] cut = new GLMnode[nv];
			
			outFaceNormals = new int[nf*3];
			
		    face=0;
		    faceIndex=0;
		    // Each corner is pushed onto the head of its vertex's list, so lists run from the last
		    // face to the first.
		    for (; face < nf; face++,faceIndex+=3) {
				vnode = new GLMnode();
		    	vnode.index=face;
				vnode.count = 0;
				vnode.faceIdx=faceIndex;
				vnode.normIdx=faceIndex;
				vnode.vertexIndex=faces[faceIndex]; 
				if (v[faces[faceIndex] ] != null)
					vnode.count = v[faces[faceIndex] ].count + 1;
				vnode.next = v[faces[faceIndex] ];
				v[faces[faceIndex]] = vnode;
				vnode = new GLMnode();
		    	vnode.index=face;
				vnode.count = 0;
				vnode.faceIdx=faceIndex;
				vnode.normIdx=faceIndex+1;
				vnode.vertexIndex=faces[faceIndex+1]; 
				if (v[faces[faceIndex+1] ] != null)
					vnode.count = v[faces[faceIndex +1] ].count + 1;
				vnode.next = v[faces[faceIndex+1]];
				v[faces[faceIndex+1]] = vnode;
				vnode = new GLMnode();
		    	vnode.index=face;
				vnode.count = 0;
				vnode.faceIdx=faceIndex;
				vnode.normIdx=faceIndex+2;
				vnode.vertexIndex=faces[faceIndex+2]; 
				if (v[faces[faceIndex+2]] != null)
					vnode.count = v[faces[faceIndex+2]].count + 1;
				vnode.next = v[faces[faceIndex+2]];
				v[faces[faceIndex+2] ] = vnode;
		   }

		    for (k=0; k<nv; k++) {
				// A vertex with more than 101 corners averages only its 100 most recent ones; the
				// rest take their own face normal.
				if (v[k]!=null && v[k].count >100) {
					vnode = v[k];
					for(int count =0; count <99; count++)
					{
						vnode = vnode.next;	
						if (count==99)
							logger.Debug("piu lungo di 100. tronco");
					}
					cut[k] = vnode.next;
					vnode.next = null;
				}
			}
		    normalIndex=0;
		    outNormals=null;
		    face=nf*3;
			// Sized for the worst case of one output normal per corner, plus one spare triple.
			outNormals= new float[3*(nf*3+1)];
			int nv1=0;
		    for (k=0; k<nv; k++) {
		     	vnode = v[k];
		     	
		     	if (vnode==null)
		     		continue;
				// Each corner sums its own face's weighted normal and those of every other corner
				// on the vertex that passes the angle test. If none passes, averaged stays false
				// and the corner later falls back to its face normal. Corners that are averaged
				// each get their own slot, even when their sums are equal.
				for (; vnode != null; vnode = vnode.next) {
					GLMnode vnode2 = v[k];
					vnode.averaged = false;
					while (vnode2 != null) {
						if (vnode2 != vnode)
						{
					    	 // The test compares the supplied faceNormals, which act as cosines
					    	 // only when they are unit length, while the sum uses the recomputed
					    	 // newNormals.
					    	 dot = Math.Abs(Dot(faceNormals,vnode.faceIdx,vnode2.faceIdx));
							if (dot > cangle) {
					    		vnode.average[0] += newNormals[vnode2.faceIdx];
								vnode.average[1] += newNormals[vnode2.faceIdx + 1];
								vnode.average[2] += newNormals[vnode2.faceIdx + 2];
								vnode.averaged = true;
							}
						} else {//se itero su se stesso aggiungo la normale
							vnode.average[0] += newNormals[vnode2.faceIdx];
							vnode.average[1] += newNormals[vnode2.faceIdx + 1];
							vnode.average[2] += newNormals[vnode2.faceIdx + 2];
							
						}
						vnode2 = vnode2.next;
					}

				    if (vnode.averaged) {
				    	Normalize(vnode.average);
						outNormals[normalIndex] = vnode.average[0];
						outNormals[normalIndex + 1] = vnode.average[1];
						outNormals[normalIndex + 2] = vnode.average[2];
						vnode.avg=normalIndex/3;
				    	normalIndex += 3;
				    }
				}
				// now we can store the averaged normal 
				vnode = v[k];
				// For vertex k, averaged corners' slots come first, then fallback corners, then
				// corners cut by the cap.
				while (vnode != null) {
				    if (vnode.averaged) {
				      outFaceNormals[vnode.normIdx] = vnode.avg;
				    } else {
				    	outNormals[normalIndex    ] = faceNormals[vnode.faceIdx    ];
						outNormals[normalIndex + 1] = faceNormals[vnode.faceIdx + 1];
						outNormals[normalIndex + 2] = faceNormals[vnode.faceIdx + 2];
						outFaceNormals[vnode.normIdx] = normalIndex/3;
				    	normalIndex += 3;
				    }
				    vnode = vnode.next;
				}
				for (vnode = cut[k]; vnode != null; vnode = vnode.next) {
					outNormals[normalIndex    ] = faceNormals[vnode.faceIdx    ];
					outNormals[normalIndex + 1] = faceNormals[vnode.faceIdx + 1];
					outNormals[normalIndex + 2] = faceNormals[vnode.faceIdx + 2];
					outFaceNormals[vnode.normIdx] = normalIndex/3;
					normalIndex += 3;
				}
		    }
		    // Two coplanar triangles sharing an edge give six corners. The four shared corners
		    // average and the two lone corners fall back, so nv1 is 6 and the array is trimmed to
		    // 21 floats, including the trailing zero triple.
		    nv1=normalIndex/3;
		    net = outNormals;
		    outNormals= new float[3*(nv1+1)];
		    normalIndex=0;
		    while (normalIndex < nv1) {
		    	outNormals[normalIndex*3] = net[normalIndex*3];
		    	outNormals[normalIndex*3+1] = net[normalIndex*3+1];
		    	outNormals[normalIndex*3+2] = net[normalIndex*3+2];
				normalIndex++;
			}
		}
		
	}

}
