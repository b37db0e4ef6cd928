/*
 * Helpers for averaging vertex normals. GLMnode is one triangle corner in a per-vertex linked list
 * that NormalSmoother.ComputeSmoothVertexNormals builds and fills. VNormal is a per-vertex chain
 * of summed face normals, one entry per set of smoothing-group bits: AddNormal fills it, then one
 * Normalize call merges entries and scales each to unit length.
 */
using System;


using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
	class GLMnode {
		 	   public int 	 		index;
		       /// <summary>
		       /// Offset of the corner's face in the face arrays (face * 3), used to read
		       /// three-float face normals.
		       /// </summary>
		       public int    		faceIdx;
		       public int    		normIdx;
		       public int    		vertexIndex; 
		       /// <summary>
		       /// Output normal slot, counted in normals rather than floats, that this corner
		       /// received when averaged.
		       /// </summary>
		       public int			avg;
		       public bool   		averaged = true;
		       /// <summary>
		       /// Number of nodes already below this one in its vertex list, so the head's count +
		       /// 1 is the list length.
		       /// </summary>
		       public int 	 		count;
		       public GLMnode  next = null;
		       public float[]	   	average = new float[] {0.0f, 0.0f, 0.0f};
	}
	
	class VNormal 
	{
		public Vector3 norm;
		private int smooth;
		public VNormal next;
		private bool init;
		
		public VNormal()
		{
			this.smooth = 0;
			this.next = null;
			this.init = false;
			this.norm = new Vector3(0f,0f,0f);
		}
		public VNormal(Vector3 n, int s)
		{
			this.norm = n;
			this.smooth = s;
			this.next = null;
			this.init = true;
		}
		public void AddNormal(Vector3 n, int s)
		{
			// A normal joins this entry when it shares a smoothing bit or the entry is still
			// empty; with smooth 0b01 and s 0b10 it moves down the chain instead.
			if ((s & smooth) == 0 && init) {
				if (next != null)
					next.AddNormal(n, s);
				else
				{
					next = new VNormal(n,s);
				}
			} else {
				norm = norm + n;
				smooth = smooth | s;
				init = true;
			}
		}
		
		private Vector3 GetNormal(int s) // seleziona una normale a seconda dei gruppi di smoothing
		{
			if ((smooth & s) != 0 || next == null)
				return norm;
			else	
				return next.GetNormal(s);
		}
		
		public void Normalize()	 //sistema le normali mediate calcolate sui vertici
		{
			VNormal next = this.next;
			VNormal prev = this;
			
			while (next != null) {
				// Later entries that share a bit with the head are summed into it and unlinked, so
				// each remaining chain entry is disjoint from the head.
				if ((next.smooth & smooth) != 0) {
					norm = norm + next.norm;
					prev.next = next.next;
					next = prev.next;
				} else {
					prev = next;
					next = next.next;
				}
			}
			norm.Normalize();
			if (this.next!=null)
				this.next.Normalize();		
		}		
	}
}
