/*
 * Loads FBX and DXF files, and serves as the fallback for AssimpReader. A native library converts
 * the source into a temporary OBJ file and an optional layer map file, and ObjReader then reads
 * that OBJ. The temporary folder is recreated on each call and removed after a successful read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Weldatix.Open3D.Storage.Wavefront;

namespace Weldatix.Open3D.Storage.FBX_DXF_DAE
{

    public class FBXReader : ObjectReader
    {

        /// <summary>
        /// Takes zero-terminated UTF-8 paths made by StringToByte and returns an error code, where
        /// 0 means success.
        /// </summary>
        [DllImport("Weldatix.Open3D.Storage.FBX.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FBX_convert([MarshalAs(UnmanagedType.LPArray)] Byte[] srcPath, [MarshalAs(UnmanagedType.LPArray)] Byte[] destPath, [MarshalAs(UnmanagedType.LPArray)] Byte[] layerMap);

        //http://msdn.microsoft.com/en-us/library/ms229559.aspx for char[]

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

        Int32 ConvertToObj(String srcPath, String objPath, String layerMapPath)
        {
            //Dll de conversion

            Byte[] srcPathB = StringToByte(srcPath);
            Byte[] objPathB = StringToByte(objPath);           
            Byte[] layerMTxt = StringToByte(layerMapPath);

            return FBX_convert(srcPathB, objPathB, layerMTxt);
        }
     
        /// <summary>
        /// If a conversion error occurs, an exception is thrown and the temporary folder stays
        /// until the next call deletes it.
        /// </summary>
        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool  stopOnError)
        {

                String pFilename = Path.GetFileNameWithoutExtension(filePath);


                // All calls share one fixed folder under StorageManager.TmpPath, and the output
                // files are named after the source file without its extension.
                String tmpPath = Path.Combine(StorageManager.TmpPath, "fbxImporter");
                String objPath = Path.Combine(tmpPath, pFilename + ".obj");

                String layerMapPath = Path.Combine(tmpPath, pFilename + ".layerMap");


                // The folder is wiped first so that a previous run's OBJ or layer map is never
                // read as this run's output.
                if (Directory.Exists(tmpPath))
                {
                    Directory.Delete(tmpPath, true);
                }
                Directory.CreateDirectory(tmpPath);

                if (File.Exists(layerMapPath))
                {
                    File.Delete(layerMapPath);
                }
  
                log4net.ILog log = log4net.LogManager.GetLogger("fbx");
                log.Debug(filePath);
                log.Debug(objPath);


                int errorCode = ConvertToObj(filePath, objPath, layerMapPath);
                // A return code of 0 still counts as a failure when the OBJ file was not written.
                if (errorCode == 0 && !File.Exists(objPath))
                {
                    throw new Exception("Error importing FBX. Output file not exists");
                }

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

                //Use OBJ importer
                ObjReader objr = new ObjReader();

                // A .dae file can arrive here through AssimpReader's fallback, and it is read with
                // inverted axes.
                if (Path.GetExtension(filePath).ToLower() == ".dae")
                {
                    objr.InvertAxes = true;
                }

                objr.ForceObjectMode = true;

                // The layer map is optional. When the native step wrote one, ObjReader receives it
                // as DifferentLayerMap.
                if (File.Exists(layerMapPath))
                {
                    objr.DifferentLayerMap = LoadLayerMapFile(layerMapPath);
                }

                ObjectMesh objMesh = objr.Load(objPath, format, options, iFormReadOptions, stopOnError);

                if (Directory.Exists(tmpPath))
                {
                    Directory.Delete(tmpPath, true);
                }

                return objMesh;



        }

        #region utils

        /// <summary>
        /// Reads blocks separated by blank lines. In each block, the first line is the group name
        /// and every later line is a layer name mapped to it. For example, "Chair", "Chair [1]",
        /// "Chair [2]", "" gives {"Chair [1]":"Chair", "Chair [2]":"Chair"}. A repeated layer line
        /// makes Dictionary.Add throw.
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
                    }
                    else if (line == "")
                    {
                        currName = "";
                    }
                    else
                    {
                        m.Add(line, currName);
                    }

                }


                return m;
            }
        }

        /// <summary>
        /// Null becomes a single zero byte. "é" becomes its two UTF-8 bytes followed by 0, so the
        /// length is the byte count plus 1, not the character count plus 1.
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
        /// Encodes ASCII into a zero-padded buffer of fixed size. The length check counts
        /// characters. When the string exactly fills the buffer, no zero terminator is left, and
        /// characters outside ASCII are encoded as '?'.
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
        /// Stops at the first zero byte. If there is none, the whole buffer is returned.
        /// </summary>
        public static string BytesToString(Byte[] buff)
        {
            // For example, {65,66,0,67} gives "AB".
            for (int i = 0; i < buff.Length; i++)
            {
                if (buff[i] == 0)
                {
                    return System.Text.ASCIIEncoding.ASCII.GetString(buff).Substring(0, i);
                }
            }
            return System.Text.ASCIIEncoding.ASCII.GetString(buff);
        }

        #endregion
    }
}
