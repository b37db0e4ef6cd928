/*
 * Wraps a native mesh object through P/Invoke calls. Constructors either create a native mesh of a
 * given MeshType or adopt an existing pointer, and NativeDestructor frees it when NativeWrapper
 * disposes. The concat and load methods pass managed vertex, normal, texture and triangle arrays
 * to that object, and each call also passes the stored type. ConcatPoints also records a bounding
 * box and a grid-based covered-area estimate in pointArea, which PoissonMeshSampler reads in
 * point-ray mode. The vertex and triangle counters add up raw array lengths, not element counts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Weldatix.Open3D.MeshVCG
{
	public class Mesh : NativeWrapper
	{
		/// <summary>
		/// The DllImports in MeshLODBuilder and PoissonMeshSampler use the same library name.
		/// </summary>
		public const string libName = "Weldatix.Open3D.MeshVCG.unmanaged.dll";

		log4net.ILog log = log4net.LogManager.GetLogger("Mesh");

		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr mesh_create (int type);
		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern void mesh_concat (IntPtr meshPtr, int type, [MarshalAs (UnmanagedType.LPArray)] float[] vertexList, [MarshalAs (UnmanagedType.LPArray)] float[] normalList, [MarshalAs (UnmanagedType.LPArray)] float[] txtList, int vertexList_length, [MarshalAs (UnmanagedType.LPArray)] int[] triList, int triList_length);

		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern void mesh_concat_points (IntPtr meshPtr, int type, [MarshalAs (UnmanagedType.LPArray)] float[] vertexList, [MarshalAs (UnmanagedType.LPArray)] float[] normalList, [MarshalAs (UnmanagedType.LPArray)] float[] rays, int vertexList_length);


		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool mesh_destroy (IntPtr meshPtr, int type);

		/// <summary>
		/// Sum of the vertexList lengths passed to ConcatGeometry and ConcatPoints, so it counts
		/// floats; with three coordinates per point it is three times the vertex count.
		/// </summary>
		public int NumVertices { get { return this.numVertices; } }

        /// <summary>
        /// Sum of triList lengths, so it counts indices rather than triangles.
        /// </summary>
        public int NumTri { get { return this.numTri; } }

		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool mesh_smooth_resize (IntPtr meshPtr, int stepSmoothNum, float delta);

		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern void mesh_load (IntPtr meshPtr, int type, [MarshalAs (UnmanagedType.LPArray)] float[] vertexList, [MarshalAs (UnmanagedType.LPArray)] float[] normalList, int vertexList_length, [MarshalAs (UnmanagedType.LPArray)] int[] triList, int triList_length);

		/// <summary>
		/// The native side fills the caller-supplied arrays and reports the lengths it used through
		/// the two ref ints.
		/// </summary>
		[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
		static extern void mesh_loadRealSize (IntPtr meshPtr, int type, [MarshalAs (UnmanagedType.LPArray)] float[] vertexList, [MarshalAs (UnmanagedType.LPArray)] float[] normalList, [MarshalAs (UnmanagedType.LPArray)] float[] txtLIst, ref int vertexList_length, [MarshalAs (UnmanagedType.LPArray)] int[] triList, ref int triList_length);

		/// <summary>
		/// Passes an empty texture array, and passes the float count of vertexList as its length.
		/// </summary>
		public void ConcatGeometry (float[] vertexList, float[] normalList, int[] triList)
		{
            this.numVertices += (int)vertexList.Length;
            this.numTri += (int)triList.Length;
			float[] txtList = new float[0];
            mesh_concat(nativeClassPtr, (int)type, vertexList, normalList, txtList, vertexList.Length, triList, triList.Length);
        }

		public void ConcatGeometry(float[] vertexList, float[] normalList, float[] txtList, int[] triList)
		{
			this.numVertices += (int)vertexList.Length;
			this.numTri += (int)triList.Length;
			mesh_concat(nativeClassPtr, (int)type, vertexList, normalList, txtList, vertexList.Length, triList, triList.Length);
		}

		/// <summary>
		/// Walks a count×count grid of step precision over the square [-ray, ray) and keeps offsets
		/// strictly inside the circle. It shifts each kept offset to (px,py), snaps it to a cell
		/// key and adds the key once. It returns the number of in-circle grid points, including
		/// those whose cell was already present. E.g. ray 0.1 and precision 0.05 give count 4 and
		/// offsets −0.1…0.05. Any pair using −0.1 has a squared length ≥ 0.01, which leaves 9
		/// points.
		/// </summary>
		int AddUniformPoints(Dictionary<string, string> pointMap, float px, float py, float ray, float precision)
        {
			int count = (int)(ray * 2 / precision);
			float start = -ray;
			float squareRay = ray * ray;
			int points = 0;
			for (int x = 0; x < count; x++)
            {
				for (int y = 0; y < count; y++)
                {
					float ux = start + x * precision;
					float uy = start + y * precision;
					if (ux * ux + uy * uy < squareRay)
                    {
						ux += px;
						uy += py;
						points++;
						// Negative coordinates are shifted down one cell before integer
						// truncation, so values just below zero get cell −1 instead of sharing
						// cell 0 with small positives; e.g. −0.03 gives −1 and 0.03 gives 0.
						string sx = (int)((ux < 0 ? ux - precision : ux) / precision) + "_" + (int)((uy < 0 ? uy - precision : uy) / precision);
						if (!pointMap.ContainsKey(sx))
							pointMap.Add(sx, sx);
                    }
                }
            }
			return points;
        }

		/// <summary>
		/// Passed to every native call that takes a type, so it must match the type the native
		/// object was created with; the constructor sets it before mesh_create.
		/// </summary>
		public MeshType type = MeshType.MeshType_Sampler;

		/// <summary>
		/// Set by ConcatPoints; PoissonMeshSampler uses it as the mesh area when pointRayMode is
		/// on.
		/// </summary>
		public float pointArea = 0.0f;

		/// <summary>
		/// vertexList holds x,y,z for each point, three floats per entry of rayList, and rayList
		/// sets the point count. Each point is treated as a circle of its ray in the XY plane for
		/// the area estimate.
		/// </summary>
		public void ConcatPoints (float[] vertexList, float[] normalList, float[] rayList)
        {
			float precision = 0.05f;
			Dictionary<string, string> map = new Dictionary<string, string>();
			this.pointArea = 0;
			int count = rayList.Length;
			paintMin = new float[] { 99999, 99999, 99999 };
			paintMax = new float[] { -99999, -99999, -99999 };
			float totArea = 0;
			// Only x and y are used, so overlaps are measured in the XY plane while the bounding
			// box below also tracks z.
			Circle[] circles = new Circle[count];
			for (int i = 0, j = 0, last = rayList.Length; i < last; i++, j += 3)
			{
				circles[i] = new Circle(vertexList[j + 0], vertexList[j + 1], 
					rayList[i]);
				totArea += circles[i].Area();
				int uniState = AddUniformPoints(map, vertexList[j + 0], vertexList[j + 1], rayList[i], precision);
				paintMin[0] = Math.Min(paintMin[0], vertexList[j + 0]);
				paintMin[1] = Math.Min(paintMin[1], vertexList[j + 1]);
				paintMin[2] = Math.Min(paintMin[2], vertexList[j + 2]);
				paintMax[0] = Math.Max(paintMax[0], vertexList[j + 0]);
				paintMax[1] = Math.Max(paintMax[1], vertexList[j + 1]);
				paintMax[2] = Math.Max(paintMax[2], vertexList[j + 2]);
			}
			float intersetionArea = 0;
			//compute overlappings area
			for (int i = 0; i < circles.Length; i++)
            {
				for (int j = i + 1; j < circles.Length; j++)
                {
					intersetionArea += circles[i].IntersectionArea(circles[j]);
                }          
            }
			pointArea = totArea - intersetionArea;
			// The area is the number of distinct occupied grid cells times the area of a circle of
			// diameter precision, with 1 as the lower bound; e.g. 1000 cells × π·0.025² ≈ 1.963.
			this.pointArea = Math.Max(1.0f, map.Count * (float)(Math.PI * Math.Pow(precision / 2f, 2)));
			numVertices += (int)vertexList.Length;
			// The length argument is the float count of vertexList, matching what numVertices
			// adds.
			mesh_concat_points(nativeClassPtr, (int)type, vertexList, normalList, rayList, (int)vertexList.Length);
		}


		public void SmoothResize(int stepSmoothNum, float delta)
		{
			// Unlike the other native calls, this one passes no mesh type.
			mesh_smooth_resize(nativeClassPtr, (int)stepSmoothNum, (float)delta);
		}

		public void Load(float[] vertexList, float[] normalList, int[] triList)
		{
			mesh_load(nativeClassPtr, (int)type, vertexList, normalList, (int)vertexList.Length, triList, (int)triList.Length);
		}

		/// <summary>
		/// Arrays must be preallocated large enough for the native side to fill. The used lengths
		/// come back through vertLen and triLen, and each array is then replaced by a trimmed copy.
		/// Normals are assumed to use the same length as vertices.
		/// </summary>
		public void LoadRealSize (ref float[] vertexList, ref float[] normalList, ref int[] triList)
		{
			int vertLen = 0;
			int triLen = 0;
			float[] txtList = new float[0];
			mesh_loadRealSize (nativeClassPtr, (int)type, vertexList, normalList, txtList, ref vertLen, triList, ref triLen);
			float[] vertOut = new float[vertLen];
			float[] normOut = new float[vertLen];
			int[] triOut = new int[triLen];
			Array.Copy (vertexList, vertOut, vertLen);
			Array.Copy (normalList, normOut, vertLen);
			Array.Copy (triList, triOut, triLen);
			vertexList = vertOut;
			normalList = normOut;
			triList = triOut;
		}

		public void LoadRealSize(ref float[] vertexList, ref float[] normalList, ref float[] txtList, ref int[] triList)
		{
			int vertLen = 0;
			int triLen = 0;
			mesh_loadRealSize(nativeClassPtr, (int)type, vertexList, normalList, txtList, ref vertLen, triList, ref triLen);
			// Two texture floats per three vertex floats; e.g. vertLen 300 gives txtLen 200.
			int txtLen = (vertLen / 3) * 2;
			float[] vertOut = new float[vertLen];
			float[] normOut = new float[vertLen];
			float[] txtOut = new float[txtLen];
			int[] triOut = new int[triLen];
			Array.Copy(vertexList, vertOut, vertLen);
			Array.Copy(normalList, normOut, vertLen);
			Array.Copy(txtList, txtOut, txtLen);
			Array.Copy(triList, triOut, triLen);
			vertexList = vertOut;
			normalList = normOut;
			txtList = txtOut;
			triList = triOut;
		}

        public Mesh() : this(MeshType.MeshType_Sampler) { }

        public Mesh(MeshType type)
		{
			this.type = type;
			// The pointer is created with this.type, which must already be set because
			// NativeDestructor later destroys it with the same type.
			this.nativeClassPtr = mesh_create ((int)this.type);
			RegisterObject (this);
		}

		public Mesh(IntPtr nativePtr) : this(nativePtr, MeshType.MeshType_Sampler) {	}

		/// <summary>
		/// Adopts an existing native pointer. Dispose will call mesh_destroy on it, so the wrapper
		/// takes over freeing it.
		/// </summary>
		public Mesh(IntPtr nativePtr, MeshType type)
		{
			this.type = type;
			this.nativeClassPtr = nativePtr;
			RegisterObject (this);
		}

		/// <summary>
		/// Called once through NativeWrapper.Dispose, guarded by its disposed flag.
		/// </summary>
		protected override void NativeDestructor ()
		{
			mesh_destroy (nativeClassPtr, (int)type);
		}

		private int numVertices = 0;
		private int numTri = 0;

		/// <summary>
		/// These stay null until ConcatPoints runs; it resets them on each call.
		/// </summary>
		public float[] paintMin;
		public float[] paintMax;

	}
}
