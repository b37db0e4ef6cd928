using System;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.ABC
{
    /*
	 * JobHandle
	 */
    internal class JobHandle
    {
        public void Complete()
        {
        }

        /// <summary>
        /// Runs the job synchronously before returning, so the returned handle has nothing left to
        /// wait for and `Complete` is empty.
        /// </summary>
        public static JobHandle Schedule(IJob job)
        {
            job.Execute();
            return new JobHandle();
        }
    }
    internal class NativeArray<T> : IDisposable, System.Collections.Generic.IEnumerable<T>
		where T : struct
	{
		/// <summary>
		/// Null only after the parameterless constructor or a null array; every other constructor
		/// pins this array through `m_gch`.
		/// </summary>
		private T[] m_data;
		private System.Runtime.InteropServices.GCHandle m_gch;
		public int Length { get { return m_data.Length; } }

		public T this[int i] {
			get { return m_data[i]; }
			set { m_data[i] = value; }
		}

		public NativeArray()
		{
		}

		public NativeArray(int size)
		{
			m_data = new T[size];
			m_gch = System.Runtime.InteropServices.GCHandle.Alloc(m_data, System.Runtime.InteropServices.GCHandleType.Pinned);
		}

		/// <summary>
		/// With `clone` false the caller's own array is pinned and shared, so writes through the
		/// indexer are visible to the caller.
		/// </summary>
		public NativeArray(T[] data, bool clone = false)
		{
			if (data == null) {
				return;
			}
			m_data = clone ? (T[])data.Clone() : data;
			m_gch = System.Runtime.InteropServices.GCHandle.Alloc(m_data, System.Runtime.InteropServices.GCHandleType.Pinned);
		}

        /// <summary>
        /// Frees any existing pin first so the old array can move or be collected, then pins a new
        /// zeroed array of `size`; previous contents are not carried over.
        /// </summary>
        public void ResizeIfNeeded(int size)
        {
			if (m_gch.IsAllocated)
				m_gch.Free();
			m_data = new T[size];
			m_gch = System.Runtime.InteropServices.GCHandle.Alloc(m_data, System.Runtime.InteropServices.GCHandleType.Pinned);
		}

        public T[] GetArray()
        {
			return m_data;
        }

		/// <summary>
		/// An empty array yields `IntPtr.Zero` rather than an address, so callers must check for
		/// zero before reading.
		/// </summary>
		public IntPtr Pointer {
			get { return m_data.Length == 0? IntPtr.Zero: m_gch.AddrOfPinnedObject(); }
		}

		public unsafe void* GetUnsafePtr()
		{
			return Length == 0? null: m_gch.AddrOfPinnedObject().ToPointer();
		}

		public unsafe void* GetPointer()
		{
			return Length == 0 ? null : m_gch.AddrOfPinnedObject().ToPointer();
		}

		/// <summary>
		/// Copies only when the lengths match exactly; a null source or a length mismatch leaves
		/// the data untouched and returns false.
		/// </summary>
		public bool Assign(T[] source)
		{
			if (source != null && m_data.Length == source.Length) {
				Array.Copy(source, m_data, m_data.Length);
				return true;
			}
			return false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only frees the pin; the managed array stays reachable through `GetArray` and the indexer
		/// after disposal.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				if (m_gch.IsAllocated)
					m_gch.Free();
			}
		}

		public System.Collections.Generic.IEnumerator<T> GetEnumerator()
		{
			return ((System.Collections.Generic.IEnumerable<T>)m_data).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// A null array converts to `IntPtr.Zero`, so a missing buffer can be passed as a null
		/// pointer.
		/// </summary>
		public static implicit operator IntPtr(NativeArray<T> v)
		{
			return v == null?IntPtr.Zero : v.Pointer;
		}

		internal static IntPtr ToIntPtr(PinnedArray<T> v)
		{
			return (IntPtr)v;
		}

		public void DisposeIfPossible()
		{
		}
	}
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    sealed class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute() { }
    }

    [Serializable]
    struct Bool
    {
        /// <summary>
        /// Held as a single byte; any nonzero value reads back as true, and conversion from `bool`
        /// writes 1 or 0.
        /// </summary>
        private byte v;

        public static implicit operator bool(Bool v)
        {
            return v.v != 0;
        }

        public static bool ToBool(Bool v)
        {
            return (bool)v;
        }

        public static implicit operator Bool(bool v)
        {
            Bool b = new Bool();
            b.v = v ? (byte)1 : (byte)0;

            return b;
        }

        public static Bool ToBool(bool v)
        {
            return (Bool)v;
        }
    }
    struct CameraData
    {
        public Bool visibility { get; set; }
        public float focalLength { get; set; }
        public Weldatix.Open3D.MathLib.Vector2 sensorSize { get; set; }
        public Weldatix.Open3D.MathLib.Vector2 lensShift { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
    }
    class PinnedObject<T> : IDisposable
	{
		private T m_data;
		private System.Runtime.InteropServices.GCHandle m_gch;

		/// <summary>
		/// Pins `data` at construction; the handle stays allocated until `Dispose`.
		/// </summary>
		public PinnedObject(T data)
		{
			m_data = data;
			m_gch = System.Runtime.InteropServices.GCHandle.Alloc(m_data, System.Runtime.InteropServices.GCHandleType.Pinned);
		}

		public T Object { get { return m_data; } }

		public IntPtr Pointer {
			get { return m_gch.AddrOfPinnedObject(); }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				if (m_gch.IsAllocated)
					m_gch.Free();
			}
		}

		public static implicit operator IntPtr(PinnedObject<T> v)
		{
			return v == null ? IntPtr.Zero : v.Pointer;
		}

		internal static IntPtr ToIntPtr(PinnedObject<T> v)
		{
			return (IntPtr)v;
		}
	}
    /// <summary>
    /// Works on a `List&lt;T&gt;` through the `Caster` overlay, treating the list object's leading
    /// fields as an items array and a count.
    /// </summary>
    internal static class PinnedListImpl
	{
		internal static T[] GetInternalArray<T>(System.Collections.Generic.List<T> list)
			where T : struct
		{
			if (list == null) {
				return null;
			}
			// Writing `list` and then reading `data` reads the same reference as a `ListData`, so
			// `items` and `size` map onto the list's own storage.
			Caster caster = new Caster();
			caster.list = list;
			return (T[])caster.data.items;
		}

		/// <summary>
		/// Makes the new list use `data` directly as its storage with a count of `data.Length`, so
		/// list and array share elements.
		/// </summary>
		internal static System.Collections.Generic.List<T> CreateIntrusiveList<T>(T[] data)
			where T : struct
		{
			if (data == null) {
				return null;
			}
			var list = new System.Collections.Generic.List<T>();
			Caster caster = new Caster();
			caster.list = list;
			caster.data.items = data;
			caster.data.size = data.Length;
			return list;
		}

		/// <summary>
		/// Sets the list's count with no bounds check against its backing array's length.
		/// </summary>
		internal static void SetCount<T>(System.Collections.Generic.List<T> list, int count)
			where T : struct
		{
			if (list == null) {
				return;
			}
			var caster = new Caster();
			caster.list = list;
			caster.data.size = count;
		}

		private class ListData
		{
			public object items;
			public int size;
		}

		/// <summary>
		/// Both fields share offset 0, so they hold one reference seen as two types.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		private struct Caster
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			public object list;
			[System.Runtime.InteropServices.FieldOffset(0)]
			public ListData data;
		}
	}
    internal class Alembi_ObjectLayer : ObjectLayer, IObjectMeshRenderable
    {
        public int subMeshCount
        {
            get { return subMeshes.Length; }
            // Any set replaces `subMeshes` with an array of `value` empty entries, clears the
            // layer, and resets its name and material to "Default".
            set {
                subMeshes = new SubMesh[value];

				Clear();
                Name = "Default";
				Material = new MaterialStorage();
				Material.Name = "Default";
			}
        }

		float[] render_vertices;
		float[] render_normal;

		SubMesh[] subMeshes = new SubMesh[1];

		// Axis Aligned Bounding Box
		public AxisAlignedBox bounds;

		struct SubMesh
		{
			public int[] indices;
		}


        /// <summary>
        /// Flattens each vector into three consecutive floats; two vertices (1,2,3) and (4,5,6)
        /// give [1,2,3,4,5,6].
        /// </summary>
        public void SetVertices(NativeArray<Weldatix.Open3D.MathLib.Vector3> v)
        {
            float[] arr = new float[v.Length * 3];
            for (int i = 0, j = 0 ; i < v.Length ; i++, j+=3)
            {
                arr[j] = v[i].x;
                arr[j+1] = v[i].y;
                arr[j+2] = v[i].z;
            }

            Vertices = arr;
        }
        public void SetNormals(NativeArray<Weldatix.Open3D.MathLib.Vector3> v)
        {
            float[] arr = new float[v.Length * 3];
            for (int i = 0, j = 0; i < v.Length; i++, j += 3)
            {
                arr[j] = v[i].x;
                arr[j + 1] = v[i].y;
                arr[j + 2] = v[i].z;
            }

            Normals = arr;
        }
        public void SetTangents(NativeArray<Weldatix.Open3D.MathLib.Vector4> v)
        {
            
        }
        /// <summary>
        /// Writes two floats per UV, so three UVs fill six entries, and marks the texture
        /// coordinates as per-vertex.
        /// </summary>
        public void SetUVs(int ch, NativeArray<Weldatix.Open3D.MathLib.Vector2> v)
        {
            float[] arr = new float[v.Length * 2];
            for (int i = 0, j = 0; i < v.Length; i++, j += 2)
            {
                arr[j] = v[i].x;
                arr[j + 1] = v[i].y;
            }

            Textures = arr;
            Textures_PerVertex = true;
        }

        public void SetUVs(int ch, NativeArray<Weldatix.Open3D.MathLib.Vector3> v)
        {
            float[] arr = new float[v.Length * 3];
            for (int i = 0, j = 0; i < v.Length; i++, j += 3)
            {
                arr[j] = v[i].x;
                arr[j + 1] = v[i].y;
            }

            Textures = arr;
        }
        public void SetColors(NativeArray<Color> v)
        {

        }
        /// <summary>
        /// Copies the indices one for one into `Faces`; `sub` and `a` are not read.
        /// </summary>
        public void SetTriangles(System.Collections.Generic.List<int> v, int sub, bool a)
        {
            int[] arr = new int[v.Count];
            for (int i = 0,j= 0; i < v.Count; i++, j += 3)
            {
                arr[i] = v[i];
            }

            Faces = arr;
        }

        /// <summary>
        /// Keeps the caller's arrays by reference rather than copying them.
        /// </summary>
        public void SetRenderBuffers(float[] vertices, float[] normals)
        {
            render_vertices = vertices;
            render_normal = normals;
        }

        public void SetRenderBuffers(float[] vertices, float[] normals, float[] uvs, int[] tris)
        {
            
        }
    }
}
namespace Weldatix.Open3D.Storage.ABC
{
    internal static class Abci
	{
		internal const string Lib = "abci";
	}
    internal interface IJob
    {
        void Execute();
    }
    internal enum AspectRatioMode
    {
        CurrentResolution,
        DefaultResolution,
        CameraAperture,
    }
    internal struct Color
    {
        //
        // Summary:
        //     Red component of the color.
        public float r;
        //
        // Summary:
        //     Green component of the color.
        public float g;
        //
        // Summary:
        //     Blue component of the color.
        public float b;
        //
        // Summary:
        //     Alpha component of the color (0 is transparent, 1 is opaque).
        public float a;
    }
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
