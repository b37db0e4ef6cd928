/*
 * Holds scattered points as parallel arrays: three floats of position and normal per dart, plus
 * one scale and one set index each. One constructor allocates zeroed arrays for a count. The other
 * keeps the caller's arrays by reference and takes Count from vertices.
 */
namespace Weldatix.Open3D.Storage
{
	public class ScatteringDarts
	{
		int 	count;
		float[] vertices;
		float[] normals;
		float[] scales;
		int[]   setIndices;
		
		public int Count {
			get{ return count;}
		}
		
		public float[] Vertices {
			get{ return vertices;}
		}
		
		public float[] Normals {
			get{ return normals;}
		}
		
		public float[] Scales {
			get{ return scales;}
		}
		
		public int[] SetIndices {
			get{ return setIndices;}
		}
		
		public bool NormalsByVertex{
			// True only when there is one normal triple per vertex, so 10 darts need 30 normal
			// floats. A null or shorter normals array gives false.
			get{ return (normals!=null && normals.Length == vertices.Length);}
		}
		
		public ScatteringDarts(int dartCount)
		{
			count = dartCount;
			
			vertices    = new float[count * 3];
			normals     = new float[count * 3];
			scales      = new float[count];
			setIndices  = new int[count];
		}
		
		public ScatteringDarts(float[] vertices, float[] normals, float[] scales, int[] setIndices)
		{
			count = vertices.Length/3;
			
			this.vertices    = vertices;
			this.normals     = normals;
			this.scales      = scales;
			this.setIndices  = setIndices;
		}
	}
}
