/*
 * Exports the whole saved document into Synolin's project store. It makes sure a folder holding
 * Synolin.exe is set, then prepares SynolinAutoImport for that folder. It writes the scene to the
 * o3d path SynolinAutoImport provides, and saves the entry only when the write succeeds and the
 * entry is new.
 */
using System;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Weldatix.Open3D.Storage;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    public class SynolinFastExportCmd : Rhino.Commands.Command
    {
        public static SynolinFastExportCmd Instance { get; private set; }

        public SynolinFastExportCmd()
        {
            Instance = this;
        }

        public override string EnglishName
        {
            get { return "SynolinSceneExport"; }
        }

        /// <summary>
        /// Sends the whole saved document to Synolin's project store through SynolinAutoImport.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A stored path starting with this prefix is handled like an empty one, so the folder
            // is looked up or asked for again.
            if (SynolinExportCommandsPackPlugIn.Instance.SynolinPath == "" || SynolinExportCommandsPackPlugIn.Instance.SynolinPath.StartsWith("/Applications/SynolinUK_Data"))
            {   
                ExportCommon.SelectSynolinPath();
            }
            // This check runs after selection because the user may cancel the dialog; on failure
            // it also clears SynolinPath.
            if (!ExportCommon.VeriffySynolinPath())
                return Result.Failure;

            string path = doc.Path;

            // doc.Path is empty for a document that was never saved, and there would be nothing to
            // pass to SynolinAutoImport.
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("Please save file before exporting it.");
                return Result.Failure;
            }
            SynolinAutoImport.Init(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Rhino");
            // The handler is subscribed before ExportGeometry(path) runs, so errors raised during
            // it are logged and shown.
            SynolinAutoImport.Singleton.OnError += new SynolinAutoImport.LogMessageHandler(Singleton_OnError);
            SynolinAutoImport.Singleton.ExportGeometry(path);

            // O3dPath and ExportSettingsPath are read only after ExportGeometry(path) has run;
            // write exceptions are reported by ExportCommon, which returns Failure.
            Rhino.Commands.Result result = ExportCommon.ExportGeometry(doc, SynolinAutoImport.Singleton.O3dPath, SynolinAutoImport.Singleton.ExportSettingsPath);
            if( result == Rhino.Commands.Result.Success )
            {
                if (SynolinAutoImport.Singleton.IsNew)
                    SynolinAutoImport.Singleton.Save();
            }
            SynolinAutoImport.Singleton.Dispose();
            return result;
        }

        private void Singleton_OnError(string message)
        {
            Weldatix.SynolinForRhino.RhinoToO3dExporter.WriteLog.Write(message);
            MessageBox.Show("ERROR: " + message);
        }
    }
}
