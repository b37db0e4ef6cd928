/*
 * Loads this Rhino plug-in at startup and makes one toolbar group from a .rui file visible. The
 * constructor publishes the instance, and OnLoad calls LoadToolbar before the base load; whatever
 * LoadToolbar returns, loading continues.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;

namespace CytaTro
{
    public class CytaTroPlugIn : Rhino.PlugIns.PlugIn
    {
        public CytaTroPlugIn()
        {
            // Rhino creates the plug-in, so the static property is filled here.
            Instance = this;
        }

        public override PlugInLoadTime LoadTime
        {
            get
            {
                // AtStartup runs OnLoad when Rhino starts, so the toolbar shows without any
                // command being run.
                return PlugInLoadTime.AtStartup;
            }
        }

        public static CytaTroPlugIn Instance { get; private set; }

        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            LoadToolbar();
            return base.OnLoad(ref errorMessage);
        }

        public static bool LoadToolbar()
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The path becomes the ApplicationData folder, then McNeel\Rhinoceros\5.0\UI.
            var rhinoData = System.IO.Path.Combine(localAppData, "McNeel", "Rhinoceros", "5.0", "UI");
            var synolinToolbar = System.IO.Path.Combine(rhinoData, "SynolinToolbars.rui");
            if (!System.IO.File.Exists(synolinToolbar))
            {
                RhinoApp.WriteLine("Can not load synolin toolbar. File not found: " + synolinToolbar);
                return false;
            }
            // Reuses the file if Rhino already has it open rather than opening it again.
            var toolbarFile = RhinoApp.ToolbarFiles.FindByPath(synolinToolbar);
            if (toolbarFile == null)
                toolbarFile = RhinoApp.ToolbarFiles.Open(synolinToolbar);

            var groupName = "SynolinExportToolbar";
            var synolin = toolbarFile.GetGroup(groupName);
            if (synolin == null)
            {
                RhinoApp.WriteLine("Can not find toolbar: " + groupName);
                return false;
            }
            // True only when the file exists and holds the named group.
            synolin.Visible = true;
            return true;
        }
    }
}
