/*
 * Registers the O3D exporter with 3ds Max and provides supporting types. Descriptor_SceneExport
 * describes a scene-export class whose Create returns an O3dExporter_asSceneExport, which
 * advertises the single o3d extension. MAXLog is the log provider that Exporter installs, and it
 * sends every message both to subscribers and to the 3ds Max prompt line. ParamList bundles export
 * options with their defaults, and TestAction exposes a dockable WPF panel as a UI action.
 */
using System;
using System.Collections.Generic;
using Autodesk.Max;
using Autodesk.Max.Plugins;
using UiViewModels.Actions;
using DockStates = UiViewModels.Actions.DockStates;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Each level prefixes its tag, so Info("done") yields INFO:done for OnLog subscribers and for
    /// the prompt; the prompt is pushed whether or not anyone subscribes.
    /// </summary>
    public class MAXLog : log4net.ILogProvider
    {
        public event log4net.OnLogHandler OnLog;

        public void Log(string msg)
        {
            if (OnLog != null) OnLog("LOG:" + msg);
            GlobalInterface.Instance.COREInterface13.PushPrompt("LOG:" + msg);
        }

        public void Info(string msg)
        {
            if (OnLog != null) OnLog("INFO:" + msg);
            GlobalInterface.Instance.COREInterface13.PushPrompt("INFO:" + msg);
        }

        public void Debug(string msg)
        {
            if (OnLog != null) OnLog("DEBUG:" + msg);
            GlobalInterface.Instance.COREInterface13.PushPrompt("DEBUG:" + msg);
        }

        public void Warn(string msg)
        {
            if (OnLog != null) OnLog("WARN:" + msg);
            GlobalInterface.Instance.COREInterface13.PushPrompt("WARN:" + msg);
        }

        public void Error(string msg)
        {
            if (OnLog != null) OnLog("ERROR:" + msg);
            GlobalInterface.Instance.COREInterface13.PushPrompt("ERROR:" + msg);
        }
    }
    /// <summary>
    /// Export options with constructor defaults; every string starts empty rather than null, and
    /// maxTextureSize starts at 2048.
    /// </summary>
    public class ParamList
    {
        public bool exportMesh;
        public bool exportMaterial;
        public bool exportCameras;
        public bool exportNodeAnims;
        public bool exportLights;
        public bool lightingOff;

        public bool exportAll;
        public bool exportVertNorm;
        public bool exportVertCol;

        public bool exportSkeleton;
        public bool exportSkelAnims;
        public bool exportVertAnims;
        public bool exportPoses;

        public bool useSharedGeom;
        public bool copyTextures;
        public bool tangentsSplitMirrored;
        public bool tangentsSplitRotated;
        public bool tangentsUseParity;
        public bool buildTangents;
        public bool buildEdges;

        public bool resampleAnims;
        public bool yUpAxis;
        public bool exportScene;
        public bool generateLOD;

        public bool convertToDDS;

        public bool optimizeMesh;

        public bool useSkeletonRotation;

        public bool userDefaultMaterial;

        public float lum; // luminosity for vertex color
        public float sampleTime;

        public string outputDir;
        public string meshOutputDir;
        public string materialOutputDir;
        public string programOutputDir;
        public string texOutputDir;
        public string sceneFilename;
        public string resPrefix;

        public List<string> writtenMaterials = new List<string>();
        public List<IINode> currentRootJoints = new List<IINode>();

        public uint maxTextureSize;

        /// <summary>
        /// lightingOff, useSharedGeom, userDefaultMaterial, convertToDDS, resampleAnims,
        /// generateLOD, optimizeMesh, yUpAxis, exportScene and the three tangent flags start false,
        /// and every other flag starts true; sampleTime and lum start at 1.
        /// </summary>
        public ParamList()
        {
            optimizeMesh = false;
            sampleTime = 1.0f;
            exportNodeAnims = true;
            lum = 1.0f;
            exportMesh = true;
            exportMaterial = true;
            exportSkeleton = true;
            exportSkelAnims = true;
            exportVertAnims = true;
            exportPoses = true;
            exportCameras = true;
            exportLights = true;
            exportAll = true;
            exportVertNorm = true;
            exportVertCol = true;
            lightingOff = false;
            useSharedGeom = false;
            copyTextures = true;
            useSkeletonRotation = true;
            userDefaultMaterial = false;
            convertToDDS = false;
            maxTextureSize = 2048;
            resampleAnims = false;
            generateLOD = false;
            outputDir = "";
            meshOutputDir = "";
            materialOutputDir = "";
            programOutputDir = "";
            texOutputDir = "";
            sceneFilename = "";
            resPrefix = "";
            buildEdges = true;
            buildTangents = true;
            tangentsSplitMirrored = false;
            tangentsSplitRotated = false;
            tangentsUseParity = false;
            currentRootJoints.Clear();
            yUpAxis = false;
            exportScene = false;
        }
    }

    // This represents the descriptor for class Descriptor_SceneExport
    public class Descriptor_SceneExport : ClassDesc2
    {
        #region Constants
        #endregion

        #region Fields
        protected IGlobal _global;
        /// <summary>
        /// Static, so all descriptor instances share it, and each construction overwrites it with
        /// the same ID built from two fixed numbers.
        /// </summary>
        internal static IClass_ID _classID;
        #endregion

        #region Properties
        public IGlobal Global { get { return _global; } }
        #endregion

        #region Constructor

        public Descriptor_SceneExport(IGlobal global)
        {
            _global = global;
            _classID = _global.Class_ID.Create(549592, 677068710);
        }

        #endregion

        #region Overrides
        public override string Category { get { return "Exporter"; } }
        public override IClass_ID ClassID { get { return _classID; } }
        public override string ClassName { get { return "O3dExporter"; } }
        /// <summary>
        /// Returns a fresh exporter on every call, whatever the loading flag says.
        /// </summary>
        public override object Create(bool loading) { return new O3dExporter_asSceneExport(); }
        public override bool IsPublic { get { return true; } }
        /// <summary>
        /// The SceneExport superclass together with IsPublic true puts this class among the export
        /// formats 3ds Max offers.
        /// </summary>
        public override SClass_ID SuperClassID { get { return SClass_ID.SceneExport; } }
        #endregion
    }

    public class O3dExporter_asSceneExport : SceneExport
    {
        #region Constructors

        public O3dExporter_asSceneExport() : base() { }
        #endregion

        #region Plugin Properties
        public override string AuthorName { get { return "John Smith"; } }
		public override string CopyrightMessage { get { return "Copyright: Example Studio"; } }
        /// <summary>
        /// ExtCount of 1 pairs with Ext, which returns o3d for any index.
        /// </summary>
        public override int ExtCount { get { return 1; } }
        public override string LongDesc { get { return Constants.programName + " O3D geometry format"; } }
        public override string ShortDesc { get { return Constants.programName + " O3D"; } }
        public override uint Version { get { return 100; } }
        #endregion

        #region Plugin Methods
        public override int DoExport(string name, IExpInterface ei, IInterface i, bool suppressPrompts, uint options)
        {
            return 1;
        }

        public override string Ext(int n) { return "o3d"; }
        public override string OtherMessage1() { return ""; }
        public override string OtherMessage2() { return ""; }
        public override void ShowAbout(IntPtr hWnd) { }
        /// <summary>
        /// Accepts every extension index and option set.
        /// </summary>
        public override bool SupportsOptions(int ext, uint options)
        {
            return true;
        }
        #endregion

    }

    /// <summary>
    /// Dockable panel action; the view is created once with the action, so CreateDockableContent
    /// returns the same empty UserControl on every call.
    /// </summary>
    public class TestAction : CuiDockableContentAdapter
    {
        private System.Windows.Controls.UserControl _View = new System.Windows.Controls.UserControl();

        public override string InternalCategory
        {
            get { return "Synolin Utilities"; }
        }

        public override string ActionText
        {
            get { return "TEst UI"; }
        }

        /// <summary>
        /// Category reuses InternalCategory, so both report the same group.
        /// </summary>
        public override string Category
        {
            get { return InternalCategory; }
        }

        public override string WindowTitle
        {
            get { return "Test 11"; }
        }

        public override Type ContentType
        {
            get { return typeof(System.Windows.Controls.UserControl); }
        }

        public override object CreateDockableContent()
        {
            return _View;
        }

        /// <summary>
        /// The flags are OR-ed, so the panel can dock to any of the four sides.
        /// </summary>
        public override DockStates.Dock DockingModes
        {
            get { return DockStates.Dock.Left | DockStates.Dock.Right | DockStates.Dock.Top | DockStates.Dock.Bottom; }
        }

        public override bool IsMainContent
        {
            get { return true; }
        }
    }
}
