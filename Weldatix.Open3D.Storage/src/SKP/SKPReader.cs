/*
 * Reads SketchUp files through a native library and turns them into named layers of triangles.
 * Load creates the native reader, opens the file and hands over to the base loader. The LoadLayers
 * override then walks the entity tree twice: first it counts faces for the progress bar, then it
 * tessellates each face into its own layer, composing transforms down the tree and scaling
 * coordinates from inches to metres. Layers that share a name are merged at the end. The native
 * handles and the shared buffers live in fields, so LoadLayers works only inside a Load call and
 * an instance handles one load at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Weldatix.Open3D.MeshVCG;
using Weldatix.Open3D.MathLib;
using System.Diagnostics;
using Weldatix.Open3D.Axiom;
using Newtonsoft.Json;

namespace Weldatix.Open3D.Storage.SKP
{
    public class SKPReader : ObjectReader
    {
        /// <summary>
        /// Receives a 4x4 transform from the native side in column-major order. It is reused for
        /// every instance and group, so ToMatrix4 converts it before the next native call.
        /// </summary>
        private double[] transformData = new double[16];
        /// <summary>
        /// Shared output buffer for every native name query. Each result must go through
        /// BytesToString before the next call overwrites it, including before recursing.
        /// </summary>
        private byte[] stringBuffer = new byte[1024];
        /// <summary>
        /// Native reader handle, created and destroyed inside Load; each native call below takes
        /// it.
        /// </summary>
        private IntPtr pSkpReader;
        /// <summary>
        /// Root entity collection returned by SKP_open; both tree walks in LoadLayers start here.
        /// </summary>
        private IntPtr pSkpRootEntities;
        private log4net.ILog log = log4net.LogManager.GetLogger("skp");

        /// <summary>
        /// Sum of the faces found by ScannEntities, used as the denominator for the progress
        /// percentages.
        /// </summary>
        ulong totalFacesCount = 0;
        ulong loadedFacesCount = 0;

        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_SkpReader_new")]
        private static extern IntPtr SKP_SkpReader_new();
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_SkpReader_destroy")]
        private static extern void SKP_SkpReader_destroy(IntPtr pSkpReader);
        /// <summary>
        /// Takes the zero-terminated UTF-8 path from StringToByte, returns the root entities handle
        /// and reports failures through errorCode.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_open")]
        private static extern IntPtr SKP_open(IntPtr pSkpReader, [MarshalAs(UnmanagedType.LPArray)] byte[] srcPath, out int errorCode);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstancesCount")]
        private static extern ulong SKP_GetInstancesCount(IntPtr pSkpReader, IntPtr pEntities);
        /// <summary>
        /// Item lookups pass both the index and the count from the matching count call.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstance")]
        private static extern IntPtr SKP_GetInstance(IntPtr pSkpReader, IntPtr pEntities, ulong instanceIdx, ulong instanceCount);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstanceTransform")]
        private static extern void SKP_GetInstanceTransform(IntPtr pSkpReader, IntPtr pInstance, [MarshalAs(UnmanagedType.LPArray)] double[] transform);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstanceName")]
        private static extern void SKP_GetInstanceName(IntPtr pSkpReader, IntPtr pInstance, [MarshalAs(UnmanagedType.LPArray)] byte[] instanceName);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstanceMaterialName")]
        private static extern void SKP_GetInstanceMaterialName(IntPtr pSkpReader, IntPtr pInstance, [MarshalAs(UnmanagedType.LPArray)] byte[] materialName);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetInstanceEntities")]
        private static extern IntPtr SKP_GetInstanceEntities(IntPtr pSkpReader, IntPtr pInstance);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetGroupCount")]
        private static extern ulong SKP_GetGroupCount(IntPtr pSkpReader, IntPtr pEntities);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetGroup")]
        private static extern IntPtr SKP_GetGroup(IntPtr pSkpReader, IntPtr pEntities, ulong groupIdx, ulong groupCount);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetGroupLayerName")]
        private static extern void SKP_GetGroupLayerName(IntPtr pSkpReader, IntPtr gGroup, [MarshalAs(UnmanagedType.LPArray)] byte[] layerName);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetGroupMaterialName")]
        private static extern void SKP_GetGroupMaterialName(IntPtr pSkpReader, IntPtr gGroup, [MarshalAs(UnmanagedType.LPArray)] byte[] layerName);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetGroupTransform")]
        private static extern void SKP_GetGroupTransform(IntPtr pSkpReader, IntPtr gGroup, [MarshalAs(UnmanagedType.LPArray)] double[] transform);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetEntities")]
        private static extern IntPtr SKP_GetEntities(IntPtr pSkpReader, IntPtr pGroup);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetFaceCount")]
        private static extern ulong SKP_GetFaceCount(IntPtr pSkpReader, IntPtr pEntities);
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetFace")]
        private static extern IntPtr SKP_GetFace(IntPtr pSkpReader, IntPtr pEntities, ulong faceIdx, ulong numFaces);
        /// <summary>
        /// Fills the caller's array of numFaces handles in a single call.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetFaces")]
        private static extern bool SKP_GetFaces(IntPtr pSkpReader, IntPtr pEntities, ulong numFaces, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] faces);
        /// <summary>
        /// Gives only counts; the tessellated data is fetched afterwards with SKP_GetFaceData.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_Tasselate")]
        private static extern ulong SKP_Tasselate(IntPtr pSkpReader, IntPtr pFace, out ulong vertexCount, out ulong triangleCount);
        /// <summary>
        /// Takes no face handle, so it relies on the preceding SKP_Tasselate call. The arrays must
        /// be sized from the counts that call reported.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.SKP.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SKP_GetFaceData")]
        private static extern void SKP_GetFaceData(IntPtr pSkpReader, [MarshalAs(UnmanagedType.LPArray)] double[] vertex, [MarshalAs(UnmanagedType.LPArray)] int[] triangles, [MarshalAs(UnmanagedType.LPArray)] byte[] faceMaterial);

        public override int Version { get { return 1; } }

        /// <summary>
        /// Only the .skp extension is offered.
        /// </summary>
        public override ObjectFormat[] InputFormats
        {
            get
            {
                return new ObjectFormat[]{
                    new ObjectFormat("Sketchup", ".skp")
                };
            }
        }
        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get
            {
                return LoadOptionsAssemblyMode.Layers_Pure;
            }
        }
        public override bool ForceDefaultAssemblyMode
        {
            get
            {
                return true;
            }
        }



        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            // Reset first, so the finally block destroys only a reader created by this call, even
            // when creation fails.
            pSkpReader = IntPtr.Zero;
            try
            {
                string meshName = Path.GetFileNameWithoutExtension(filePath);
                log.Debug(filePath);

                ProgressForm_Show();
                ProgressForm_SetProgessTitle("Loading file...", true);


                pSkpReader = SKP_SkpReader_new();

                int errorCode;
                pSkpRootEntities = SKP_open(pSkpReader, StringToByte(filePath), out errorCode);

                // Zero means success. Three codes get their own message, and any other code gets a
                // generic one, each with the code appended. The throw happens inside try, so the
                // reader is still destroyed.
                switch (errorCode)
                {
                    case 0x00:
                        break;
                    case 0x0A:
                        throw new Exception("Error in SKP library. File format non supported yet." + errorCode);
                    case 0x0B:
                        throw new Exception("Error in SKP library. File format non supported anymore." + errorCode);
                    case 0x0D:
                        throw new Exception("Error in SKP library. File protected by password." + errorCode);
                    default:
                        throw new Exception("Error in SKP library. ERROR CODE = " + errorCode);
                }

                //Load
                return base.Load(filePath, null, format, options, iFormReadOptions, stopOnError);
            }
            catch (Exception ex)
            {
                // Passes the failure on to the caller; the finally block still releases the native
                // reader and closes the progress form.
                throw ex;
            }
            finally
            {
                // Runs after base.Load returns, so every native handle that LoadLayers used is
                // invalid from here on.
                if (pSkpReader != IntPtr.Zero)
                    SKP_SkpReader_destroy(pSkpReader);

                ProgressForm_Close();
            }
        }

        List<ObjectLayer> layers;
        /// <summary>
        /// Depends on pSkpReader and pSkpRootEntities set by Load. Scanning must come first because
        /// the progress calls in ReadFaces and the fast grouping divide by totalFacesCount.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(ObjectMesh mesh, Stream reader, ObjectFormat objectFormat, ReadOptions readOptions, bool stopOnError)
        {
            layers = new List<ObjectLayer>();

            ProgressForm_SetProgessTitle("Scanning file...", true);
            ScannEntities(pSkpRootEntities);

            ProgressForm_SetMessage(StorageManager.Singleton.GetTranslation("Faces to load") + ": " + totalFacesCount.ToString(), false);

            // Starts with no instance name, the material "Unknown" and the identity transform.
            // Faces with no material on themselves or on any enclosing instance or group end up in
            // a layer named Unknown.
            ProgressForm_SetProgessTitle("Loading", true);
            ReadEntities(pSkpRootEntities, "", "Unknown", Matrix4.Identity);

            ProgressForm_SetProgessTitle("Grouping faces by material", true);
            // The fast path builds new layers and leaves the input list untouched. On any
            // exception, the slow path can still merge the original per-face layers.
            try {

                return GroupLayersByLayerName_Fast(layers).ToArray();

            } catch (Exception ex)
            {
                return GroupLayersByLayerName_Slow(layers).ToArray();//lents pero segur.
            }
            
        }

        /// <summary>
        /// Merges each layer into the first layer seen with its name, which changes that layer,
        /// then builds the bounds. The elapsed time is written to the console.
        /// </summary>
        private List<ObjectLayer> GroupLayersByLayerName_Slow(List<ObjectLayer> layers)
        {
            DateTime t = DateTime.Now;
            Dictionary<string, ObjectLayer> layerNameList = new Dictionary<string, ObjectLayer>();
            foreach (var layer in layers)
            {
                if (layerNameList.ContainsKey(layer.Name))
                    layerNameList[layer.Name].Merge(layer);
                else
                    layerNameList.Add(layer.Name, layer);
            }

            List<ObjectLayer> layerList = new List<ObjectLayer>();
            foreach (var layer in layerNameList.Values)
            {
                layer.BuildBound();
                layerList.Add(layer);
            }
            Console.WriteLine(DateTime.Now - t);
            return layerList;
        }
        /// <summary>
        /// Works in two passes. The first sums vertex and face counts per name into a fresh layer,
        /// takes the material from the first layer with that name and lists the source layers. The
        /// second allocates one vertex array and one index array per name and copies each source
        /// into them.
        /// </summary>
        private List<ObjectLayer> GroupLayersByLayerName_Fast(List<ObjectLayer> layers)
        {
            Dictionary<string, ObjectLayer> layerNameList = new Dictionary<string, ObjectLayer>();
            Dictionary<string, List<ObjectLayer>> layersPerName = new Dictionary<string, List<ObjectLayer>>();

            foreach (var layer in layers)
            {
                if (layerNameList.ContainsKey(layer.Name))
                {
                    layerNameList[layer.Name].NumFaces += layer.NumFaces;
                    layerNameList[layer.Name].NumVertices += layer.NumVertices;
                    layersPerName[layer.Name].Add(layer);
                }
                else
                {
                    ObjectLayer newLayer = new ObjectLayer();
                    newLayer.NumVertices = layer.NumVertices;
                    newLayer.NumFaces = layer.NumFaces;
                    newLayer.Material = layer.Material;
                    newLayer.Name = layer.Name;
                    layerNameList.Add(layer.Name, newLayer);
                    layersPerName.Add(layer.Name, new List<ObjectLayer>());
                    layersPerName[layer.Name].Add(layer);
                }
            }

            ulong loadedFaces = 0;
            // Progress restarts from zero for the copy pass and is measured against the same face
            // total as reading.
            ProgressForm_SetProgress(0);
            
            foreach(var pair in layersPerName)
            {
                ObjectLayer assemblyLayer = layerNameList[pair.Key];
                DateTime t = DateTime.Now;
                // Sized from the summed counts. If a source's arrays are longer than its counts
                // say, CopyTo or the index store throws and LoadLayers falls back to the slow
                // path.
                float[] vertex = new float[assemblyLayer.NumVertices * 3];
                int[] faces = new int[assemblyLayer.NumFaces * 3];
                int viC = 0;
                int fiC = 0;
                foreach (var layer in pair.Value)
                {
                    layer.Vertices.CopyTo(vertex, viC);
                    // Indices are shifted by the vertices already copied. After a first layer with
                    // 4 vertices (viC = 12 floats), index 0 of the second layer becomes 4.
                    for (int i = 0; i < layer.Faces.Length; i++)
                        faces[fiC + i] = layer.Faces[i] + viC / 3;

                    viC += layer.Vertices.Length;
                    fiC += layer.Faces.Length;
                    // Counts layers, not faces. Each layer comes from one face, but faces that
                    // tessellate to nothing add no layer, so the bar can stop short of 100.
                    loadedFaces++;

                    ProgressForm_SetProgress((int)((loadedFaces * 100) / totalFacesCount));
                }
                assemblyLayer.Vertices = vertex;
                assemblyLayer.Faces = faces;
            }

            List<ObjectLayer> layerList = new List<ObjectLayer>();
            foreach (var layer in layerNameList.Values)
            {
                layer.BuildBound();
                layerList.Add(layer);
            }
            return layerList;
        }

        /// <summary>
        /// Follows the same order as ReadEntities: instances, then groups, then this collection's
        /// faces. It reads no geometry and only adds up face counts.
        /// </summary>
        void ScannEntities(IntPtr pEntities)
        {
            ulong numInstances = SKP_GetInstancesCount(pSkpReader, pEntities);
            if (numInstances > 0)
            {
                for (ulong instanceIdx = 0; instanceIdx < numInstances; instanceIdx++)
                {
                    // abort ends the walk early; the scan and the read both check it before each
                    // item.
                    if (abort)
                        break;

                    IntPtr pInstance = SKP_GetInstance(pSkpReader, pEntities, instanceIdx, numInstances);
                    IntPtr pInstanceEntities = SKP_GetInstanceEntities(pSkpReader, pInstance);
                    ScannEntities(pInstanceEntities);
                }
            }

            ulong numGroups = SKP_GetGroupCount(pSkpReader, pEntities);
            if (numGroups > 0)
            {
                for (ulong groupIdx = 0; groupIdx < numGroups; groupIdx++)
                {
                    if (abort)
                        break;

                    IntPtr pGroup = SKP_GetGroup(pSkpReader, pEntities, groupIdx, numGroups);
                    IntPtr pGroupEntities = SKP_GetEntities(pSkpReader, pGroup);
                    ScannEntities(pGroupEntities);
                }
            }

            ulong numFaces = SKP_GetFaceCount(pSkpReader, pEntities);
            totalFacesCount += numFaces;
        }

        /// <summary>
        /// The order of the three reads sets the order of layers in the list. That order decides
        /// whose material and vertex position come first when layers are grouped.
        /// </summary>
        void ReadEntities(IntPtr pEntities, string currentInstanceName, string currentMaterialName, Matrix4 currentTransform)
        {
            ReadInstances(pEntities, currentMaterialName, currentTransform);
            ReadGroups(pEntities, currentInstanceName, currentTransform);
            ReadFaces(pEntities, currentInstanceName, currentMaterialName, currentTransform);
        }

        void ReadFaces(IntPtr pEntities, string currentInstanceName, string currentMaterialName, Matrix4 currentTransform)
        {
            //Read Faces
            ulong numFaces = SKP_GetFaceCount(pSkpReader, pEntities);
            if (numFaces > 0)
            {
                // One handle slot for each face the count call reported.
                IntPtr[] pFaces = new IntPtr[numFaces];
                SKP_GetFaces(pSkpReader, pEntities, numFaces, pFaces);

                for (ulong faceIdx = 0; faceIdx < numFaces; faceIdx++)
                {
                    if (abort)
                        break;

                    IntPtr pFace = pFaces[faceIdx];
                    string materialName = currentMaterialName;
                    ReadFace(pFace, currentInstanceName, currentMaterialName, currentTransform);

                    loadedFacesCount++;
                    ProgressForm_SetProgress((int)((loadedFacesCount * 100) / totalFacesCount));
                }
            }
        }

        void ReadGroups(IntPtr pEntities, string currentInstanceName, Matrix4 currentTransform)
        {
            ulong numGroups = SKP_GetGroupCount(pSkpReader, pEntities);
            if (numGroups > 0)
            {
                for (ulong groupIdx = 0; groupIdx < numGroups; groupIdx++)
                {
                    if (abort)
                        break;

                    IntPtr pGroup = SKP_GetGroup(pSkpReader, pEntities, groupIdx, numGroups);
                    
                    // Unlike an instance, a group's material replaces the inherited one even when
                    // empty. The group keeps the enclosing instance name.
                    SKP_GetGroupMaterialName(pSkpReader, pGroup, stringBuffer);
                    string materialName = BytesToString(stringBuffer);

                    SKP_GetGroupTransform(pSkpReader, pGroup, transformData);
                    Matrix4 groupTransform = ToMatrix4(transformData);

                    IntPtr pGroupEntities = SKP_GetEntities(pSkpReader, pGroup);
                    // The parent transform sits on the left, so a vertex gets the group's own
                    // transform first and then its ancestors' transforms.
                    ReadEntities(pGroupEntities, currentInstanceName, materialName, currentTransform * groupTransform);
                }
            }
        }

        void ReadInstances(IntPtr pEntities, string currentMaterialName, Matrix4 currentTransform)
        {
            ulong numInstances = SKP_GetInstancesCount(pSkpReader, pEntities);
            if (numInstances > 0)
            {
                for (ulong instanceIdx = 0; instanceIdx < numInstances; instanceIdx++)
                {
                    if (abort)
                        break;

                    IntPtr pInstance = SKP_GetInstance(pSkpReader, pEntities, instanceIdx, numInstances);

                    SKP_GetInstanceTransform(pSkpReader, pInstance, transformData);
                    Matrix4 instanceTransform = ToMatrix4(transformData);

                    SKP_GetInstanceMaterialName(pSkpReader, pInstance, stringBuffer);
                    string materialName = BytesToString(stringBuffer);
                    // An instance without its own material passes the inherited one down.
                    if (string.IsNullOrEmpty(materialName))
                        materialName = currentMaterialName;

                    // Read after the material because both use stringBuffer. The name then applies
                    // to everything below this instance.
                    SKP_GetInstanceName(pSkpReader, pInstance, stringBuffer);
                    string instanceName = BytesToString(stringBuffer);

                    IntPtr pInstanceEntities = SKP_GetInstanceEntities(pSkpReader, pInstance);
                    ReadEntities(pInstanceEntities, instanceName, materialName, currentTransform * instanceTransform);
                }
            }
        }

        private static Matrix4 ToMatrix4(double[] transformData)
        {
            float[] transform = new float[16];
            for (int i = 0; i < 16; i++)
                transform[i] = (float)transformData[i];
            // The data is column-major, and the bottom-right element is forced to 1.
            Matrix4 instanceTransform = Matrix4.FromColumnMajorOder(transform);
            if (instanceTransform.m33 != 1)
                instanceTransform.m33 = 1;

            return instanceTransform;
        }

        void ReadFace(IntPtr pFace, string currentInstanceName, string currentMaterialName, Matrix4 currentTransform)
        {
            ulong vertexCount = 0;
            ulong triangleCount = 0;
            // Only counts come back here; a vertexCount of 0 means no layer is made for this face.
            SKP_Tasselate(pSkpReader, pFace, out vertexCount, out triangleCount);

            if (vertexCount > 0)
            {
                double[] vertex = new double[vertexCount * 3];
                int[] triangles = new int[triangleCount * 3];

                SKP_GetFaceData(pSkpReader, vertex, triangles, stringBuffer);

                ObjectLayer objectLayer = new ObjectLayer();
                string materialName = BytesToString(stringBuffer);

                objectLayer.Name = "";
                
                // The face's own material wins; otherwise the inherited name is used. For a name
                // starting with an asterisk, every asterisk is replaced, so "*3" becomes
                // "Material3".
                if (string.IsNullOrEmpty(materialName))
                {
                    if(currentMaterialName.StartsWith("*"))
                        objectLayer.Name += currentMaterialName.Replace("*", "Material");
                    else
                        objectLayer.Name += currentMaterialName;
                }
                else
                {
                    if (materialName.StartsWith("*"))
                        objectLayer.Name += materialName.Replace("*", "Material");
                    else
                        objectLayer.Name += materialName;
                }

                float[] transformedVertex = new float[vertex.Length];
                // 2.54 / 100 = 0.0254 metres per inch, so a coordinate of 10 becomes 0.254.
                float unitMul = 2.54f / 100;//Inches to m

                for (int i = 0; i < (vertex.Length / 3); i++)
                {
                    Vector3 vertex3;
                    vertex3 = new Vector3((float)vertex[i * 3 + 0], (float)vertex[i * 3 + 1], (float)vertex[i * 3 + 2]);
                    // The transform is applied before scaling, so translations in the matrix are
                    // taken in inches too.
                    vertex3 = currentTransform * vertex3;
                    transformedVertex[i * 3 + 0] = vertex3.x * unitMul;
                    transformedVertex[i * 3 + 1] = vertex3.y * unitMul;
                    transformedVertex[i * 3 + 2] = vertex3.z * unitMul;
                }

                objectLayer.Vertices = transformedVertex;

                List<int> face = new List<int>();
                // Without native triangles, the vertices are used in order as a fan. 3 vertices
                // give [0,1,2] and 4 give [0,1,2,0,2,3]. With more than 4 the count is logged and
                // only the first triangle is kept.
                if (triangleCount == 0)
                {
                    if (vertexCount >= 3)
                    {
                        face.Add(0);
                        face.Add(1);
                        face.Add(2);
                    }

                    if (vertexCount == 4)
                    {
                        face.Add(0);
                        face.Add(2);
                        face.Add(3);
                    }

                    if (vertexCount > 4)
                    {
                        log.Error("Not supported number of vertex: " + vertexCount);
                    }

                    objectLayer.Faces = face.ToArray();
                }
                else
                {
                    objectLayer.Faces = triangles;
                }
                    
                /*  ADD DEFAULT LIGHTWEIGHT MATERIAL  */
                objectLayer.Material = new MaterialStorage();
                // A bare material named after the layer, so layers with the same name also share a
                // material name.
                objectLayer.Material.Name = objectLayer.Name;
                objectLayer.BuildBound();
                // One layer per face; merging happens later in LoadLayers.
                layers.Add(objectLayer);
            }
        }

        /// <summary>
        /// Encodes as UTF-8 with one trailing zero byte for the native side; null becomes an empty
        /// string, giving a single zero byte.
        /// </summary>
        public static byte[] StringToByte(string s)
        {
            if (s == null)
                s = "";
            byte[] b;
            b = new byte[System.Text.Encoding.UTF8.GetByteCount(s) + 1];
            System.Text.Encoding.UTF8.GetBytes(s, 0, s.Length, b, 0);
            b[b.Length - 1] = 0;
            return b;
        }

        /// <summary>
        /// Encodes ASCII into a fixed-size, zero-filled buffer. A string longer than the buffer
        /// throws, and one exactly as long leaves no zero byte.
        /// </summary>
        public static byte[] StringToByte(string s, int bufferSize)
        {
            if (bufferSize < s.Length)
                throw new Exception("String is longer than the buffer size");

            byte[] b;
            b = new byte[bufferSize];
            System.Text.Encoding.ASCII.GetBytes(s, 0, s.Length, b, 0);
            return b;
        }

        /// <summary>
        /// Decodes UTF-8 up to the first zero byte. With no zero, the last byte is dropped, so a
        /// full 1024-byte buffer yields 1023 bytes of text. An empty array returns a fixed literal.
        /// </summary>
        public static string BytesToString(byte[] buff)
        {
            for (int i = 0; i < buff.Length; i++)
            {
                if (buff[i] == 0 || i == buff.Length - 1)
                    return System.Text.Encoding.UTF8.GetString(buff, 0, i);
            }

            return "Bo";
        }

    }
}
