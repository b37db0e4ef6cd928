/*
 * Hosts a plug-in that loads at Rhino startup, adds a top-level menu and keeps the renderer folder
 * across sessions through the profile. Each export and settings item only runs a command by its
 * English name through RunScript, so the command classes do the work and a menu click behaves like
 * the typed command. Help instead shows a message box. SynolinPath is static so the commands reach
 * it without the plug-in instance. LoadToolbar reads a toolbar file if present and shows one
 * toolbar from it.
 */
using System;
using System.Windows.Forms;
using RMA.UI;
using RMA.Rhino;
using System.IO;

namespace SynolinMenu
{
    /// <summary>
    /// Utility plug-in that owns the Synolin menu and the renderer install folder shared by every
    /// export command.
    /// </summary>
    public class SynolinMenuPlugIn : MRhinoUtilityPlugIn
    {
        /// <summary>
        /// Kept so that unloading removes the same menu instance that loading inserted.
        /// </summary>
        SynolinMenu m_menu = null;
        /// <summary>
        /// Static so the commands can read it through SynolinPath; empty means no folder chosen or
        /// the last check failed.
        /// </summary>
        static string synolinPath = "";
        public static string SynolinPath { get { return synolinPath; } set { synolinPath = value; } }

        public override IRhinoPlugIn.plugin_load_time PlugInLoadTime()
        {
            return IRhinoPlugIn.plugin_load_time.load_plugin_at_startup;
        }

        public override Guid PlugInID()
        {
            return new Guid("5A4BF336-97D1-4205-BE1B-69F5FC84949B");
        }

        public override string PlugInName()
        {
            return "Synolin Menu";
        }

        public override string PlugInVersion()
        {
            return "1.0.0.0";
        }

        public override int OnLoadPlugIn()
        {
            m_menu = new SynolinMenu();
            InsertPlugInMenuToRhinoMenu(m_menu);
            // Returning 1 reports a successful load to the host.
            return 1;
        }

        public override void OnUnloadPlugIn()
        {
            RemovePlugInMenuFromRhino(m_menu);
        }

        /// <summary>
        /// Persists synolinPath between sessions under the plug-in's profile section; if nothing is
        /// stored the field keeps its value.
        /// </summary>
        public override void LoadProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
            pc.LoadProfileString(lpszSection, "synolinPath", ref synolinPath);
        }

        public override void SaveProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
            // Saved so that a folder chosen in the dialog, or the value cleared by a failed check,
            // carries into the next session.
            pc.SaveProfileString(lpszSection, "synolinPath", synolinPath);
        }

        /// <summary>
        /// Returns true only when the toolbar was hidden and showing it succeeded; a missing file,
        /// collection or toolbar, or an already visible toolbar, gives false.
        /// </summary>
        public static bool LoadToolbar()
        {
            bool visible = false;

            RhUtil.RhinoApp().Print("FTB 1");

            String path = @"e:\tmp\SynolinToolbars.rui";
            if (!File.Exists(path))
                return visible;

            // The collection is looked up by file path first; if it is absent, the file is read
            // and the lookup repeated.
            IRhinoUiToolBarCollection coll = MRhinoUiToolBarManager.Collection(path, false);
            if (coll == null)
            {
                RhUtil.RhinoApp().Print("FTB 3");
                bool ok = MRhinoUiToolBarManager.ReadFile(path, true, true, true);
                if (ok)
                    coll = MRhinoUiToolBarManager.Collection(path, false);
                RhUtil.RhinoApp().Print("FTB 4");
            }
            if (coll == null)
                RhUtil.RhinoApp().Print("File not loaded");

            RhUtil.RhinoApp().Print("Collection count: " + MRhinoUiToolBarManager.CollectionCount());
            // This lookup by collection name replaces the path lookup's result, so only this name
            // decides whether the toolbar is found.
            coll = MRhinoUiToolBarManager.Collection("SynolinToolbars", true);

            if (coll == null)
            {
                RhUtil.RhinoApp().Print("File not loaded2");
                return visible;
            }


            // FindToolBar gives a negative index when no toolbar has that name.
            int i = coll.FindToolBar("SynolinExportToolbar");
            if (i >= 0)
            {
                IRhinoUiToolBar toolbar = coll.ToolBar(i);

                if (toolbar != null)
                {
                    if (!toolbar.IsToolBarVisible())
                        visible = MRhinoUiToolBarManager.ShowToolBar(toolbar, true, false);
                }
                else
                    RhUtil.RhinoApp().Print("Toolbar not found2");
            }
            else
                RhUtil.RhinoApp().Print("Toolbar not fonud");

            return visible;
        }
    }

    public class SynolinMenu : MRhinoPlugInMenu
    {
        /// <summary>
        /// Items are added in display order, with a separator before Settings and Help.
        /// </summary>
        public SynolinMenu()
            : base("Synolin")
        {
            AppendString("SYNOLIN Scene", HandleFastGeometryExport);
            AppendString("SYNOLIN Object", HandleFastObjectExport);
            AppendString("Export o3d", HandleO3dExport);
            AppendSeparator();
            AppendString("Settings", HandleSettings);
            AppendString("Help", HandleHelp);
        }

        void HandleFastGeometryExport(object sender, EventArgs e)
        {
            // Runs the registered command by name rather than calling its class directly.
            RhUtil.RhinoApp().RunScript("SynolinSceneExport");            
        }

        void HandleFastObjectExport(object sender, EventArgs e)
        {
            RhUtil.RhinoApp().RunScript("SynolinObjectExport");
        }

        void HandleO3dExport(object sender, EventArgs e)
        {
            RhUtil.RhinoApp().RunScript("SynolinO3dExport");
        }

        void HandleSettings(object sender, EventArgs e)
        {
            RhUtil.RhinoApp().RunScript("SynolinSettings");
        }

        void HandleHelp(object sender, EventArgs e)
        {
            // The three items listed in the help text match the command names run by the handlers
            // above.
            string message = "SYNOLIN Scene (cmd: SynolinSceneExport) - export selected items to SYNOLIN. SYNOLIN will automatically import them as a normal synolin scene\n\n";
            message += "SYNOLIN Object (cmd: SynolinObjectExport) - export selected items to SYNOLIN. SYNOLIN will automatically import them into Object Library\n\n";
            message += "Export o3d (cmd: SynolinO3dExport)- export selected items into o3d file";
            MessageBox.Show(message);
        }
    }
}
