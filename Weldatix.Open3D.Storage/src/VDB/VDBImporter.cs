/*
 * Reads OpenVDB volume files through a native library and turns the first grid into a triangle
 * mesh layer. VdbFile wraps the native file handle: Open must succeed before the grid queries or
 * ConvertToMesh are used, and Dispose releases the handle. Strings cross the boundary as UTF-8
 * bytes ending in a zero byte. VDBReader.Load opens a VdbFile and stores it in a field, then hands
 * off to the base loader. LoadLayers uses that open file to collect every grid's box, transform
 * and value range into a Volume, meshes the first grid at a scale tied to its size, and releases
 * the native file before the Volume loads the path itself.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.VDB
{
    /// <summary>
    /// Owns a single native file handle; the grid methods pass it along unchecked, so they depend
    /// on Open having been called first.
    /// </summary>
    public class VdbFile : IDisposable
    {
        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_init();

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VDB_open([MarshalAs(UnmanagedType.LPArray)] byte[] srcPath, out int errorCode);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VDB_getGridNames(IntPtr file, [MarshalAs(UnmanagedType.LPArray)] byte[] gridName);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_getGridBBox(IntPtr file, [MarshalAs(UnmanagedType.LPArray)] byte[] gridName, [MarshalAs(UnmanagedType.LPArray)] int[] bbox);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_getGridTransform(IntPtr file, [MarshalAs(UnmanagedType.LPArray)] byte[] gridName, [MarshalAs(UnmanagedType.LPArray)] float[] bbox);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_getGridMinMax(IntPtr file, [MarshalAs(UnmanagedType.LPArray)] byte[] gridName, out float min, out float max);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VDB_test(IntPtr file);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_disposeFile(IntPtr filePtr);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VDB_convertToMesh(IntPtr filePtr, [MarshalAs(UnmanagedType.LPArray)] byte[] gridName, double isoValue, double adaptivity,
           float voxelGridResizeScale, ref int vertexCount, ref int triCount, ref int quadCount);

        [DllImport("Weldatix.Open3D.Storage.VDB.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VDB_convertToMesh_getData(IntPtr mesherPtr,
            [MarshalAs(UnmanagedType.LPArray)] float[] vertices,
            [MarshalAs(UnmanagedType.LPArray)] int[] triangles,
            [MarshalAs(UnmanagedType.LPArray)] int[] quads);

        /// <summary>
        /// Static, so VDB_init runs once per process, before the first VDB_open, however many
        /// VdbFile objects are created.
        /// </summary>
        private static bool libInitalized = false;

        /// <summary>
        /// Zero means no file is held; Dispose tests for it so that a second call does nothing.
        /// </summary>
        private IntPtr nativeFile = IntPtr.Zero;

        private byte[] stringBuffer = new byte[1024];

        public bool Open(string filePath)
        {
            if (!libInitalized)
            {
                VDB_init(); libInitalized = true;
            }
            int error;
            // The handle is stored whatever the error code is, so a failed open can still leave a
            // non-zero handle for Dispose to release.
            nativeFile = VDB_open(StringToByte(filePath), out error);
            return error == 0;
        }

        public List<string> GetGridNames()
        {
            const int MaxBufferSize = 1024;
            // The native side writes names into fixed 1024-byte slots, room for 100 slots in all,
            // and returns how many it wrote.
            byte[] buffer = new byte[MaxBufferSize * 100];
            List<string> gridNames = new List<string>();
            int size = VDB_getGridNames(nativeFile, buffer);
            // Name i is read from offset i * 1024; for example the third name starts at 2048 and
            // ends at its first zero byte.
            for (int i = 0, start = 0; i < size; i++)
            {
                gridNames.Add(BytesToString(buffer, start));
                start += MaxBufferSize;
            }
            return gridNames;
        }

        public BoxInt32 GetGridBBox(string gridName)
        {
            // Six integers filled by the native call, handed unchanged to BoxInt32.
            int[] bbox = new int[6];
            VDB_getGridBBox(nativeFile, StringToByte(gridName), bbox);
            return new BoxInt32(bbox);
        }

        public Matrix4 GetGridTransform(string gridName)
        {
            // Sixteen floats for a 4x4 matrix; they are handed as written to the Matrix4
            // constructor.
            float[] bbox = new float[16];
            VDB_getGridTransform(nativeFile, StringToByte(gridName), bbox);
            return new Matrix4(bbox);
        }

        public void GetGridMinMax(string gridName, out float min, out float max)
        {
            VDB_getGridMinMax(nativeFile, StringToByte(gridName), out min, out max);
        }

        /// <summary>
        /// Two native calls: the first meshes the grid and returns only the counts plus a mesher
        /// pointer, the second copies the data into arrays sized from those counts.
        /// </summary>
        public ObjectLayer ConvertToMesh(string gridName, double isoValue = 0.001, double adaptivity =0.0,float voxelGridResizeScale = 1.0f)
        {
            int vertexCount = 0, triCount = 0, quadCount = 0;
            IntPtr mesherPtr = VDB_convertToMesh(nativeFile, StringToByte(gridName), isoValue, adaptivity,
                voxelGridResizeScale, ref vertexCount, ref triCount, ref quadCount);
            // Three floats per vertex, three indices per triangle, four per quad.
            float[] verts = new float[vertexCount * 3];
            int[] tris = new int[triCount * 3];
            int[] quads = new int[quadCount * 4];
            VDB_convertToMesh_getData(mesherPtr, verts, tris, quads);
            // Each quad becomes two triangles, so the face count is triCount + 2 * quadCount; with
            // 2 quads and 1 triangle that is 5 faces, or 15 indices.
            ObjectLayer mesh = new ObjectLayer(vertexCount, triCount + quadCount * 2);
            mesh.Material = new MaterialStorage();
            mesh.Name = mesh.Material.Name = gridName;
            mesh.vertices = verts;
            int[] finalFaces = new int[(triCount + quadCount * 2) * 3];
            for (int i = 0; i < quadCount; i++)
            {
                //split quad in 2 triangles
                finalFaces[i * 6 + 0] = quads[i * 4 + 0];
                // A quad (a, b, c, d) becomes the triangles (a, c, b) and (c, a, d), both wound in
                // the reverse of the source order.
                finalFaces[i * 6 + 1] = quads[i * 4 + 2];
                finalFaces[i * 6 + 2] = quads[i * 4 + 1];
                finalFaces[i * 6 + 3] = quads[i * 4 + 2];
                finalFaces[i * 6 + 4] = quads[i * 4 + 0];
                finalFaces[i * 6 + 5] = quads[i * 4 + 3];
            }
            // Triangles follow all split quads; with 2 quads they start at index 12.
            int triStart = quadCount * 6;
            for (int i = 0; i < triCount; i++)
            {
                finalFaces[triStart + i * 3 + 0] = tris[i * 3 + 0];
                // Swapping the last two indices reverses winding, the same as for the split quads,
                // so all faces agree.
                finalFaces[triStart + i * 3 + 1] = tris[i * 3 + 2];
                finalFaces[triStart + i * 3 + 2] = tris[i * 3 + 1];
            }
            mesh.faces = finalFaces;
            mesh.NumFaces = triCount + quadCount * 2;
            mesh.numVertices = vertexCount;
            return mesh;
        }



        public void Test()
        {
            VDB_test(nativeFile);
        }

        /// <summary>
        /// Sets the handle to zero after freeing it, so it can be called more than once.
        /// </summary>
        public void Dispose()
        {
            if (nativeFile != IntPtr.Zero)
            {
                VDB_disposeFile(nativeFile);
                nativeFile = IntPtr.Zero;
            }
        }

        #region utils

        /// <summary>
        /// Null becomes an empty string, which is sent as a single zero byte.
        /// </summary>
        public static byte[] StringToByte(string s)
        {
            if (s == null) s = "";
            // Sized by the UTF-8 byte count, not the character count, plus one byte for the
            // terminator.
            byte[] strBytes = new byte[System.Text.Encoding.UTF8.GetByteCount(s) + 1];
            System.Text.Encoding.UTF8.GetBytes(s, 0, s.Length, strBytes, 0);
            strBytes[strBytes.Length - 1] = 0;// null termination
            return strBytes;
        }

        /// <summary>
        /// Fixed-size ASCII buffer; unused bytes stay zero. Unlike the other overload, a null
        /// string is not replaced and throws on s.Length.
        /// </summary>
        public static byte[] StringToByte(string s, int bufferSize)
        {
            if (bufferSize < s.Length) throw new Exception("String is longer than the buffer size");
            byte[] strBytes = new byte[bufferSize];
            System.Text.Encoding.ASCII.GetBytes(s, 0, s.Length, strBytes, 0);
            return strBytes;
        }

        /// <summary>
        /// Decodes UTF-8 from startIdx up to the first zero byte; if startIdx is at or past the
        /// end, the fixed fallback string is returned.
        /// </summary>
        public static string BytesToString(byte[] buff, int startIdx = 0)
        {
            for (int i = startIdx; i < buff.Length; i++)
            {
                // The scan runs to the end of the whole buffer, not of a 1024-byte slot, and a
                // byte on the last index is left out.
                if (buff[i] == 0 || i == buff.Length - 1) return System.Text.Encoding.UTF8.GetString(buff, startIdx, i - startIdx);
            }
            return "Bo";
        }
        #endregion
    }

    /// <summary>
    /// Loads a .vdb file as one mesh layer built from its first grid, with every grid's metadata
    /// attached through a Volume.
    /// </summary>
    class VDBReader : ObjectReader
    {
        private log4net.ILog log = log4net.LogManager.GetLogger("VDBReader");

        private VdbFile vdbFile = null;

        private string filePath;
        private List<ObjectLayer> layers;
        public override int Version
        {
            get { return 1; }
        }

        public override ObjectFormat[] InputFormats
        {
            get
            {
                return new ObjectFormat[]
                {
                    new ObjectFormat("OpenVDB",".vdb")
                };
            }
        }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get { return LoadOptionsAssemblyMode.Layers_Pure; }
        }

        /// <summary>
        /// Stores the path and an open VdbFile in fields, which LoadLayers needs; the finally block
        /// disposes the file even if the base load fails.
        /// </summary>
        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            try
            {
                this.filePath = filePath;
                log.Debug(filePath);

                ProgressForm_Show();

                ProgressForm_SetProgessTitle("Loading file...", true);
                vdbFile = new VdbFile();
                // A non-zero native error code ends the load here, before the base loader runs.
                if (!vdbFile.Open(filePath)) throw new Exception("Error opening VDB file");
                return base.Load(filePath, null, format, options, iFormReadOptions, stopOnError);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // LoadLayers normally disposes the file and sets the field to null already, so
                // this mostly covers failure paths.
                if (vdbFile != null) vdbFile.Dispose();
                ProgressForm_Close();
            }
        }
        /// <summary>
        /// Grid data comes through the vdbFile field and not through the stream, so vdbFile must
        /// already be open, as Load does.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(ObjectMesh mesh, Stream reader, ObjectFormat objectFormat, ReadOptions readOptions, bool stopOnError)
        {
            layers = new List<ObjectLayer>();

            ProgressForm_SetProgessTitle("Scanning file...", true);

            Volume volume = new Volume();
            // The first name is taken as the grid to mesh, so a file with no grids fails further
            // down when gridNames[0] is read.
            List<string> gridNames = vdbFile.GetGridNames();
            foreach (string name in gridNames)
            {
                GridData grid = new GridData();
                grid.Name = name;
                grid.BoundinBox = vdbFile.GetGridBBox(name);
                grid.Transform = vdbFile.GetGridTransform(name);
                float min, max;
                vdbFile.GetGridMinMax(name, out min, out max);
                grid.MinValue = min;
                grid.MaxValue = max;
                volume.Grids.Add(name, grid);
            }

            //Select the first grid
            GridData selectedGrid = volume.Grids[gridNames[0]];
            //Threshold 
            int voxelsNumber = selectedGrid.BoundinBox.Size[0] * selectedGrid.BoundinBox.Size[1] * selectedGrid.BoundinBox.Size[2];
            // The scale is the voxel count divided by this threshold with integer division:
            // 9,000,000 voxels give 3, 7,500,000 give 2, and counts at or below the threshold give
            // 1.
            int voxelTreshold = 3000000; ;
            float voxelGridResizeScale;
            if (voxelsNumber > voxelTreshold)
                voxelGridResizeScale = voxelsNumber / voxelTreshold;
            else
                voxelGridResizeScale = 1;
            //Clamp resize
            voxelGridResizeScale = Math.Min(selectedGrid.BoundinBox.Size[0] / 20f, voxelGridResizeScale);
            // Each axis caps the scale at its size / 20, which can bring it below 1: a 10-voxel
            // axis gives 0.5. For 100 x 2000 x 2000 voxels, 133 is capped to 5. The result is then
            // multiplied by the first Scale component of the grid transform.
            voxelGridResizeScale = Math.Min(selectedGrid.BoundinBox.Size[1] / 20f, voxelGridResizeScale);
            voxelGridResizeScale = Math.Min(selectedGrid.BoundinBox.Size[2] / 20f, voxelGridResizeScale);
            // we use the transform voxel size
            voxelGridResizeScale = selectedGrid.Transform.Scale[0] * voxelGridResizeScale;

            ProgressForm_SetMessage("Found grid: " + selectedGrid.Name + "[" + selectedGrid.BoundinBox.Size[0] + ", " + selectedGrid.BoundinBox.Size[1] + ", "
                + selectedGrid.BoundinBox.Size[2] + "]", false);

            ProgressForm_SetProgessTitle("Creating mesh", true);

            // Fixed iso value 0.001 and adaptivity 0, the same as the ConvertToMesh defaults.
            ObjectLayer layer = vdbFile.ConvertToMesh(selectedGrid.Name, 0.001, 0.0,voxelGridResizeScale);
            layer.Volume = volume;
            layer.BuildBound();

            // The native handle is freed and the field cleared before the Volume loads the same
            // path, so Load's finally block finds nothing left to dispose.
            vdbFile.Dispose();
            vdbFile = null;
            volume.LoadNativeFile(filePath);


            ProgressForm_SetProgessTitle("Loading", true);
            layers.Add(layer);

            return layers.ToArray();
        }


    }
}
