/*
 * Imports Ogre meshes, and FBX files that a native library first converts to Ogre, as an animated
 * ObjectMesh whose layers come from Ogre submeshes. A first load parses the Ogre mesh through
 * Axiom and turns each submesh into an ObjectLayer that keeps only the vertices it uses. It then
 * saves the result as import.o3d beside the source and reopens that file. In o3d mode, the stored
 * Ogre data and per-layer transforms are read back instead. The fields o3dMode, mesh,
 * animatedMesh, ogreMesh, unityScaleFactor and DifferentLayerMap carry state between Load,
 * LoadLayers, ReadLayers and SetMat. The path-based Load resets o3dMode, which picks the branch
 * that the stream-based Load and LoadLayers take.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Axiom.Core;
using Axiom.Graphics;
using log4net;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage.FBX_DXF_DAE;
using Weldatix.Open3D.Storage.O3D;

namespace Weldatix.Open3D.Storage.Ogre
{
    public class OgreReader : O3dReader
    {
        /// <summary>
        /// Native converter from an FBX file to Ogre files in tmpPath, logging to logFile. Load
        /// uses the returned float as the unit scale and treats -1 as not an animated mesh.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern float FBX_fbxToOgre(
    [MarshalAs(UnmanagedType.LPArray)] byte[] fbxfilename,
    [MarshalAs(UnmanagedType.LPArray)] byte[] tmpPath, [MarshalAs(UnmanagedType.LPArray)] byte[] logFile, int unitScale);

        public override int Version { get { return base.Version; } }

        public override ObjectFormat[] InputFormats { get { return new ObjectFormat[] { new ObjectFormat("Ogre Mesh", ".mesh"), new ObjectFormat("Ogre Skeleton", ".skeleton") }; } }
        /// <summary>
        /// Ogre meshes for the current load, set by LoadLayers either from the registry or from the
        /// mesh loaded from o3d.
        /// </summary>
        private Mesh[] ogreMesh = null;

        /// <summary>
        /// Selects the UV remapping in LoadDataCut; 0 keeps u and v as read.
        /// </summary>
        private int opition = 0;

        public override LoadOptionsAssemblyMode DefaultAssemblyMode {
            get { return LoadOptionsAssemblyMode.Layers_Renamed; }
        }

        protected ObjectMesh mesh = null;

        /// <summary>
        /// Scale applied to every vertex position in LoadDataCut. It stays 1 unless the FBX
        /// converter or a loaded o3d mesh supplies one.
        /// </summary>
        protected float unityScaleFactor = 1f;

        public OgreReader() { }

        /// <summary>
        /// Fills a layer with only the vertices its indices reference, renumbered in order of first
        /// use. Positions are multiplied by scale and then by animatedMesh.localToWorld, so
        /// animatedMesh must be set first; normals are copied as stored. For indices [5,2,5,7],
        /// vertices 5, 2 and 7 become 0, 1 and 2, and the faces become [0,1,0,2].
        /// </summary>
        public void LoadDataCut(VertexData vertexData, IndexData indexData, ObjectLayer layer, int layerIdx, float scale)
        {
            Matrix4 mat = animatedMesh.localToWorld;
            Matrix4 matI = animatedMesh.localToWorldN;

            VertexDeclaration decl = vertexData.vertexDeclaration;
            VertexElement eleVertex = decl.FindElementBySemantic(VertexElementSemantic.Position);
            VertexElement eleNormals = decl.FindElementBySemantic(VertexElementSemantic.Normal);
            VertexElement eleUV = decl.FindElementBySemantic(VertexElementSemantic.TexCoords, 0);

            int vbufIdx = eleVertex.Source;
            int vertexSize = vertexData.vertexDeclaration.GetVertexSize(0);
            int vertexCount = vertexData.vertexCount;
            HardwareVertexBuffer vbuf = vertexData.vertexBufferBinding.GetBuffer(vbufIdx);
            HardwareIndexBuffer ibuf = indexData.indexBuffer;
            bool ibufType = ibuf.Type == IndexType.Size32;
            int ibufCount = indexData.indexCount;
            int[] indexs = new int[ibufCount];

            List<float> vertexs = new List<float>();
            List<float> normals = new List<float>();
            List<float> turexels = new List<float>();
            Dictionary<int, int> realIndexVertexDictionary = new Dictionary<int, int>();

            int[] indexBuffer = new int[ibufCount];
            bool isInt32 = ibuf.Type == IndexType.Size32;
            // Indices are copied out while the buffer is locked, with 16-bit entries widened to
            // int, so the buffer can be unlocked before vertex reading starts.
            IntPtr buf = ibuf.Lock(BufferLocking.ReadOnly);
            realIndexVertexDictionary.Clear();
            if (isInt32)
            {
                unsafe
                {
                    int* p = (int*)buf.ToPointer();
                    for (int i = 0; i < ibufCount; i++)
                    {
                        indexBuffer[i] = *(p++);
                    }
                }
            }
            else
            {
                unsafe
                {
                    ushort* p = (ushort*)buf.ToPointer();
                    for (int i = 0; i < ibufCount; i++)
                    {
                        indexBuffer[i] = *(p++);
                    }
                }
            }
            ibuf.Unlock();

            // The pointer reads below do no bounds checks, so every index must address an existing
            // vertex; a single bad index aborts the whole layer.
            for (int i = 0; i < ibufCount; i++)
            {
                if (indexBuffer[i] < 0 || indexBuffer[i] >= vertexCount)
                    throw new InvalidDataException("Index " + indexBuffer[i] + " is outside the vertex range (" + vertexCount + " vertices)");
            }

            Vector3 v3 = new Vector3();
            unsafe
            {
                float* vp;
                HardwareVertexBuffer vbufNormals = null;
                HardwareVertexBuffer vbufTexels = null;
                IntPtr ptr = vbuf.Lock(BufferLocking.ReadOnly);
                byte* vertex = (byte*)ptr.ToPointer();
                byte* normal = (byte*)0;
                byte* texel = (byte*)0;
                // Normals and UVs may sit in the same hardware buffer as the positions or as each
                // other. A buffer that is already locked is reused rather than locked twice, and a
                // zero pointer marks an absent element.
                if (eleNormals != null)
                {
                    vbufNormals = vertexData.vertexBufferBinding.GetBuffer(eleNormals.Source);
                    if (vbufNormals == vbuf)
                        normal = vertex;
                    else
                    {
                        ptr = vbufNormals.Lock(BufferLocking.ReadOnly);
                        normal = (byte*)ptr.ToPointer();
                    }
                }
                if (eleUV != null)
                {
                    vbufTexels = vertexData.vertexBufferBinding.GetBuffer(eleUV.Source);
                    if (vbufTexels == vbuf)
                        texel = vertex;
                    else if (vbufTexels == vbufNormals)
                        texel = normal;
                    else
                    {
                        ptr = vbufTexels.Lock(BufferLocking.ReadOnly);
                        texel = (byte*)ptr.ToPointer();
                    }
                }


                for (int i = 0; i < ibufCount; i++)
                {
                    int tmpIdx = indexBuffer[i];

                    // Each source vertex is emitted once; its new index is the number of vertices
                    // already emitted.
                    if (realIndexVertexDictionary.ContainsKey(tmpIdx))
                    {
                        continue;
                    }
                    realIndexVertexDictionary.Add(tmpIdx, vertexs.Count / 3);

                    //获取顶点坐标
                    vp = (float*)(vertex + vbuf.VertexSize * tmpIdx + eleVertex.Offset);
                    // The address is the buffer start plus stride times index plus the element
                    // offset. Scaling happens before the matrix, so scale does not change the
                    // matrix's translation.
                    v3.x = scale * *vp++;
                    v3.y = scale * *vp++;
                    v3.z = scale * *vp++;
                    v3 = mat * v3;
                    vertexs.Add(v3.x);
                    vertexs.Add(v3.y);
                    vertexs.Add(v3.z);

                    if (normal != (byte*)0)
                    {
                        vp = (float*)(normal + vbufNormals.VertexSize * tmpIdx + eleNormals.Offset);
                        //获取法线

                        normals.Add(*vp++); normals.Add(*vp++); normals.Add(*vp++);
                    }

                    if (texel != (byte*)0)
                    {
                        vp = (float*)(texel + vbufTexels.VertexSize * tmpIdx + eleUV.Offset);
                        //获取纹理UV

                        // texture coords
                        float u = *vp++;
                        float v = *vp++;
                        // Swaps or flips the UV pair. For (0.25, 0.75), case 2 gives (0.25, 0.25)
                        // and case 6 gives (0.25, 0.75). Case 7 writes zeros, and any other value
                        // adds no UV for the vertex.
                        switch (opition)
                        {
                            case 0:
                                turexels.Add(u);
                                turexels.Add(v);
                                break;
                            case 1:
                                turexels.Add(v);
                                turexels.Add(u);
                                break;
                            case 2:
                                turexels.Add(u);
                                turexels.Add(1f - v);
                                break;
                            case 3:
                                turexels.Add(1f - u);
                                turexels.Add(v);
                                break;
                            case 4:
                                turexels.Add(1f - v);
                                turexels.Add(u);
                                break;
                            case 5:
                                turexels.Add(v);
                                turexels.Add(1f - u);
                                break;
                            case 6:
                                turexels.Add(1f - v);
                                turexels.Add(1f - u);
                                break;
                            case 7:
                                turexels.Add(0);
                                turexels.Add(0);
                                break;
                        }
                    }

                }

                for (int i = 0; i < ibufCount; i++)
                {
                    // Second pass: every original index is remapped through the dictionary filled
                    // above.
                    indexs[i] = realIndexVertexDictionary[indexBuffer[i]];
                }

                // Unlocks mirror the locks: the normal and texel buffers are released only when
                // they were locked on their own.
                vbuf.Unlock();
                layer.Faces = indexs;
                layer.Vertices = vertexs.ToArray();

                if (normal != (byte*)0)
                {
                    layer.normals = normals.ToArray();
                    if (vbufNormals != vbuf)
                        vbufNormals.Unlock();
                }
                else
                {
                    layer.Normals = null;
                }
                if (texel != (byte*)0)
                {
                    // UVs collected per vertex are expanded to the per-triangle layout using the
                    // remapped faces.
                    layer.Textures = GeomUtils.ConvertUVToPerTriangles(turexels.ToArray(), layer.faces);
                    if (vbufTexels != vbuf && vbufTexels != vbufNormals)
                        vbufTexels.Unlock();
                }
                else
                {
                    layer.Textures = null;

                }
            }

        }

        /// <summary>
        /// Layer data comes from LoadFromO3D_Ogre, which fills the current mesh, not the layers
        /// list; DifferentLayerMap is then reset to empty.
        /// </summary>
        protected override void ReadLayers(ObjectMesh mesh, ArrayList layers, BinaryReader reader, bool normalizeLayerNames, bool stopOnError)
        {
            LoadFromO3D_Ogre(reader, textDecodingMode, stopOnError);
            DifferentLayerMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Static, so every reader instance shares it.
        /// </summary>
        static MeshRegistry meshRegistry = new MeshRegistry();

        bool o3dMode;
        string filePath;
        string meshName;
        ObjectMeshAnimated_Ogre animatedMesh;
        public override ObjectMesh Load(string filePath, Stream reader, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            if (!o3dMode)
            {
                this.filePath = filePath;
                meshName = filePath;

                this.options = options;

                // animatedMesh must exist before LoadLayers, because LoadDataCut reads its
                // localToWorld.
                animatedMesh = new ObjectMeshAnimated_Ogre();

                Axiom.AxiomManager.Initialize("axiom.log");
                Axiom.AxiomManager.Begin();

                ObjectLayer[] layers = LoadLayers(animatedMesh, reader, format, options, stopOnError);

                // The layer-name map that SetMat filled during LoadLayers is handed to the mesh.
                if (differentLayerMap != null)
                    animatedMesh.DifferentLayerMap = differentLayerMap;
                foreach (var item in layers)
                    animatedMesh.Layers.Add(item);
                animatedMesh.Version = Version;
                animatedMesh.Normalize();
                animatedMesh.Initialize(ogreMesh, unityScaleFactor);

                // The i-th renderable is bound to the i-th layer, which relies on both following
                // the same order.
                for (int i = 0; i < layers.Length; i++)
                {
                    ((ObjectMeshRenderable)animatedMesh.GetRenderable(i)).layer = layers[i];
                }

                mesh = animatedMesh;

                Axiom.AxiomManager.End();

                // Output goes to import.o3d in the source file's directory. Only the local
                // filePath changes; this.filePath keeps the source path.
                filePath = Path.Combine(new FileInfo(filePath).Directory.FullName, "import.o3d");

                StorageManager.Singleton.Save(mesh, filePath);

                // Switching to o3d mode and Layers_Pure before reopening means that a reopen
                // coming back through this reader takes the else branch. It then returns the mesh
                // without InteractivePostProcess.
                o3dMode = true;
                //display mode ...
                options.AssemblyMode = LoadOptionsAssemblyMode.Layers_Pure;
                return StorageManager.Singleton.Open(filePath, options, 1);
            }
            else
            {
                this.options = options;
                ObjectMeshAnimated_Ogre meshAnimed;
                // The new mesh goes into both mesh and animatedMesh first. LoadLayers in o3d mode
                // reads ogreMeshList and UnityScaleFactor from mesh, and LoadDataCut uses
                // animatedMesh's matrix.
                mesh = meshAnimed = new ObjectMeshAnimated_Ogre();
                animatedMesh = meshAnimed;

                ObjectLayer[] layers = LoadLayers(animatedMesh, reader, format, options, stopOnError);
                if (differentLayerMap != null)
                    meshAnimed.DifferentLayerMap = differentLayerMap;
                for (int i = 0; i < layers.Length; i++)
                {
                    ((ObjectMeshRenderable)animatedMesh.GetRenderable(i)).layer = layers[i];
                }
                int idx = 0;
                foreach (var item in layers)
                {
                    meshAnimed.Layers.Add(item);
                    // Stored transforms are assigned to layers in order, so when any exist there
                    // must be at least as many as there are layers.
                    if (meshAnimed.LoadedTrx.Count > 0)
                        item.Transform = meshAnimed.LoadedTrx[idx++];
                }



                meshAnimed.Version = Version;
                meshAnimed.Normalize();


                if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
                    return meshAnimed;
                else
                    return InteractivePostProcess(filePath, options, iFormReadOptions, meshAnimed);
            }

        }

        static ILog log = LogManager.GetLogger("OgreReader");
        /// <summary>
        /// Resets o3dMode on every call. A .o3d path, in any letter case, switches it on and loads
        /// directly.
        /// </summary>
        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            o3dMode = false;
            if (filePath.ToLower().EndsWith(".o3d"))
            {
                o3dMode = true;
                return base.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
            else
            {
                if (filePath.ToLower().EndsWith(".fbx"))
                {
                    // FBX input is converted into a new GUID-named folder under TmpPath, and the
                    // first .mesh file returned there replaces the path. If none is produced, the
                    // .fbx path is kept.
                    string name = Guid.NewGuid().ToString();
                    string outPath = Path.Combine(StorageManager.TmpPath, name);
                    try
                    {
                        Directory.CreateDirectory(outPath);
                        float unitScale = FBX_fbxToOgre(FBXReader2.StringToByte(filePath), FBXReader2.StringToByte(outPath), FBXReader2.StringToByte(outPath + "/import.log"), 0);
                        // A return of -1 from the converter ends the load with null, and so does
                        // any exception.
                        if (unitScale == -1)
                        {
                            log.Debug("Not a animated mesh");
                            return null;
                        }
                        FileInfo[] files = new DirectoryInfo(outPath).GetFiles("*.mesh");
                        if (files.Length > 0)
                        {
                            filePath = files[0].FullName;
                        }
                        // The converter's return value becomes the position scale that LoadDataCut
                        // uses.
                        unityScaleFactor = unitScale;
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                        return null;
                    }

                }
                // The default rotation is chosen for the final path (the .mesh after conversion),
                // and only when the caller left it undefined.
                if (options.Rotation == LoadOptionsRotation.Undefined)
                    options.Rotation = GetDefaultRotation(filePath);
                // A fresh map for each load, so SetMat's duplicate check starts empty.
                DifferentLayerMap = new Dictionary<string, string>();
                return base.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
        }


        /// <summary>
        /// Header value that LoadFromO3D_Ogre requires at the start of stored Ogre data;
        /// versionNumber is the highest version it accepts.
        /// </summary>
        const uint magicNumber = 39320;
        const uint versionNumber = 3;
        TextDecodingMode textDecodingMode;




        /// <summary>
        /// Names the layer after the submesh material, or "Default_" plus meshId when the material
        /// name is empty. meshId counts every call, so default names are numbered across all
        /// meshes. DifferentLayerMap maps the name to itself with any " [n]_[m] Geometry" or " [n]
        /// Geometry" part removed, so "Body [2]_[3] Geometry" maps to "Body". A layer whose name
        /// already exists in layers is merged into that layer. Otherwise it gets a grey material
        /// named after it and its bounds, and is appended.
        /// </summary>
        void SetMat(List<ObjectLayer> layers, ObjectLayer layer, SubMesh m, ref int meshId)
        {
            m.Name = m.MaterialName;
            if (m.Name != null && m.Name != "")
                layer.Name = m.Name;
            else
                layer.Name = "Default_" + meshId;

            log.Debug(layer.Name);
            Regex doubleIndexRegex = new Regex(" \\[[0-9]+\\]_\\[[0-9]+\\] Geometry");
            Regex singleIndexRegex = new Regex(" \\[[0-9]+\\] Geometry");
            string pureName = "";
            if (doubleIndexRegex.Match(layer.Name).Success)
                pureName = layer.Name.Replace(doubleIndexRegex.Match(layer.Name).ToString(), "");
            if (pureName.Length == 0 && singleIndexRegex.Match(layer.Name).Success)
                pureName = layer.Name.Replace(singleIndexRegex.Match(layer.Name).ToString(), "");
            if (pureName.Length == 0)
                pureName = layer.Name;
            // A repeated name is logged and keeps its first mapping; this is also the case in
            // which the layer is merged below.
            if (!DifferentLayerMap.ContainsKey(layer.Name))
                DifferentLayerMap.Add(layer.Name, pureName);
            else
                log.Error("Duplicated: " + layer.Name);
            string characterName = layer.Name;
            int characterId = -1;
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].Name == layer.Name)
                {
                    characterId = i;
                    break;
                }
            }
            if (characterId != -1)
            {
                layers[characterId].Add(layer);
            }
            else
            {
                layer.Material = new MaterialStorage();
                layer.Material.Name = characterName;
                layer.Material.DiffuseColor = new RGBColor(0.6f, 0.6f, 0.6f);
                layer.Material.AmbientColor = new RGBColor(0.6f, 0.6f, 0.6f);
                layer.BuildBound();
                layers.Add(layer);
            }
            meshId++;
        }

        /// <summary>
        /// In o3d mode, runs the base load into mesh, takes the Ogre meshes and scale from it, and
        /// builds transforms at time 0 with zero offset, identity rotation and unit scale.
        /// Otherwise, it gets the Ogre meshes from the shared registry by path. In both modes, each
        /// submesh becomes one layer, and SetMat merges layers that share a name.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(ObjectMesh pmesh, Stream reader, ObjectFormat objectFormat, ReadOptions readOptions, bool stopOnError)
        {
            if (o3dMode)
            {
                Axiom.AxiomManager.Initialize("axiom.log");
                Axiom.AxiomManager.Begin();
                // ReadLayers passes this field to LoadFromO3D_Ogre, so it is set before the base
                // load.
                textDecodingMode = readOptions.Encoding;
                base.LoadLayers(mesh, reader, objectFormat, readOptions, stopOnError);

                ogreMesh = (mesh as ObjectMeshAnimated_Ogre).ogreMeshList;
                unityScaleFactor = (mesh as ObjectMeshAnimated_Ogre).UnityScaleFactor;
                (mesh as ObjectMeshAnimated_Ogre).BuildTrx(0, Vector3.Zero, Quaternion.Identity, Vector3.UnitScale, true);
            }
            else
            {
                ogreMesh = meshRegistry.GetMesh(filePath, reader);
            }

            // Closes the Axiom session in both modes; outside o3d mode, the session was opened by
            // Load.
            Axiom.AxiomManager.End();


            List<ObjectLayer> ret = new List<ObjectLayer>();


            int meshId = 0;
            foreach (var mesh1 in ogreMesh)
            {
                // Submeshes use the mesh's shared vertex data when present, else their own. Each
                // still has its own index data, so LoadDataCut keeps only the shared vertices that
                // submesh references.
                if (mesh1.SharedVertexData != null)
                {
                    for (int i = 0; i < mesh1.SubMeshCount; i++)
                    {
                        ObjectLayer layer = new ObjectLayer();
                        LoadDataCut(mesh1.SharedVertexData, mesh1.GetSubMesh(i).indexData, layer, i, unityScaleFactor);

                        SetMat(ret, layer, mesh1.GetSubMesh(i), ref meshId);
                    }
                }
                else
                {
                    for (int i = 0; i < mesh1.SubMeshCount; i++)
                    {
                        ObjectLayer layer = new ObjectLayer();
                        LoadDataCut(mesh1.GetSubMesh(i).vertexData, mesh1.GetSubMesh(i).indexData, layer, i, unityScaleFactor);
                        SetMat(ret, layer, mesh1.GetSubMesh(i), ref meshId);
                    }
                }

            }
            return ret.ToArray();
        }

        protected void LoadFromO3D_Ogre(BinaryReader reader, TextDecodingMode textDecodeName, bool stopOnError)
        {

            log.Info("Import Ogre Data");
            // The header is three uint32 values: magic, version and an id. Versions up to
            // versionNumber are accepted; anything else throws.
            uint magic = reader.ReadUInt32();
            if (magic != magicNumber)
                throw new Exception("File is not in '" + StorageManager.AppName + " Ogre' Format");
            uint ogreVersion = reader.ReadUInt32();
            uint Id = reader.ReadUInt32();
            if (ogreVersion <= versionNumber)
            {
                ((ObjectMeshAnimated_Ogre)mesh).Load(reader);
                // After the mesh reads its own payload, a count of transforms follows, each stored
                // as 16 floats row by row. They are added to LoadedTrx, and Load assigns them to
                // layers in order.
                Matrix4 tmpMat = new Matrix4();
                int MatCount = reader.ReadInt32();
                for (int i = 0; i < MatCount; i++)
                {
                    tmpMat.m00 = reader.ReadSingle();
                    tmpMat.m01 = reader.ReadSingle();
                    tmpMat.m02 = reader.ReadSingle();
                    tmpMat.m03 = reader.ReadSingle();

                    tmpMat.m10 = reader.ReadSingle();
                    tmpMat.m11 = reader.ReadSingle();
                    tmpMat.m12 = reader.ReadSingle();
                    tmpMat.m13 = reader.ReadSingle();

                    tmpMat.m20 = reader.ReadSingle();
                    tmpMat.m21 = reader.ReadSingle();
                    tmpMat.m22 = reader.ReadSingle();
                    tmpMat.m23 = reader.ReadSingle();

                    tmpMat.m30 = reader.ReadSingle();
                    tmpMat.m31 = reader.ReadSingle();
                    tmpMat.m32 = reader.ReadSingle();
                    tmpMat.m33 = reader.ReadSingle();

                    ((ObjectMeshAnimated_Ogre)mesh).LoadedTrx.Add(tmpMat);
                }


            }
            else
                throw new Exception("File is not in '" + StorageManager.AppName + " Assimp' Version Format");
        }
    }
}
