/*
 * Keeps the external application's install folder in the plug-in settings so it is remembered
 * between sessions. Because LoadTime is AtStartup, OnLoad runs at startup and copies the stored
 * value into the backing field, but only when that key exists. Every later assignment through
 * SynolinPath writes the setting and saves the settings at once.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using Rhino.PlugIns;

namespace SynolinForRhino
{
    /// <summary>
    /// Holds the remembered Synolin install folder and keeps it in the plug-in settings across
    /// sessions.
    /// </summary>
    public class SynolinExportCommandsPackPlugIn : Rhino.PlugIns.PlugIn
    {
        /// <summary>
        /// An empty value means no folder is known, and the export commands check for this to
        /// decide whether to ask for one.
        /// </summary>
        private string synolinPath = "";

        public SynolinExportCommandsPackPlugIn()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the SynolinExportCommandsPackPlugIn plug-in.</summary>
        public static SynolinExportCommandsPackPlugIn Instance
        {
            get; private set;
        }

        public string SynolinPath
        {
            get { return synolinPath; }
            set { 
                synolinPath = value;
                Settings.SetString("synolinPath", synolinPath);
                SaveSettings();
            }
        }

        public override PlugInLoadTime LoadTime
        {
            get { return Rhino.PlugIns.PlugInLoadTime.AtStartup; }
        }
        public override string ToString()
        {
            return "Synolin Menu";
        }


        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            if (this.Settings.Keys.Contains("synolinPath"))
            {
                synolinPath = Settings.GetString("synolinPath");
            }

            return Rhino.PlugIns.LoadReturnCode.Success;
        }


        protected override void OnShutdown()
        {
        }
    }
}
