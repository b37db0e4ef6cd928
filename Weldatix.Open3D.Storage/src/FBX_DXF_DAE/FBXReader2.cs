/*
 * Reads FBX and DXF files through the native FBX scene API instead of a file conversion. Load
 * creates an SDK manager, opens the scene into fbxScenePtr, and calls base.Load. Both native
 * objects are freed in a finally block. LoadLayers reads fbxScenePtr, so it only works while Load
 * is running. LoadLayers walks the node tree from the root's children through the recursive
 * GetMesh. Each mesh node adds one layer to the shared layers list. Afterwards, DifferentLayerMap
 * maps each layer name to that name with its bracketed numeric suffix removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Weldatix.Open3D.Storage.Wavefront;

namespace Weldatix.Open3D.Storage.FBX_DXF_DAE
{
    public class FBXReader2 : ObjectReader
    {

        #region cpp dll

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FBX_convert([MarshalAs(UnmanagedType.LPArray)]Byte[] srcPath, [MarshalAs(UnmanagedType.LPArray)]Byte[] destPath, [MarshalAs(UnmanagedType.LPArray)]Byte[] layerMap);

        /// <summary>
        /// Scene handle that Load sets and LoadLayers reads. It is destroyed in Load's finally
        /// block, so it is not valid outside Load.
        /// </summary>
        IntPtr fbxScenePtr = IntPtr.Zero;

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FBX_fbxManager_new();
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FBX_fbxManager_destroy(IntPtr pFbxManager);

        /// <summary>
        /// Returns the scene handle and reports its status through errorCode, where 0 means it
        /// opened.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FBX_open(IntPtr pSdkManager, [MarshalAs(UnmanagedType.LPArray)]Byte[] srcPath, out Int32 errorCode);
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FBX_fbxScene_destroy(IntPtr pFbxScene);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FBX_getRootNode(IntPtr pScene);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FBX_getChildCount(IntPtr pNode);

        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FBX_getChild(IntPtr pNode, Int32 i);

        /// <summary>
        /// Returns 1 when the node holds a mesh. It writes the names into the caller's 1024-byte
        /// buffers and reports the counts that GetMesh uses to size the arrays for FBX_getMeshData.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte FBX_getMeshInfo(IntPtr pNode, [MarshalAs(UnmanagedType.LPArray)]Byte[] name, [MarshalAs(UnmanagedType.LPArray)]Byte[] materialName, out Int32 vCount, out Int32 tCount, out Int32 uvCount, out byte matPerTriangle);
        /// <summary>
        /// Fills arrays that the caller has already allocated. matMap may be null when materials
        /// are not assigned per triangle.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FBX_getMeshData(IntPtr pNode, [MarshalAs(UnmanagedType.LPArray)]double[] vertex, [MarshalAs(UnmanagedType.LPArray)]Int32[] triangles, [MarshalAs(UnmanagedType.LPArray)]double[] uv,[MarshalAs(UnmanagedType.LPArray)]Int32[] matMap);

#endregion

        public override int Version
        {
            get { return 1; }
        }

        public override ObjectFormat[] InputFormats
        {
            get
            {
                return new ObjectFormat[]{
                new ObjectFormat("FBX", ".fbx"),
                new ObjectFormat("AutoCAD DXF", ".dxf")
             };
            }
        }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get { return LoadOptionsAssemblyMode.Layers_Pure; }
        }


        private log4net.ILog log = log4net.LogManager.GetLogger("fbx");

        private Int32 ConvertToObj(String srcPath, String objPath, String layerMapPath)
        {
            //Dll de conversion

            Byte[] srcPathB = StringToByte(srcPath);
            Byte[] objPathB = StringToByte(objPath);
            Byte[] layerMTxt = StringToByte(layerMapPath);

            return FBX_convert(srcPathB, objPathB, layerMTxt);
        }

        /// <summary>
        /// Created anew by each LoadLayers call and appended to by GetMesh.
        /// </summary>
        private List<ObjectLayer> layers;
        

        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
                IntPtr lSdkManager = IntPtr.Zero;
                // Reset so that the finally block never destroys a handle left over from an
                // earlier load.
                fbxScenePtr = IntPtr.Zero;
                try
                {
                String pFilename = Path.GetFileNameWithoutExtension(filePath);
                log.Debug(filePath);
                lSdkManager = FBX_fbxManager_new();


                int errorCode;
                fbxScenePtr = FBX_open(lSdkManager, StringToByte(filePath), out errorCode);
                switch (errorCode)
                {
                    case 0: //Ok
                        break;
                    case 10: //Not Support
                        throw new Exception("Error in FBX library. File format non supported yet." + errorCode);
                    case 11://Not Supported Anymore
                        throw new Exception("Error in FBX library. File format non supported anymore." + errorCode);
                    case 13://Wrong passord
                        throw new Exception("Error in FBX library. File protected by password." + errorCode);
                    default:
                        throw new Exception("Error in FBX library. ERROR CODE = " + errorCode);
                }


                //Load mesh da qui

                return base.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
            finally
            {
                // The scene is destroyed before the manager that created it.
                if (fbxScenePtr != IntPtr.Zero)
                {
                    FBX_fbxScene_destroy(fbxScenePtr);
                }

                if (lSdkManager != IntPtr.Zero)
                {
                    FBX_fbxManager_destroy(lSdkManager);
                }
            }
        }

        /// <summary>
        /// The root node itself is never checked for a mesh, only its children and their
        /// descendants.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(System.IO.Stream reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode textDecodeName, bool stopOnError)
        {
            layers = new List<ObjectLayer>();

            //Carico le layer
            IntPtr pRootNode = FBX_getRootNode(fbxScenePtr);

            int childs = FBX_getChildCount(pRootNode);

            for (int i = 0; i < childs; i++)
            {
                IntPtr pNode = FBX_getChild(pRootNode, i);
                GetMesh(pNode);
            }
            Console.WriteLine("Total layers: " + meshCont);

            //crea la loadlayermap
            DifferentLayerMap = new Dictionary<string, string>();
            foreach (ObjectLayer o in layers)
            {
                Regex regexFbxMeshesName = new Regex(@" \[[0-9]+\]_\[[0-9]+\]");
                Regex regexFbxMeshesName2 = new Regex(@" \[[0-9]+\]");
                string diffname = "";

                if (regexFbxMeshesName.Match(o.Name).Success)
                {
                    diffname = o.Name.Replace(regexFbxMeshesName.Match(o.Name).ToString(), "");
                }

                if (diffname.Length == 0 && regexFbxMeshesName2.Match(o.Name).Success)
                {
                    diffname = o.Name.Replace(regexFbxMeshesName2.Match(o.Name).ToString(), "");
                }

                if (diffname.Length == 0)
                {
                    diffname = o.Name;
                }


                // Layers with the same name are not merged here. Both stay in layers, and only the
                // first one gets a map entry.
                if (!DifferentLayerMap.ContainsKey(o.Name))
                {
                    DifferentLayerMap.Add(o.Name, diffname);
                }
                else
                {
                    log.Error("Duplicated: " + o.Name);
                }
            }


            return layers.ToArray();
        }

        int meshCont = 0;
        /// <summary>
        /// Visits nodes depth-first, parent before children. Every node is descended into, whether
        /// or not it is a mesh.
        /// </summary>
        private void  GetMesh(IntPtr pNode)
        {
            byte[] nodeNameBuff = new byte[1024];
            byte[] materialName = new byte[1024];
            Int32 vCount;
            Int32 tCount;
            Int32 uvCount;
            byte matPerTriangle;
            byte e = FBX_getMeshInfo(pNode, nodeNameBuff,materialName, out vCount, out tCount, out uvCount, out matPerTriangle);
            if (e == 1)
            {
                meshCont++;
                Console.WriteLine(BytesToString(nodeNameBuff) + "->" + BytesToString(materialName)  +" V:" + vCount + " T: " + tCount + " UV: " + uvCount + ((matPerTriangle==1)?" MaterialMapPerTrianle":""));

                // The sizes follow from the counts: 3 doubles per vertex, 3 indices per triangle,
                // and 2 UV doubles per triangle corner. For example, vCount 4 and tCount 2 give
                // arrays of 12, 6 and 12.
                double[] v = new double[vCount * 3];
                Int32[] t = new Int32[tCount * 3];
                double[] uv = new double[tCount * 3 * 2];
                Int32[] matMap = null;
                if (matPerTriangle == 1)
                {
                    matMap = new Int32[tCount];
                }


                FBX_getMeshData(pNode, v, t, uv, matMap);


                ObjectLayer layer = new ObjectLayer();
                layer.Name = BytesToString(nodeNameBuff);
                // The doubles are narrowed to float one by one to match ObjectLayer.Vertices.
                float[] vf = new float[v.Length];
                for (int j = 0; j < v.Length; j++)
                {
                    vf[j] = (float)v[j];
                }
                layer.Vertices = vf;



                // The native triangle indices are used as they are, with no fan step and no
                // rotation.
                layer.Faces = t;

                // UVs are attached only when the mesh reports some. Otherwise the zero-filled
                // buffer is dropped.
                if (uvCount > 0)
                {
                    float[] uvf = new float[uv.Length];
                    for (int j = 0; j < uv.Length; j++)
                    {
                        uvf[j] = (float)uv[j];
                    }
                    layer.Textures = uvf;
                }
                layer.Material = new MaterialStorage();
                layer.Material.Name = BytesToString(materialName);


                layer.BuildBound();
                layers.Add(layer);
            }

            int children = FBX_getChildCount(pNode);
            for (int i = 0; i < children; i++)
            {
                IntPtr childNode = FBX_getChild(pNode, i);
                GetMesh(childNode);
            }
        }

        #region utils

        /// <summary>
        /// Same block format as FBXReader.LoadLayerMapFile: a group name line, then layer name
        /// lines, with a blank line ending the group.
        /// </summary>
        private Dictionary<string, string> LoadLayerMapFile(string layerMapPath)
        {
            using (StreamReader fi = new StreamReader(layerMapPath))
            {
                Dictionary<string, string> m = new Dictionary<string, string>();
                string line = "";
                string currName = "";
                while ((line = fi.ReadLine()) != null)
                {
                    if (currName == "")
                    {
                        currName = line;
                    }else if (line == "")
                    {
                        currName = "";
                    }else{
                        m.Add(line, currName);
                    }

                }


                return m;
            }
        }

        /// <summary>
        /// Produces a zero-terminated UTF-8 buffer for the native calls. Null becomes a single zero
        /// byte. Characters outside ASCII become multi-byte UTF-8 sequences.
        /// </summary>
        public static Byte[] StringToByte(String s)
        {
            if (s == null)
            {
                s = "";
            }

            Byte[] b = new byte[Encoding.UTF8.GetByteCount(s) + 1];
            Encoding.UTF8.GetBytes(s, 0, s.Length, b, 0);
            b[b.Length - 1] = 0;
            return b;
        }

        /// <summary>
        /// Pads with zeros up to bufferSize. The check compares character count, not encoded byte
        /// count.
        /// </summary>
        public static Byte[] StringToByte(String s, int bufferSize)
        {
            if (bufferSize < s.Length)
            {
                throw new Exception("String is longer than the buffer size");
            }

            Byte[] b = new byte[bufferSize];
            System.Text.ASCIIEncoding.ASCII.GetBytes(s, 0, s.Length, b, 0);

            return b;
        }

        /// <summary>
        /// For example, a 1024-byte name buffer starting {72,105,0,...} gives "Hi".
        /// </summary>
        public static string BytesToString(Byte[] buff)
        {
            for (int i = 0; i < buff.Length; i++)
            {
                if (buff[i] == 0 || i == buff.Length-1)
                {
                    return System.Text.ASCIIEncoding.ASCII.GetString(buff).Substring(0, i);
                }
            }
            return "Bo";
        }

        #endregion
    }
}
