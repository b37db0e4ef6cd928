/*
 * Loads 3D model files through the Assimp library and turns each imported mesh into an
 * ObjectLayer. Load fills in a default rotation and imports the file into the model field. While
 * it imports, a log stream sends Assimp messages to log4net. It then hands over to base.Load, and
 * LoadLayers reads model, so model has to be set before LoadLayers runs. If anything throws along
 * this path, loading is tried again with FBXReader on the same file. The Assimp context and log
 * stream are released in every case.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using Assimp;
using Weldatix.Open3D.Storage.FBX_DXF_DAE;

namespace Weldatix.Open3D.Storage
{
    public class AssimpReader : ObjectReader
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger("AssimpReader");

        public AssimpReader() : base() { }

        /// <summary>
        /// Scene written by Load and read by LoadLayers. LoadLayers sets it back to null once the
        /// conversion is done, so every load has to import the file again.
        /// </summary>
        Scene model;

        public override int Version
        {
            get { return 1; }
        }


        public override ObjectFormat[] InputFormats
        {
            get
            {
                //http://assimp.sourceforge.net/main_features_formats.html
                return new ObjectFormat[]{
            new ObjectFormat("Collada DAE", ".dae"),
            new ObjectFormat("3ds Max ASE", ".ase"),
            new ObjectFormat("Blender", ".blend"),     
            new ObjectFormat("Industry Foundation Classes", ".ifc2"),  
            new ObjectFormat("Stanford Polygon Library", ".ply"),           
            new ObjectFormat("Modo", ".lxo"),           
            new ObjectFormat("Stereolithography ", ".stl"),
            new ObjectFormat("AC3D", ".ac"), 
            new ObjectFormat("Milkshape 3D", ".ms3d")
             };
            }
        }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
 	        get { return LoadOptionsAssemblyMode.Layers_Pure; }
        }


        /// <summary>
        /// The order matters: rotation defaults, then import into model, then a fresh
        /// DifferentLayerMap, then base.Load.
        /// </summary>
        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options,IFormReadOptions iFormReadOptions, bool stopOnError)
        {


            // Only an undefined rotation is replaced, and the file extension decides the default.
            if (options.Rotation == LoadOptionsRotation.Undefined)
            {
                options.Rotation = GetDefaultRotation(Path.GetExtension(filePath));
            }

            
            LogStream logstream = null;
            AssimpContext importer = null;
            LoggingCallback logCallback = null;


            try
            {   
                importer = new AssimpContext();
                if (logCallback == null)
                {
                    // The level word and the one character after it are cut off before logging.
                    // For example, "Error" plus one separator is 6 characters and "Warn" or "Info"
                    // plus one is 5. Messages with no known prefix are logged whole at Info level.
                    logCallback = new Assimp.LoggingCallback( (String msg, String userData) =>{
                        if (msg.StartsWith("Error"))
                        {
                            log.Error(msg.Substring(6).Trim());
                            return;
                        }
                        else if (msg.StartsWith("Warn"))
                        {
                            log.Warn(msg.Substring(5).Trim());
                            return;
                        }
                        else if (msg.StartsWith("Info"))
                        {
                            log.Info(msg.Substring(5).Trim());
                            return;
                        }
                        else
                        {
                                log.Info(msg.Trim());
                            return;
                        }
                        } );
                }

                // The stream is attached before ImportFile so that messages produced during the
                // import reach the callback.
                logstream = new LogStream(logCallback);
                logstream.Attach();

                model = importer.ImportFile(filePath, Assimp.PostProcessPreset.TargetRealTimeMaximumQuality);

                // A new map is created before base.Load because LoadLayers adds to it without
                // creating it.
                this.DifferentLayerMap = new Dictionary<string, string>();

                return base.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
            catch (Exception ex)
            {
                // This catches any exception, including one from base.Load or LoadLayers. The
                // fallback reader's result is returned instead of rethrowing.
                log.Error(ex.ToString());
                //se non è riconosciuto il file provo con
                log.Info("Trying to use old (audodesk) importer");
                FBXReader fbxReader = new FBXReader();
                return fbxReader.Load(filePath, format, options, iFormReadOptions, stopOnError);
            }
            finally
            {
                // This runs after either return, including after the FBXReader fallback has
                // finished.
                if (importer != null)
                {
                    importer.Dispose();
                }

                if (logstream != null)
                {
                    if (logstream.IsAttached)
                    {
                        logstream.Detach();
                    }
                    logstream.Dispose();
                }
            }

        }


        /// <summary>
        /// Builds one layer per Assimp mesh. Meshes with the same name are merged into the first
        /// layer that has that name. It also records each layer name against its name with the FBX
        /// suffix removed.
        /// </summary>
        protected override ObjectLayer[] LoadLayers(System.IO.Stream reader, ObjectFormat objectFormat, bool normalizeLayerNames, TextDecodingMode textDecodeName, bool stopOnError)
        {
            List<ObjectLayer> layers = new List<ObjectLayer>();

            int numOfMeshes = 0;
            foreach (Mesh mesh in model.Meshes)
            {
                ObjectLayer layer = new ObjectLayer();

                    // The vertices are flattened as x,y,z triples, so vertex k takes slots 3k to
                    // 3k+2 before rotation.
                    float[] vertices = new float[mesh.VertexCount * 3];
                    int c = 0;
                    for (int i = 0; i < mesh.VertexCount; i++)
                    {
                        Vector3D v = mesh.Vertices[i];
                        vertices[c++] = (float)v.X;
                        vertices[c++] = (float)v.Y;
                        vertices[c++] = (float)v.Z;
                    }

                    ObjectReader.RotatePoints(vertices, this.options.Rotation);
                    layer.Vertices = vertices;
   



                //Missed support for tringle-strips... ri-costruisco l'array dei triangoli

                List<int> faces = new List<int>();

                // Each polygon is split into a fan around its first index. For example, a face
                // a,b,c,d gives (a,b,c) and (a,c,d). Faces with fewer than three indices add
                // nothing.
                for (int i = 0; i < mesh.FaceCount; i++)
                {
                    Face face = mesh.Faces[i];                                    
                    for (int j = 1; j < face.IndexCount - 1; j++)
                    {
                        faces.Add(face.Indices[0]);
                        faces.Add(face.Indices[j]);
                        faces.Add(face.Indices[j+1]);
                    }
                }
                layer.Faces = faces.ToArray();




                // Only the first UV channel is read, and only when it has entries. The coordinates
                // are stored per triangle corner, not per vertex: corner i of faces writes slots
                // 2i and 2i+1, and V is negated.
                if (mesh.TextureCoordinateChannelCount > 0 && mesh.TextureCoordinateChannels[0].Count > 0)
                {
                    float[] texCoords = new float[mesh.FaceCount * 3 * 2];
                    for (int i = 0; i < faces.Count; i++)  //utilizzo le facce come riferimento, con valori TC multipli!
                    {                                      //ridondanti!
                        int idVertex = faces[i];
                        Vector3D vtc = mesh.TextureCoordinateChannels[0][idVertex];
                        texCoords[i * 2] = vtc.X;
                        texCoords[i * 2 + 1] = -vtc.Y;
                    }
                    layer.Textures = texCoords;
                }


                // Unnamed meshes are named by their position among all meshes. The third mesh, if
                // unnamed, becomes "Default_2".
                if (mesh.Name != null && mesh.Name != "")
                {
                    layer.Name = mesh.Name;
                }
                else
                {
                    layer.Name = "Default_" + numOfMeshes;
                }

                log.Debug(layer.Name);
                //normalizzo i meshes con una procedura specifica
                Regex regexFbxMeshesName = new Regex(@" \[[0-9]+\]_\[[0-9]+\] Geometry");
                Regex regexFbxMeshesName2 = new Regex(@" \[[0-9]+\] Geometry");
                string diffname = "";

                if (regexFbxMeshesName.Match(layer.Name).Success)
                {
                    diffname = layer.Name.Replace(regexFbxMeshesName.Match(layer.Name).ToString(), "");
                }

                if (diffname.Length == 0 && regexFbxMeshesName2.Match(layer.Name).Success)
                {
                    diffname = layer.Name.Replace(regexFbxMeshesName2.Match(layer.Name).ToString(), "");
                }

                if (diffname.Length == 0)
                {
                    diffname = layer.Name;
                }


                // Keys are full layer names. For a repeated name, the first mapping is kept and an
                // error is logged, while the mesh itself is still merged below.
                if (!DifferentLayerMap.ContainsKey(layer.Name))
                {
                    DifferentLayerMap.Add(layer.Name, diffname);
                }
                else
                {
                    log.Error("Duplicated: " + layer.Name);
                }


                string materialName;
                // The material name is used only when the index is in range and the material has a
                // name. Otherwise the layer name is used.
                if (mesh.MaterialIndex >= 0 && model.MaterialCount >= mesh.MaterialIndex+1 && model.Materials[mesh.MaterialIndex].HasName)
                {
                    materialName = model.Materials[mesh.MaterialIndex].Name;
                }else{
                    materialName = layer.Name;
                }


                //Grouping meshes by name
                int findLayer = -1;
                // This is a linear search by name, so it takes quadratic time in the number of
                // meshes.
                for (int j = 0;j<layers.Count;j++)
                {
                    if(layers[j].Name == layer.Name){
                        findLayer = j;
                        break;
                    }
                }

                // Material and bounds are set only on the first layer that has a name. Later
                // meshes with that name go through Add.
                if (findLayer != -1)
                {
                    layers[findLayer].Add(layer);
                }
                else
                {
                    layer.Material = new MaterialStorage();
                    layer.Material.Name = materialName;
                    layer.BuildBound();
                    layers.Add(layer);
                }
                numOfMeshes++;
            }

            //Libero la memria dei vertexbuffer di assimp mano a mano
            model = null;

            // When every layer maps to its own name, the map is dropped and DifferentLayerMap is
            // left null for later readers.
            if (DifferentLayerMap.All(kv => kv.Key == kv.Value))
            {
                //Tutti i livelli sono disinct named, non è necessario portarsi alcuna mappa delle differenze di nome 
                DifferentLayerMap = null;
            }


            return layers.ToArray();
        }

    }
}
