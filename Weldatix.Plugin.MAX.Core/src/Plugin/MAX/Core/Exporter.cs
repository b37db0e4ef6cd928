/*
 * Keeps the exporter's settings in a lazily created singleton and runs a full export. Construction
 * reads up to three lines from a per-user ini file (output folder, layer-by-node flag and UV
 * mode), and Save writes them back in the same order. Export clears the previous mesh and layer
 * map and has ExExporter walk the scene. MeshBuilder then fills a new ObjectMesh per node or per
 * material, which is written as an .o3d file under the output folder's tmp subfolder and handed to
 * SynolinAutoImport. Failures are logged through MAXLog and are not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Max;
using Weldatix.Open3D.Storage;
using log4net;
using System.IO;

namespace Weldatix.Plugin.MAX.Core
{
    public class Exporter
    {

        #region Private Member

        /// <summary>
        /// Replaced with a new ObjectMesh at the start of every export and exposed through Mesh.
        /// </summary>
        private ObjectMesh mesh = null;
        private static ILog log = log4net.LogManager.GetLogger("Exporter");
        private List<TriMesh> meshList = new List<TriMesh>();
        /// <summary>
        /// Cleared on each export and passed to MeshBuilder.BuildByMat when layers follow
        /// materials.
        /// </summary>
        private Dictionary<string, ObjectLayer> layerMap = new Dictionary<string, ObjectLayer>();

        #endregion

        #region Public Members
        /// <summary>
        /// For example, SynolinPath C:\S with FileName box gives C:\S\box.o3d.
        /// </summary>
        public string ExportPath
        {
            get
            {
                return SynolinPath + "\\" + FileName + ".o3d";
            }
          
        }

        public string ConfigPath
        {

            get
            {
                string strUserPath;

				strUserPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
                if (Environment.OSVersion.Version.Major >= 6) strUserPath = Directory.GetParent(strUserPath).ToString();

                GlobalInterface.Instance.COREInterface13.PushPrompt(strUserPath);

                if (strUserPath.EndsWith("\\"))
                    strUserPath.Substring(0, strUserPath.Length - 1);

                strUserPath += "\\Autodesk";


                try
                {
                    if (!Directory.Exists(strUserPath))
                        Directory.CreateDirectory(strUserPath);


                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    strUserPath = AppDomain.CurrentDomain.BaseDirectory;

                    if (strUserPath.EndsWith("\\"))
                        strUserPath.Substring(0, strUserPath.Length - 1);
                }

                strUserPath += "\\" + Constants.programName + "_3dsmax.ini";

                log.Info("UserPath: " + strUserPath);

                return strUserPath;
            }
        }

        /// <summary>
        /// Created on first read; the constructor then loads the config once, and the same instance
        /// is returned afterwards.
        /// </summary>
        public static Exporter Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Exporter();
                return _instance;
            }
        }
        
        public ObjectMesh Mesh
        {
            get
            {
                return mesh;
            }
        }
        public string SynolinPath = "";
        public string FileName = "";
        public bool LayerByNode = false;
        /// <summary>
        /// Persisted as the third config line; Inverted is passed to ExExporter as its inverted-UV
        /// argument.
        /// </summary>
        public UVMode UVMode = UVMode.Original;
        private static Exporter _instance = null;
        /// <summary>
        /// Set by Export: true when only the selection is exported.
        /// </summary>
        public bool filterSelected = false;
        #endregion
        #region Methods
        private Exporter()
        {
            LogManager.SetLogProvider(new MAXLog());
            log.Debug("Config path : " + ConfigPath);

            try
            {
                if (System.IO.File.Exists(ConfigPath))
                {
                    string line = null;
                    int i = 0;
                    using (System.IO.StreamReader file = new System.IO.StreamReader(ConfigPath))
                    {
                        while ((line = file.ReadLine()) != null)
                        {
                            if (i == 0)
                                SynolinPath = line;
                            else if (i == 1)
                                LayerByNode = line.Contains("1");
                            else if (i == 2)
                                UVMode = line.Contains("1") ? UVMode.Inverted : UVMode.Original;

                            i++;
                        }
                    }
                }
                else
                {
                    // Without a config file the default path is tried, and the user is asked for
                    // one when it does not exist.
                    SynolinPath = Constants.defaultPath;
                    if (!System.IO.File.Exists(SynolinPath))
                        SynolinPath = SynolinAutoImport.VerrifyAndAskForSynolinPath(SynolinPath);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            // Falls back to the scene's file name and then to Default, for example when the scene
            // has never been saved.
            if (FileName == "")
            {
                FileName = Path.GetFileNameWithoutExtension(GlobalInterface.Instance.COREInterface13.CurFileName);
            }
            if(FileName=="")
            {
                FileName = "Default";
            }
        }
        void Singleton_OnError(string message)
        {
            log.Error(message);
        }
        /// <summary>
        /// Replaces the config file with three lines in the order the constructor reads them;
        /// errors are logged, not thrown.
        /// </summary>
        public void Save()
        {
            try
            {
                if (System.IO.File.Exists(ConfigPath))
                    System.IO.File.Delete(ConfigPath);

                log.Debug("Save to " + ConfigPath);
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(ConfigPath))
                {
                    file.WriteLine(SynolinPath);
                    file.WriteLine("LayerByNode=" + (LayerByNode ? "1" : "0"));
                    file.WriteLine("UV=" + (UVMode == UVMode.Inverted ? "1" : "0"));
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
        
        /// <summary>
        /// A scene export clears filterSelected, and otherwise only selected nodes are exported;
        /// the root node and current time are passed on.
        /// </summary>
        public void Export(bool exportScene)
        {
            filterSelected = !exportScene;
            IINode rootNode = GlobalInterface.Instance.COREInterface13.RootNode;
            this.Export(rootNode, GlobalInterface.Instance.COREInterface13.Time, exportScene);
        }

        private void Export(IINode pNode, int time, bool exportScene)
        {
            // FileName is rebuilt from the current scene file on every export, overwriting any
            // earlier value.
            FileName = Path.GetFileNameWithoutExtension(GlobalInterface.Instance.COREInterface13.CurFileName);
            if(FileName=="")
            {
                FileName = "Default";
            }

            try
            {
                meshList.Clear();
                mesh = new ObjectMesh();
                layerMap.Clear();

                bool layerByObject = LayerByNode;
                ExExporter exporter = new ExExporter();
                // The scene is gathered before any mesh is built, and both builders then read from
                // this exporter.
                exporter.exportScene(layerByObject, UVMode == UVMode.Inverted, filterSelected);

                if (LayerByNode)
                {
                    MeshBuilder mb = new MeshBuilder();
                    mb.BuildByNode(mesh, exporter);
                }
                else
                {
                    MeshBuilder mb = new MeshBuilder();
                    mb.BuildByMat(mesh, exporter, layerMap);
                }

                // When the output folder cannot be verified nothing is written and only an error
                // is logged.
                if (SynolinAutoImport.VeriffySynolinPath(SynolinPath, false))
                {
                    // For example, SynolinPath C:\S and FileName box write C:\S\tmp\box.o3d, and
                    // any older file there is deleted first.
                    string outpath = SynolinPath + "\\tmp\\" + FileName + ".o3d";
                    if (System.IO.File.Exists(outpath))
                        System.IO.File.Delete(outpath);
                    log.Info("Save to " + outpath);
                    StorageManager.Singleton.Save(mesh, outpath);

                    // The same mesh is saved twice: once to the tmp path given to ExportGeometry
                    // or ExportObject, then to the auto-import's O3dPath. After that the
                    // auto-import state is saved and disposed.
                    SynolinAutoImport.Init(SynolinPath, "MAX");
                    SynolinAutoImport.Singleton.OnError += new SynolinAutoImport.LogMessageHandler(Singleton_OnError);
                    if (exportScene)
                        SynolinAutoImport.Singleton.ExportGeometry(outpath);
                    else
                        SynolinAutoImport.Singleton.ExportObject(outpath);
                    StorageManager.Singleton.Save(mesh, SynolinAutoImport.Singleton.O3dPath);
                    SynolinAutoImport.Singleton.Save();
                    SynolinAutoImport.Singleton.Dispose();
                }
                else
                    log.Error("Cannot find " + Constants.programName + " !!!!!");

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }


        private void BuildList(IINode pNode, int iTreeDepth, int time)
        {
            try
            {
                string nodeName = pNode.Name;
                int numChildren = pNode.NumberOfChildren;

                IMatrix3 nodeMatrix = GetPRS(pNode, iTreeDepth, time);
                BuildListObject(pNode, iTreeDepth, time);

                iTreeDepth++;
                for (int i = 0; i < numChildren; i++)
                {
                    BuildList(pNode.GetChildNode(i), iTreeDepth, time);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void BuildListObject(IINode pNode, int iTreeDepth, int time)
        {
            IGlobal gi = GlobalInterface.Instance;
            IMatrix3 objectMatrix = pNode.GetObjectTM(time, null);

            IObjectState os = pNode.EvalWorldState(time, false);
            IObject obj = os.Obj;
            if (obj != null)
            {
                SClass_ID sc = obj.SuperClassID;
                IClass_ID cid = obj.ClassID;

                IClass_ID CID = gi.Class_ID.Create(9, 0);
                Autodesk.Max.Wrappers.TriObject geoObj = null;

                if (obj.CanConvertToType(CID) != 0)
                {
                    geoObj = (Autodesk.Max.Wrappers.TriObject)obj.ConvertToType(0, CID);
                    
                    if (geoObj != null)
                    {
                        bool deleteTriObject = false;
                        if (!geoObj.Equals(obj))
                            deleteTriObject = true;

                        TriMesh triMesh = new TriMesh(pNode, geoObj, objectMatrix, deleteTriObject);
                        meshList.Add(triMesh);
                    }
                }
                os = null;
                obj = null;
            }
        }

        private IMatrix3 GetPRS(IINode pNode, int iTreeDepth, int t)
        {
            IMatrix3 nodeMatrix = pNode.GetNodeTM(t, null);
            IMatrix3 tmParent = pNode.GetParentTM(t);
            tmParent.Invert();
            IMatrix3 localMatrix = nodeMatrix.Multiply(tmParent);
            IPoint3 trans = localMatrix.Trans;
            return nodeMatrix;
        }

        #endregion
    }
}
