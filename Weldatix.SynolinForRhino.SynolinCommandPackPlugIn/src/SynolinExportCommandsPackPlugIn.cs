using System;
using System.Linq;
using System.Text;
using Rhino;
using Rhino.Geometry;
using System.IO;
using Rhino.Commands;
using Rhino.UI;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Rhino.Runtime;
using Weldatix;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
    /// "Show All Files" to see it in the "Solution Explorer" window).</para>
    ///</summary>
    public class SynolinExportCommandsPackPlugIn : Rhino.PlugIns.PlugIn
    {
        /// <summary>
        /// Holds the path read at load. The SynolinPath setter keeps Settings in step with it.
        /// </summary>
        private string synolinPath = "";

        /// <summary>
        /// Rhino creates the single instance. Other classes reach it through Instance, which is
        /// null until then.
        /// </summary>
        public SynolinExportCommandsPackPlugIn()
        {
            Instance = this;
        }
        public static SynolinExportCommandsPackPlugIn Instance { get; private set; }
        /// <summary>
        /// While this is "8.0", LoadToolbar returns true at once and never opens a toolbar file.
        /// </summary>
        static string rhinoVersion = "8.0";
        public string SynolinPath
        {
            get { return synolinPath; }
            // Each assignment is saved to disk at once, including the empty string written by
            // VeriffySynolinPath.
            set
            {
                synolinPath = value;
                Settings.SetString("synolinPath", synolinPath);
                SaveSettings();
            }
        }
        public bool ExportUV
        {
            // Reading seeds a missing key with false, so a fresh install exports without UV.
            get
            {
                if( !Settings.Keys.Contains("exportUV") )
                    Settings.SetBool("exportUV", false);
                return Settings.GetBool("exportUV");
            }
            set { Settings.SetBool("exportUV", value); }
        }

        public bool InvertNormalsForMirroredObjects
        {
            // Reading seeds a missing key with true, so normals of mirrored objects are inverted
            // unless the user turns it off.
            get
            {
                if (!Settings.Keys.Contains("invertNormalsForMirroredObjects"))
                    Settings.SetBool("invertNormalsForMirroredObjects", true);
                return Settings.GetBool("invertNormalsForMirroredObjects");
            }
            set { Settings.SetBool("invertNormalsForMirroredObjects", value); }
        }

        public override Rhino.PlugIns.PlugInLoadTime LoadTime
        {
            // Loading at startup runs OnLoad, and so restores the stored path, before any Synolin
            // command is used.
            get { return Rhino.PlugIns.PlugInLoadTime.AtStartup; }
        }

        // You can override methods here to change the plug-in behavior on
        // loading and shut down, add options pages to the Rhino _Option command
        // and maintain plug-in wide options in a document.

        public override string ToString()
        {
            return "Synolin Menu";
        }

        ///<summary>Called when the plug-in is being loaded</summary>
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Assigns the field, not the property, so loading doesn't write the value back and
            // save settings again.
            if (Settings.Keys.Contains("synolinPath"))
                synolinPath = Settings.GetString("synolinPath");

            LoadToolbar();

            return Rhino.PlugIns.LoadReturnCode.Success;
        }

        protected override void OnShutdown()
        {
        }

        ///<summary>Opens the Synolin toolbar file and shows its toolbar group</summary>
        public static bool LoadToolbar()
        {
            try
            {
                // Under the current version string, no toolbar file is read.
                if (rhinoVersion == "8.0") return true;
                string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                appDataPath = System.IO.Path.Combine(new string[] { appDataPath, "McNeel", "Rhinoceros", rhinoVersion, "UI" });

                string path = System.IO.Path.Combine(appDataPath, "SynolinToolbars.rui");
                if( !File.Exists(path) )
                {
                    Rhino.RhinoApp.WriteLine("Can not load synolin toolbar. File not found: " + path);
                    return false;
                }
                // Reuses the file if Rhino already has it open, rather than opening it a second
                // time.
                ToolbarFile file = Rhino.RhinoApp.ToolbarFiles.FindByPath(path);
                if (file == null)
                    file = Rhino.RhinoApp.ToolbarFiles.Open(path);

                string toolbarName = "SynolinExportToolbar";
                toolbarName = "Synolin";

                ToolbarGroup tGroup = file.GetGroup(toolbarName);
                if (tGroup == null)
                {
                    Rhino.RhinoApp.WriteLine("Can not find toolbar: " + toolbarName);
                    return false;
                }
                tGroup.Visible = true;
            }
            catch (System.Exception ex)
            {
                // Errors are only shown. The method still returns true.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return true;
        }
    }
}
