// Stand-in for the Assimp .NET API (AssimpNet), which no registry serves here: only the members that
// 020's AssimpReader calls. The import is done by Debian's libassimp through its C API (P/Invoke into
// libassimp.so); the imported scene is copied into managed objects and released at once.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Assimp
{
    public delegate void LoggingCallback(string msg, string userData);

    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        CalcTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        Triangulate = 0x8,
        GenerateSmoothNormals = 0x40,
        SplitLargeMeshes = 0x80,
        LimitBoneWeights = 0x200,
        ValidateDataStructure = 0x400,
        ImproveCacheLocality = 0x800,
        RemoveRedundantMaterials = 0x1000,
        SortByPrimitiveType = 0x8000,
        FindDegenerates = 0x10000,
        FindInvalidData = 0x20000,
        GenerateUVCoords = 0x40000,
        FindInstances = 0x100000,
        OptimizeMeshes = 0x200000,
    }

    public static class PostProcessPreset
    {
        public const PostProcessSteps TargetRealTimeMaximumQuality =
            PostProcessSteps.CalcTangentSpace | PostProcessSteps.GenerateSmoothNormals | PostProcessSteps.JoinIdenticalVertices |
            PostProcessSteps.ImproveCacheLocality | PostProcessSteps.LimitBoneWeights | PostProcessSteps.RemoveRedundantMaterials |
            PostProcessSteps.SplitLargeMeshes | PostProcessSteps.Triangulate | PostProcessSteps.GenerateUVCoords |
            PostProcessSteps.SortByPrimitiveType | PostProcessSteps.FindDegenerates | PostProcessSteps.FindInvalidData |
            PostProcessSteps.FindInstances | PostProcessSteps.ValidateDataStructure | PostProcessSteps.OptimizeMeshes;
    }

    public struct Vector3D
    {
        public float X, Y, Z;
    }

    public class Face
    {
        public List<int> Indices = new List<int>();
        public int IndexCount { get { return Indices.Count; } }
    }

    public class Material
    {
        public string Name;
        public bool HasName { get { return !string.IsNullOrEmpty(Name); } }
    }

    public class Mesh
    {
        public string Name;
        public int MaterialIndex;
        public List<Vector3D> Vertices = new List<Vector3D>();
        public List<Face> Faces = new List<Face>();
        public List<Vector3D>[] TextureCoordinateChannels = new List<Vector3D>[8];
        public int VertexCount { get { return Vertices.Count; } }
        public int FaceCount { get { return Faces.Count; } }
        public int TextureCoordinateChannelCount
        {
            get { int n = 0; foreach (var c in TextureCoordinateChannels) if (c.Count > 0) n++; return n; }
        }
    }

    public class Scene
    {
        public List<Mesh> Meshes = new List<Mesh>();
        public List<Material> Materials = new List<Material>();
        public int MaterialCount { get { return Materials.Count; } }
    }

    /// <summary>
    /// Forwards libassimp's log messages to a LoggingCallback while attached.
    /// </summary>
    public class LogStream : IDisposable
    {
        readonly LoggingCallback callback;
        readonly Native.LogCallback nativeCallback; // kept here so that the GC leaves it while libassimp holds it
        Native.aiLogStream stream;

        public LogStream(LoggingCallback callback)
        {
            this.callback = callback;
            nativeCallback = (msg, user) => this.callback(Marshal.PtrToStringAnsi(msg), null);
            stream.callback = Marshal.GetFunctionPointerForDelegate(nativeCallback);
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (IsAttached) return;
            Native.aiAttachLogStream(ref stream);
            IsAttached = true;
        }

        public void Detach()
        {
            if (!IsAttached) return;
            Native.aiDetachLogStream(ref stream);
            IsAttached = false;
        }

        public void Dispose()
        {
            Detach();
        }
    }

    public class AssimpContext : IDisposable
    {
        /// <summary>
        /// Imports the file with libassimp; throws with libassimp's error text when it can't.
        /// </summary>
        public Scene ImportFile(string file, PostProcessSteps postProcessFlags)
        {
            IntPtr ptr = Native.aiImportFile(file, (uint)postProcessFlags);
            if (ptr == IntPtr.Zero)
                throw new Exception("Error importing file: " + Marshal.PtrToStringAnsi(Native.aiGetErrorString()));
            try
            {
                return Native.ToScene(ptr);
            }
            finally
            {
                Native.aiReleaseImport(ptr);
            }
        }

        public void Dispose()
        {
        }
    }

    static class Native
    {
        const string lib = "assimp";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(IntPtr message, IntPtr user);

        [StructLayout(LayoutKind.Sequential)]
        public struct aiLogStream { public IntPtr callback; public IntPtr user; }

        // The leading fields of libassimp's aiScene, aiMesh and aiFace (include/assimp/scene.h, mesh.h).
        [StructLayout(LayoutKind.Sequential)]
        struct aiScene
        {
            public uint mFlags; public IntPtr mRootNode;
            public uint mNumMeshes; public IntPtr mMeshes;
            public uint mNumMaterials; public IntPtr mMaterials;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct aiMesh
        {
            public uint mPrimitiveTypes, mNumVertices, mNumFaces;
            public IntPtr mVertices, mNormals, mTangents, mBitangents;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] mColors;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] mTextureCoords;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public uint[] mNumUVComponents;
            public IntPtr mFaces;
            public uint mNumBones; public IntPtr mBones;
            public uint mMaterialIndex;
            public aiString mName;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct aiFace { public uint mNumIndices; public IntPtr mIndices; }

        [StructLayout(LayoutKind.Sequential)]
        struct aiString
        {
            public uint length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public byte[] data;
            public override string ToString() { return System.Text.Encoding.UTF8.GetString(data, 0, (int)Math.Min(length, 1024)); }
        }

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiImportFile([MarshalAs(UnmanagedType.LPStr)] string file, uint flags);
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiReleaseImport(IntPtr scene);
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiGetErrorString();
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiAttachLogStream(ref aiLogStream stream);
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aiDetachLogStream(ref aiLogStream stream);
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        static extern int aiGetMaterialString(IntPtr mat, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, out aiString str);

        static Vector3D[] ReadVectors(IntPtr p, uint count)
        {
            float[] f = new float[count * 3];
            Marshal.Copy(p, f, 0, f.Length);
            var v = new Vector3D[count];
            for (int i = 0; i < count; i++)
                v[i] = new Vector3D { X = f[i * 3], Y = f[i * 3 + 1], Z = f[i * 3 + 2] };
            return v;
        }

        public static Scene ToScene(IntPtr ptr)
        {
            var s = (aiScene)Marshal.PtrToStructure(ptr, typeof(aiScene));
            var scene = new Scene();
            for (int i = 0; i < s.mNumMaterials; i++)
            {
                IntPtr mat = Marshal.ReadIntPtr(s.mMaterials, i * IntPtr.Size);
                aiString name;
                scene.Materials.Add(new Material { Name = aiGetMaterialString(mat, "?mat.name", 0, 0, out name) == 0 ? name.ToString() : null });
            }
            for (int i = 0; i < s.mNumMeshes; i++)
            {
                var m = (aiMesh)Marshal.PtrToStructure(Marshal.ReadIntPtr(s.mMeshes, i * IntPtr.Size), typeof(aiMesh));
                var mesh = new Mesh { Name = m.mName.ToString(), MaterialIndex = (int)m.mMaterialIndex };
                mesh.Vertices.AddRange(ReadVectors(m.mVertices, m.mNumVertices));
                for (int c = 0; c < 8; c++)
                {
                    mesh.TextureCoordinateChannels[c] = new List<Vector3D>();
                    if (m.mTextureCoords[c] != IntPtr.Zero)
                        mesh.TextureCoordinateChannels[c].AddRange(ReadVectors(m.mTextureCoords[c], m.mNumVertices));
                }
                int faceSize = Marshal.SizeOf(typeof(aiFace));
                for (int f = 0; f < m.mNumFaces; f++)
                {
                    var af = (aiFace)Marshal.PtrToStructure(m.mFaces + f * faceSize, typeof(aiFace));
                    int[] idx = new int[af.mNumIndices];
                    Marshal.Copy(af.mIndices, idx, 0, idx.Length);
                    var face = new Face();
                    face.Indices.AddRange(idx);
                    mesh.Faces.Add(face);
                }
                scene.Meshes.Add(mesh);
            }
            return scene;
        }
    }
}
