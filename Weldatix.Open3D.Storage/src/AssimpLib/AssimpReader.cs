/*
 * Loads 3D models into ObjectMesh layers, either by importing a file with Assimp or by rebuilding
 * an Assimp Scene from a binary .o3d stream, and then turning each Assimp mesh into an
 * ObjectLayer. The path-based Load picks the route: .o3d paths set o3dMode and go straight to
 * base.Load, while other paths first import into the shared scene field and hand off to base.Load
 * only when that succeeds. The stream-based Load and LoadLayers read scene, mesh and options from
 * fields, so an instance carries one load at a time. If the import or conversion throws, the file
 * is loaded by FBXReader instead. Native FBX entry points, with helpers for NUL-terminated byte
 * strings, serve LoadFBX and the GetMesh node walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Weldatix.Open3D.Storage.AbstractO3D;
using Weldatix.Open3D.Storage.O3D;
using Weldatix.Open3D.Storage.AssimpLib.Exceptions;
using Weldatix.Open3D.Storage.AssimpLib.Utils;
using System.Runtime.InteropServices;
using Assimp;
using System.Text.RegularExpressions;

namespace Weldatix.Open3D.Storage.AssimpLib
{

    /// <summary>
    /// Reader that holds per-load state in fields rather than parameters; a second Load on the same
    /// instance overwrites scene, mesh and options from the first.
    /// </summary>
    public class AssimpReader : O3dReader
    {
        // Import for fbx
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint ="FBX_convert")]
        static extern int FBX_convert([MarshalAs(UnmanagedType.LPArray)] byte[] srcPath, [MarshalAs(UnmanagedType.LPArray)] byte[] destPath, [MarshalAs(UnmanagedType.LPArray)] byte[] layerMap);

        /// <summary>
        /// Manager and scene handles are native pointers; LoadFBX frees them in its finally block,
        /// and only when they are non-zero.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_fbxManager_new")]
        static extern IntPtr FBX_fbxManager_new();

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_fbxManager_destroy")]
        static extern void FBX_fbxManager_destroy(IntPtr pFbxManager);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_open")]
        static extern IntPtr FBX_open(IntPtr pSdkManager, [MarshalAs(UnmanagedType.LPArray)] byte[] srcPath, out int errorCode);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_fbxScene_destroy")]
        static extern void FBX_fbxScene_destroy(IntPtr pFbxScene);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_getRootNode")]
         static extern IntPtr FBX_getRootNode(IntPtr pScene);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_getChildCount")]
         static extern int FBX_getChildCount(IntPtr pNode);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_getChild")]
         static extern IntPtr FBX_getChild(IntPtr pNode, int i);

        /// <summary>
        /// GetMesh treats a return value of 1 as "this node holds a mesh"; name and materialName
        /// must be caller buffers large enough for the native side, 1024 bytes each in GetMesh.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_getMeshInfo")]
         static extern byte FBX_getMeshInfo(IntPtr pNode,[MarshalAs(UnmanagedType.LPArray)] byte[] name, [MarshalAs(UnmanagedType.LPArray)] byte[] materialName,
             out int vCount, out int tCount, out int uvCount, out byte matPerTriangle);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_fbxToAssimp")]
        static extern IntPtr FBX_fbxToAssimp([MarshalAs(UnmanagedType.LPArray)] byte[] srcPath, [MarshalAs(UnmanagedType.LPArray)] byte[] logFile, int unitScale);

        /// <summary>
        /// Fills caller-allocated arrays sized from the counts FBX_getMeshInfo reported; matMap may
        /// be passed as null when the mesh has no per-triangle material map.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FBX_getMeshData")]
        static extern void FBX_getMeshData(IntPtr pNode, [MarshalAs(UnmanagedType.LPArray)] double[] vertex, [MarshalAs(UnmanagedType.LPArray)] int[] triangles, [MarshalAs(UnmanagedType.LPArray)] double[] uv, [MarshalAs(UnmanagedType.LPArray)] int[] matMap);

        log4net.ILog log = log4net.LogManager.GetLogger("AssimpReader");
        /// <summary>
        /// Set by the path-based Load, then read by the stream-based Load and LoadLayers to choose
        /// between the .o3d branch and the imported-scene branch.
        /// </summary>
        bool o3dMode;
        /// <summary>
        /// Filled by the import or by LoadFromO3D, read by LoadLayers and animation initialization,
        /// and cleared by the non-.o3d branch of the stream Load once conversion is done.
        /// </summary>
        Scene scene = null;
        /// <summary>
        /// LoadFromO3D casts this to ObjectMeshAnimated_Assimp, so in .o3d mode it must already
        /// hold that type before the stream is read.
        /// </summary>
        ObjectMesh mesh = null;
        /// <summary>
        /// Copied from readOptions.Encoding in LoadLayers and passed on to LoadFromO3D by
        /// ReadLayers.
        /// </summary>
        TextDecodingMode textDecodingMode;
        /// <summary>
        /// Reset by LoadFBX before each run so its finally block never destroys a handle left from
        /// an earlier call.
        /// </summary>
        IntPtr fbxScenePtr;


        /// <summary>
        /// Expected first uint of the Assimp block in an .o3d stream; LoadFromO3D throws on any
        /// other value.
        /// </summary>
        const uint magicNumber = 0x9998;

        //v1 Added Bone Offset Matrix per Bone
        //v2 Material Mapping
        const uint versionNumber = 2;

        /// <summary>
        /// Extensions advertised by this reader; a fresh array is built on every get, so callers
        /// may change it freely.
        /// </summary>
        public override ObjectFormat[] InputFormats
        {
            get
            {
                return new ObjectFormat[] {
                   new ObjectFormat("3ds Max ASE", ".ase"),
                   new ObjectFormat("Blender", ".blend"),
                   new ObjectFormat("Stanford Polygon Library", ".ply"),
                   new ObjectFormat("Modo", ".lxo"),
                   new ObjectFormat("Stereolithography ", ".stl"),
                   new ObjectFormat("AC3D", ".ac"),
                   new ObjectFormat("Milkshape 3D", ".ms3d"),
                };
            }
        }


        /// <summary>
        /// With Layers_Pure, both branches of the stream Load return the mesh directly and skip
        /// InteractivePostProcess.
        /// </summary>
        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get
            {
                return LoadOptionsAssemblyMode.Layers_Pure;
            }
        }


        public override ObjectMesh Load(string filePath, Stream reader, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            // The .o3d branch always builds an animated mesh, because LoadFromO3D writes animation
            // data and per-layer transforms into it.
            if (o3dMode)
            {
                this.options = options;


                var animMesh = new ObjectMeshAnimated_Assimp();
                // Must be assigned before LoadLayers: reading the .o3d stream casts the mesh field
                // and adds to its LoadedTrx.
                mesh = animMesh;
                ObjectLayer[] layers = LoadLayers(mesh, reader, format, options, stopOnError);

                if (differentLayerMap != null)
                    animMesh.DifferentLayerMap = differentLayerMap;

                // LoadedTrx is matched to layers by position, so a non-empty list needs at least
                // one matrix per layer; with 3 layers and 3 matrices, layer k gets LoadedTrx[k],
                // and i only advances when the list is non-empty.
                int i = 0;
                foreach (ObjectLayer layer in layers)
                {
                    animMesh.Layers.Add(layer);
                    if (animMesh.LoadedTrx.Count > 0)
                        layer.Transform = animMesh.LoadedTrx[i++];
                }


                animMesh.Version = Version;

                // Normalize runs after all layers and transforms are attached and before
                // Initialize receives the scene.
                animMesh.Normalize();


                animMesh.Initialize(scene, false);
                if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
                    return animMesh;
                else
                    return InteractivePostProcess(filePath, options, iFormReadOptions, animMesh);


            }
            else
            {

                this.options = options;

                mesh = null;
                // In an animated scene every mesh without bones is dropped before conversion, so
                // only bone-driven meshes become layers.
                if (scene.AnimationCount > 0)
                {
                    bool hasNonBonded = true;
                    // Removing from scene.Meshes inside foreach would invalidate the enumerator,
                    // so each pass removes one mesh, breaks and restarts; with meshes [A(bones),
                    // B, C], pass 1 removes B, pass 2 removes C and pass 3 finds none and ends the
                    // loop.
                    while (hasNonBonded)
                    {
                        hasNonBonded = false;
                        foreach (Assimp.Mesh m in scene.Meshes)
                        {
                            if (scene.AnimationCount > 0 && m.BoneCount == 0)
                            {
                                hasNonBonded = true;
                                scene.Meshes.Remove(m);
                                break;
                            }

                        }

                    }

                    // The animated type is chosen here so the cast before Initialize further down
                    // succeeds.
                    mesh = new ObjectMeshAnimated_Assimp();
                }
                else
                    mesh = new ObjectMesh();

                ObjectLayer[] layers = LoadLayers(mesh, reader, format, options, stopOnError);

                if (differentLayerMap != null)
                    mesh.DifferentLayerMap = differentLayerMap;

                foreach (ObjectLayer layer in layers)
                    mesh.Layers.Add(layer);


                mesh.Version = Version;

                mesh.Normalize();

                if (scene.AnimationCount > 0)
                {
                    var ma = (ObjectMeshAnimated_Assimp)mesh;
                    ma.Initialize(scene, true);
                }

                // The scene is released once the mesh owns the converted data; a later call needs
                // a fresh import to set it again.
                scene = null;

                if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
                    return mesh;
                else
                    return InteractivePostProcess(filePath, options, iFormReadOptions, mesh);

            }
        }

        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            AssimpContext assimpNetImporter = null;
            LogStream stream = null;

            stream = null;
            o3dMode = false;
            // The extension test lower-cases the path, so ".O3D" also takes the .o3d route.
            if (filePath.ToLower().EndsWith(".o3d"))
            {
                o3dMode = true;
                return base.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
            else
            {

                // An undefined rotation is resolved from the path now, because LoadLayers later
                // rotates every vertex using options.Rotation.
                if (options.Rotation == LoadOptionsRotation.Undefined) options.Rotation = GetDefaultRotation(filePath);

                assimpNetImporter = null;
                try
                {

                    assimpNetImporter = new AssimpContext();


                    //LogStream processes a logging-stream and outputs it to the log
                    //assimp has 4 logging levels: error, warn, info, debug (debug only available if Assimp was compiled with debugging on)
                    stream = new LogStream(delegate (String msg, String userData)
                    {
                        // Prefixes are stripped by fixed lengths: "Error" plus one separator
                        // character (6) and "Warn" or "Info" plus one (5), so "Warn Failed to
                        // compute..." is logged as a warning reading "Failed to compute...".
                        if (msg.StartsWith("Error"))
                        {
                            log.Error(msg.Substring(6).Trim()); // Error in Asset_Name: Unre Recognized File Format ; Asset_Name: sefd
                        }
                        else if (msg.StartsWith("Warn"))
                        {
                            //Warningas arrive in her in the following format:  Warn Failed to compute tangent space; assuming flat shading. Vertices aren't connected.

                            log.Warn(msg.Substring(5).Trim());
                        }
                        else if (msg.StartsWith("Info"))
                        {
                            log.Info(msg.Substring(5).Trim());
                        }
                        else
                        {
                            // Messages with no known prefix are logged at Info level unchanged,
                            // apart from trimming.
                            log.Info(msg.Trim());
                        }
                    });

                    //attaching the logstream to an assimp context
                    stream.Attach();


                    // Among the steps in this Assimp preset is triangulation, so LoadLayers mostly
                    // receives three-index faces.
                    scene = assimpNetImporter.ImportFile(filePath,
                        PostProcessPreset.TargetRealTimeMaximumQuality);



                    // A fresh map is needed on every load because LoadLayers adds each layer name
                    // to it and logs repeated names as duplicates.
                    DifferentLayerMap = new Dictionary<string, string>();
                    return base.Load(filePath, format, options, iFormReadOptions, stopOnError);

                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());

                    log.Info("Trying to use old (audodesk) importer");
                    FBX_DXF_DAE.FBXReader fbxReader = new FBX_DXF_DAE.FBXReader();
                    return fbxReader.Load(filePath, format, options, iFormReadOptions, stopOnError);
                }
                finally
                {
                    //disposing the assimpNetImporter, otherwise it would block the file

                    if (assimpNetImporter != null)
                        assimpNetImporter.Dispose();


                    //detaching and disposing the logstream
                    if (stream != null)
                    {
                        // Detach is only valid while attached; Dispose runs in either case.
                        if (stream.IsAttached)
                            stream.Detach();
                        stream.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// The layers list goes unused; the whole Assimp scene is rebuilt from the binary stream,
        /// and the name map starts empty for LoadLayers to fill.
        /// </summary>
        protected override void ReadLayers(ObjectMesh mesh, ArrayList layers, BinaryReader reader, bool normalizeLayerNames, bool stopOnError)
        {
            scene = LoadFromO3D(reader, textDecodingMode, stopOnError);
            DifferentLayerMap = new Dictionary<string, string>();
        }
        /// <summary>
        /// Converts each Assimp mesh into a layer (flattened vertices, triangulated faces,
        /// per-corner UVs, name, material); meshes with the same name are merged into the first
        /// layer of that name, and the name map is kept only if a name was shortened.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(ObjectMesh mesh, Stream reader, ObjectFormat objectFormat, ReadOptions readOptions, bool stopOnError)
        {
            if (o3dMode)
            {
                // In .o3d mode the base reads the stream first using the encoding stored here,
                // which ReadLayers passes to LoadFromO3D; scene must be filled before the loop
                // below reads it.
                textDecodingMode = readOptions.Encoding;
                base.LoadLayers(mesh, reader, objectFormat, readOptions, stopOnError);
            }

            List<ObjectLayer> olayers = new List<ObjectLayer>();

            int layerOrder = 0;
            foreach (Assimp.Mesh m in scene.Meshes)
            {

                ObjectLayer layer = new ObjectLayer();

                // Vertices are flattened to x,y,z triples, so 2 vertices give 6 floats, with
                // vertex k at offsets 3k to 3k+2.
                float[] vertices = new float[m.VertexCount * 3];
                int v = 0;
                for (int i = 0; i < m.VertexCount; i++)
                {
                    var vv = m.Vertices[i];
                    vertices[v++] = vv.X;
                    vertices[v++] = vv.Y;
                    vertices[v++] = vv.Z;
                }

                // Rotation is applied to the flat array before it is stored, so the layer only
                // ever holds rotated coordinates.
                RotatePoints(vertices, options.Rotation);

                layer.Vertices = vertices;

                var faces = new List<int>();

                for (int j = 0; j < m.FaceCount; j++)
                {
                    var f = m.Faces[j];
                    // Fan triangulation: a face with n indices gives n-2 triangles (0,i,i+1), so a
                    // quad [a,b,c,d] becomes (a,b,c) and (a,c,d); points and lines, with fewer
                    // than 3 indices, add nothing.
                    for (int i = 1; i < f.IndexCount - 1; i++)
                    {
                        faces.Add(f.Indices[0]);
                        faces.Add(f.Indices[i]);
                        faces.Add(f.Indices[i + 1]);
                    }
                }

                layer.Faces = faces.ToArray();

                // Only UV channel 0 is used, and it is used only when it has entries.
                if (m.TextureCoordinateChannelCount > 0 && m.TextureCoordinateChannels[0].Count > 0)
                {
                    //Remapping texture coords
                    //3 vertices * 2 uv per face
                    float[] textures = new float[m.FaceCount * 6];
                    // UVs are stored per triangle corner rather than per vertex: corner c of faces
                    // reads the UV of vertex faces[c] into slots 2c and 2c+1, so the array length
                    // of FaceCount*6 matches faces.Count*2 when every face is a triangle.
                    for (int c = 0; c < faces.Count; c++)
                    {
                        int ix = faces[c];
                        var uv = m.TextureCoordinateChannels[0][ix];
                        textures[2 * c] = uv.X;
                        // V is stored negated, which flips the texture vertically compared with
                        // Assimp's coordinates.
                        textures[2 * c + 1] = -uv.Y;


                    }
                    layer.Textures = textures;
                }


                // Unnamed meshes are numbered by layerOrder, which counts every mesh including
                // merged ones, so an unnamed third mesh becomes "Default_2".
                if (m.Name != null && m.Name != "")
                    layer.Name = m.Name;
                else
                    layer.Name = "Default_" + layerOrder;

                log.Debug(layer.Name);

                //Building normalized layer names
                var patternMax = new Regex(" \\[[0-9]+\\]_\\[[0-9]+\\] Geometry");
                var patternMin = new Regex(" \\[[0-9]+\\] Geometry");

                string normalizedName = "";
                if (patternMax.Match(layer.Name).Success)
                    normalizedName = layer.Name.Replace(patternMax.Match(layer.Name).ToString(), "");
                if (normalizedName.Length == 0 && patternMin.Match(layer.Name).Success)
                    normalizedName = layer.Name.Replace(patternMin.Match(layer.Name).ToString(), "");
                if (normalizedName.Length == 0)
                    normalizedName = layer.Name;

                // The map is keyed by the full layer name; when a name repeats, the first mapping
                // is kept and the repeat is only logged.
                if (!DifferentLayerMap.ContainsKey(layer.Name))
                    DifferentLayerMap.Add(layer.Name, normalizedName);
                else
                    log.Error("Duplicated: " + layer.Name);



                string materialName = null;
                // The material name falls back to the layer name when the index is out of range or
                // the material has no name; with MaterialIndex 2 and MaterialCount 2 the test 2+1
                // <= 2 fails, so the layer name is used.
                if (m.MaterialIndex >= 0 && scene.MaterialCount >= m.MaterialIndex + 1
                    && scene.Materials[m.MaterialIndex].HasName)
                {
                    materialName = scene.Materials[m.MaterialIndex].Name;
                }
                else
                    materialName = layer.Name;



                // Linear search by name, so merging costs O(layers) for each mesh; a match adds
                // this mesh's data to the earlier layer, which keeps its own material and bounds.
                int layOrder = -1;
                for (int i = 0; i < olayers.Count; i++)
                    if (olayers[i].Name == layer.Name)
                    {
                        layOrder = i;
                        break;
                    }

                if (layOrder != -1)
                {
                    olayers[layOrder].Add(layer);
                }
                else
                {
                    // Unlike the name lookup above, this indexes Materials directly, so a new
                    // layer needs a valid MaterialIndex.
                    var m2 = scene.Materials[m.MaterialIndex];
                    layer.Material = new MaterialStorage();
                    layer.Material.Name = materialName;
                    // Each diffuse channel is raised by 0.4 without clamping, so 0.8 becomes 1.2;
                    // ambient is copied unchanged.
                    layer.Material.DiffuseColor = new RGBColor(m2.ColorDiffuse.R + 0.4f, m2.ColorDiffuse.G + 0.4f, m2.ColorDiffuse.B + 0.4f);
                    layer.Material.AmbientColor = new RGBColor(m2.ColorAmbient.R, m2.ColorAmbient.G, m2.ColorAmbient.B);
                    // Bounds are built only for layers added here; meshes merged later through Add
                    // do not pass this line.
                    layer.BuildBound();
                    olayers.Add(layer);
                }


                layerOrder++;
            }


            // When no name was shortened, the map is dropped so callers see null; an empty map
            // also passes All and becomes null.
            if (DifferentLayerMap.All(kv => kv.Key == kv.Value))
                DifferentLayerMap = null;

            return olayers.ToArray();
        }

        /// <summary>
        /// Walks only the direct children of a native node, fetching each handle by index from 0 to
        /// childCount-1 without descending further.
        /// </summary>
        private void BuildTree(IntPtr pRootNode)
        {
            int childCount = FBX_getChildCount(pRootNode);

            for (int i = 0; i < childCount; i++)
            {
                IntPtr child = FBX_getChild(pRootNode, i);
            }

        }

        /// <summary>
        /// Passes the UTF-8 path and a log path, import.log under the application base directory,
        /// to the native converter with unitScale 1, and returns null whatever the conversion does.
        /// </summary>
        public ObjectMesh LoadFBX(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            //create the sdk manager
            IntPtr fbxSdkManagerPtr = IntPtr.Zero;


            fbxScenePtr = IntPtr.Zero;
            try
            {


                String tempObjName = System.IO.Path.GetFileNameWithoutExtension(filePath);


                log.Debug(filePath);

                //exporting to assimp
                String tempLogFileAssimp = AppDomain.CurrentDomain.BaseDirectory + "/import.log";
                FBX_fbxToAssimp(AssimpReader.StringToByte(filePath), AssimpReader.StringToByte(tempLogFileAssimp), 1);
            }
            finally
            {
                // Destroy the sdk manager and all the other objects it was handling.
                if (fbxScenePtr != System.IntPtr.Zero) FBX_fbxScene_destroy(fbxScenePtr);
                if (fbxSdkManagerPtr != System.IntPtr.Zero) FBX_fbxManager_destroy(fbxSdkManagerPtr);
            }
            return null;
        }
        /// <summary>
        /// Depth-first pre-order walk of the native node tree: a node's own mesh is read before its
        /// children are visited recursively.
        /// </summary>
        void GetMesh(IntPtr pNode)
        {



            // Fixed 1024-byte buffers for the native side to write NUL-terminated mesh and
            // material names into.
            byte[] name = new byte[1024];
            byte[] matName = new byte[1024];
            int vCount, tCount, uvCount;
            byte matPerTriangle;

            byte v = FBX_getMeshInfo(pNode, name, matName, out vCount, out tCount, out uvCount, out matPerTriangle);
            if (v == 1)
            {
                // Debug
                Console.WriteLine(AssimpReader.BytesToString(name) + "->" + AssimpReader.BytesToString(matName) + " V:" + vCount + " T: " + tCount + " UV: " + uvCount + (matPerTriangle == 1 ? " MaterialMapPerTrianle" : ""));

                // Buffer sizes follow from the counts: 3 doubles per vertex, 3 indices per
                // triangle and 2 UV doubles per triangle corner, so tCount 4 gives 12 indices and
                // 24 UV values.
                double[] vertices = new double[vCount * 3];
                int[] triangles = new int[tCount * 3];
                double[] uv = new double[tCount * 3 * 2];

                // matMap stays null, and reaches the native call as a null pointer, unless
                // materials are mapped per triangle.
                int[] matMap = null;
                if (matPerTriangle == 1)
                    matMap = new int[tCount];

                FBX_getMeshData(pNode, vertices, triangles, uv, matMap);

                ObjectLayer layer = new ObjectLayer();
                layer.Name = AssimpReader.BytesToString(name);
                // Native doubles are narrowed to float one by one, because layers store float
                // arrays.
                float[] tVertices = new float[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                    tVertices[i] = (float)vertices[i];
                layer.Vertices = tVertices;
                layer.Faces = triangles;
                // UVs are attached only when the native side reports some; otherwise the
                // zero-filled buffer is dropped.
                if (uvCount > 0)
                {
                    float[] tuv = new float[uv.Length];
                    for (int i = 0; i < uv.Length; i++)
                        tuv[i] = (float)uv[i];
                    layer.Textures = tuv;
                }
                layer.Material = new MaterialStorage();
                layer.Material.Name = AssimpReader.BytesToString(matName);

                layer.BuildBound();

            }


            int childCount = FBX_getChildCount(pNode);

            for (int i = 0; i < childCount; i++)
            {
                IntPtr child = FBX_getChild(pNode, i);
                GetMesh(child);
            }

        }

        /// <summary>
        /// static String->Byte[] converter
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <returns>Byte[]</returns>
        public static byte[] StringToByte(string s)
        {
            // Null is treated as an empty string, so the result is then a single zero byte.
            if (s == null) s = "";
            // One extra byte is reserved for the NUL terminator; "abc" gives 4 bytes, and
            // characters that need several UTF-8 bytes are counted through GetByteCount.
            byte[] arr = new byte[Encoding.UTF8.GetByteCount(s) + 1];
            Encoding.UTF8.GetBytes(s, 0, s.Length, arr, 0);
            arr[arr.Length - 1] = 0;
            return arr;
        }

        /// <summary>
        /// String->Byte[] converter with BufferSize
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <param name="bufferSize">Required for C++ ptr[1024]</param>
        /// <returns>byte with fixed size</returns>
        public static byte[] StringToByte(string s, int bufferSize)
        {
            // The length check counts characters, and with ASCII each character becomes one byte,
            // so a string of exactly bufferSize characters fits but has no trailing zero; a null
            // string fails here on s.Length.
            if (bufferSize < s.Length)
                throw new Exception("String is longer than the buffer size");
            byte[] arr = new byte[bufferSize];
            // Unused trailing bytes stay zero from allocation, which terminates shorter strings;
            // characters outside ASCII are written as '?'.
            Encoding.ASCII.GetBytes(s, 0, s.Length, arr, 0);
            return arr;
        }

        /// <summary>
        /// Convert Byte[] terminated by 0 to a string
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static String BytesToString(byte[] buff)
        {
            // Returns the text before the first zero byte; with no zero, it stops at the last
            // index, so the final byte is left out; an empty array skips the loop and returns the
            // fixed fallback string.
            for (int i = 0; i < buff.Length; i++)
            {
                if (buff[i] == 0 || i == buff.Length - 1) // 00

                    return Encoding.ASCII.GetString(buff).Substring(0, i);

            }
            return "Bo";
        }


        /// <summary>
        /// Bone record layout: name, weight count, then (int vertex id, float weight) pairs, then
        /// the offset matrix.
        /// </summary>
        Bone ReadBone(BinaryReader reader)
        {
            string name = reader.ReadString();
            List<VertexWeight> weights = new List<VertexWeight>();


            int weightCount = reader.ReadInt32();
            for (int i = 0; i < weightCount; i++)
            {
                var weight = new VertexWeight();
                weight.VertexID = reader.ReadInt32();
                weight.Weight = reader.ReadSingle();
                weights.Add(weight);
            }

            var offsetMatrix = AssimpIOUtils.ReadMatrix(reader);
            // The constructor takes a 3x3 matrix, so the full offset matrix is assigned right
            // after to keep its translation part.
            Bone bone = new Bone(name, (Matrix3x3)offsetMatrix, weights.ToArray());
            bone.OffsetMatrix = offsetMatrix;


            return bone;
        }

        /// <summary>
        /// The color order (diffuse, emissive, specular, transparent, ambient) must match the order
        /// in which the data was written; swapping two reads would silently swap the colors.
        /// </summary>
        Assimp.Material ReadMaterial(BinaryReader reader)
        {
            Assimp.Material mat = new Assimp.Material();


            mat.Name = reader.ReadString();

            mat.ColorDiffuse = AssimpIOUtils.ReadColor(reader);
            mat.ColorEmissive = AssimpIOUtils.ReadColor(reader);
            mat.ColorSpecular = AssimpIOUtils.ReadColor(reader);
            mat.ColorTransparent = AssimpIOUtils.ReadColor(reader);
            mat.ColorAmbient = AssimpIOUtils.ReadColor(reader);

            return mat;
        }

        /// <summary>
        /// Mesh record layout: name, primitive type, material index, vertex, normal, tangent and
        /// bitangent arrays, faces, color channels, UV channels, then bones.
        /// </summary>
        Assimp.Mesh ReadMesh(Assimp.Scene scene, BinaryReader reader)
        {
            string name = reader.ReadString();
            PrimitiveType primitiveType = (PrimitiveType)reader.ReadInt32();


            Assimp.Mesh mesh = new Assimp.Mesh(name, primitiveType);

            mesh.MaterialIndex = reader.ReadInt32();

            AssimpIOUtils.ReadArray(mesh.Vertices, reader);
            AssimpIOUtils.ReadArray(mesh.Normals, reader);
            AssimpIOUtils.ReadArray(mesh.Tangents, reader);
            AssimpIOUtils.ReadArray(mesh.BiTangents, reader);


            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Assimp.Face face = new Assimp.Face();
                AssimpIOUtils.ReadArray(face.Indices, reader);
                mesh.Faces.Add(face);
            }

            count = reader.ReadInt32();
            // Channel counts are checked against the mesh's fixed channel arrays before indexing,
            // so a corrupt count throws a clear exception instead of an index error.
            if (count > mesh.VertexColorChannels.Length)
                throw new Exception("Assimp, Bad vertex color channel count");
            for (int i = 0; i < count; i++)
            {
                AssimpIOUtils.ReadArray(mesh.VertexColorChannels[i], reader);
            }

            count = reader.ReadInt32();
            if (count > mesh.TextureCoordinateChannels.Length)
                throw new Exception("Assimp, Bad texture coordinate channel count");
            for (int i = 0; i < count; i++)
                AssimpIOUtils.ReadArray(mesh.TextureCoordinateChannels[i], reader);


            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                mesh.Bones.Add(ReadBone(reader));
            }

            return mesh;

        }


        /// <summary>
        /// Node record layout: name, transform, parent name, mesh indices, child count, then the
        /// children recursively, so the tree is read depth first in the same order it was written.
        /// </summary>
        Assimp.Node ReadNode(Assimp.Node parentNode, BinaryReader reader)
        {




            string name = reader.ReadString();
            var matrix = AssimpIOUtils.ReadMatrix(reader);
            string parentName = reader.ReadString();
            // The literal "NULL" marks a node without a parent; any other parent name must equal
            // the name of the node being read as parent, otherwise the tree is rejected.
            if (parentName != "NULL" && parentNode.Name != parentName)
                throw new Exception("Assimp, Bad node tree");


            Assimp.Node n = new Assimp.Node(name, parentNode);
            n.Transform = matrix;


            AssimpIOUtils.ReadArray(n.MeshIndices, reader);


            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Assimp.Node c = ReadNode(n, reader);
                n.Children.Add(c);
            }


            return n;
        }

        /// <summary>
        /// Animation record layout: name, duration, ticks per second, then channels, each with a
        /// node name, position, rotation and scaling key arrays and pre and post behaviour values
        /// stored as ints.
        /// </summary>
        Assimp.Animation ReadAnimation(BinaryReader reader)
        {
            Assimp.Animation animation = new Assimp.Animation();

            animation.Name = reader.ReadString();
            animation.DurationInTicks = reader.ReadDouble();
            animation.TicksPerSecond = reader.ReadDouble();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                NodeAnimationChannel node = new NodeAnimationChannel();
                node.NodeName = reader.ReadString();

                AssimpIOUtils.ReadArray(node.PositionKeys, reader);
                AssimpIOUtils.ReadArray(node.RotationKeys, reader);
                AssimpIOUtils.ReadArray(node.ScalingKeys, reader);
                node.PreState = (AnimationBehaviour)reader.ReadInt32();
                node.PostState = (AnimationBehaviour)reader.ReadInt32();

                animation.NodeAnimationChannels.Add(node);
            }
            return animation;
        }
        /// <summary>
        /// Stream layout: magic, version, scene flags, node tree, meshes, materials, animations,
        /// the animated mesh's own block, and in version 2 a list of per-layer 4x4 transforms;
        /// every field is read in this fixed order.
        /// </summary>
        protected Scene LoadFromO3D(BinaryReader reader, TextDecodingMode textDecodeName, bool stopOnError)
        {
            log.Info("Import Assimp Data");

            uint magic = reader.ReadUInt32();
            if (magic != magicNumber)
                throw new Exception("File is not in '" + StorageManager.AppName + " Assimp' Format");

            uint verNum = reader.ReadUInt32();

            // The scene field is assigned here as well as returned, and ReadLayers assigns it
            // again with the return value.
            scene = new Assimp.Scene();
            // Versions 0 to 2 share the main layout; anything higher is rejected below.
            if (verNum <= 2)
            {
                scene.SceneFlags = (SceneFlags)reader.ReadInt32();

                scene.RootNode = ReadNode(null, reader);

                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    scene.Meshes.Add(ReadMesh(scene, reader));
                }

                count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    scene.Materials.Add(ReadMaterial(reader));
                }

                count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    scene.Animations.Add(ReadAnimation(reader));
                }

                ((ObjectMeshAnimated_Assimp)mesh).Load(reader);

                // Only version 2 carries transforms: a count, then 16 floats per matrix in row
                // order m00 to m33, which the stream Load assigns to layers by position.
                if (verNum == 2)
                {
                    Weldatix.Open3D.MathLib.Matrix4 matrix = new Weldatix.Open3D.MathLib.Matrix4();

                    count = reader.ReadInt32();

                    for (int i = 0; i < count; i++)
                    {
                        matrix.m00 = reader.ReadSingle();
                        matrix.m01 = reader.ReadSingle();
                        matrix.m02 = reader.ReadSingle();
                        matrix.m03 = reader.ReadSingle();
                        matrix.m10 = reader.ReadSingle();
                        matrix.m11 = reader.ReadSingle();
                        matrix.m12 = reader.ReadSingle();
                        matrix.m13 = reader.ReadSingle();
                        matrix.m20 = reader.ReadSingle();
                        matrix.m21 = reader.ReadSingle();
                        matrix.m22 = reader.ReadSingle();
                        matrix.m23 = reader.ReadSingle();
                        matrix.m30 = reader.ReadSingle();
                        matrix.m31 = reader.ReadSingle();
                        matrix.m32 = reader.ReadSingle();
                        matrix.m33 = reader.ReadSingle();

                        ((ObjectMeshAnimated_Assimp)mesh).LoadedTrx.Add(matrix);
                    }

                }
            }
            else
                throw new Exception("File is not in '" + StorageManager.AppName + " Assimp' Version Format");
            // The mesh object's animation data and transforms have already been loaded through the
            // mesh field; only the scene is returned.
            return scene;
        }
    }
}
