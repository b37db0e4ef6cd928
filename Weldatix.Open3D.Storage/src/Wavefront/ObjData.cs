/*
 * Reads Wavefront MTL material libraries, keeping each material's name and diffuse texture path
 * and ignoring all other statements; ConvertRelativeToAbsolutePath then resolves those paths
 * against a base directory.
 */
namespace Weldatix.Open3D.Storage.Wavefront
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ObjMaterial
    {
        public string Name { get; private set; }
        public string TexturePath { get; set; }

        public ObjMaterial(string name)
        {
            this.Name = name;
        }
    }

    public class MtlReader
    {
        private List<ObjMaterial> materialList = new List<ObjMaterial>();
        /// <summary>
        /// Returns the live list; each Read call appends to it.
        /// </summary>
        public List<ObjMaterial> MaterialList { get => materialList; }

        /// <summary>
        /// Set only by Read(string), so ConvertRelativeToAbsolutePath can default to that file's
        /// directory.
        /// </summary>
        private string filePath = null;

        public MtlReader()
        {
        }

        public void Read(string filePath)
        {
            this.filePath = filePath;
            using (Stream stream = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Read(stream);
            }
        }

        public void Read(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);

            string line = sr.ReadLine();
            ObjMaterial currentMaterial = null;
            // Reads line by line: newmtl starts a material and map_Kd sets the texture of the most
            // recent one. A map_Kd line before any newmtl finds no current material and throws.
            while (line != null)
            {
                line = line.Trim();
                if (line.StartsWith("#"))
                {
                    // It is a comment; ignore.
                }
                else if (line.StartsWith("newmtl"))
                {
                    line = line.Replace("newmtl", "");
                    line = line.Trim();
                    currentMaterial = new ObjMaterial(line);
                    MaterialList.Add(currentMaterial);
                }
                else if(line.StartsWith("map_Kd"))
                {
                    line = line.Replace("map_Kd", "");
                    line = line.Trim();
                    currentMaterial.TexturePath = line;
                }

                line = sr.ReadLine();
            }
        }

        public void ConvertRelativeToAbsolutePath(string baseDir = null)
        {
            if (baseDir == null)
            {
                if(filePath == null)
                    throw new Exception("Please pass baseDir or use Read(string filePath) method");
                baseDir = Path.GetDirectoryName(filePath);
            }

            foreach (ObjMaterial material in materialList)
            {
                try
                {
                    // Path.Combine returns the texture path unchanged when it is already rooted. A
                    // material without map_Kd has a null path, which makes Combine throw; that
                    // failure is logged with the material name and the path is left as it was.
                    material.TexturePath = Path.Combine(baseDir, material.TexturePath);
                }
                catch (Exception)
                {
                    LogManager.GetLogger("mtl reader").Error(material.Name);
                }

            }
        }
    }
}
