/*
 * Sends the saved document to Synolin's project store as an object. It needs a verified Synolin
 * folder and a saved document before SynolinAutoImport is set up. The o3d write goes through
 * ExportCommon, and a new store entry is saved only after that write succeeds.
 */
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Weldatix.Open3D.Storage;


namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    /// <summary>
    /// Sends to Synolin's project store as an object export; otherwise the steps match
    /// SynolinSceneExport.
    /// </summary>
    public class SynolinObjectFastExportCmd : Rhino.Commands.Command
    {
        public static SynolinObjectFastExportCmd Instance { get; private set; }

        public SynolinObjectFastExportCmd()
        {
            Instance = this;
        }

        public override string EnglishName
        {
            get { return "SynolinObjectExport"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Only an empty path triggers folder selection here; a non-empty path goes straight to
            // verification, which clears it and fails if Synolin.exe is missing.
            if(SynolinExportCommandsPackPlugIn.Instance.SynolinPath == "")
            {
                ExportCommon.SelectSynolinPath();
            }
            if (!ExportCommon.VeriffySynolinPath())
                return Result.Failure;


            string path = doc.Path;

            // doc.Path is empty for a document that was never saved; that path is what
            // ExportObject receives.
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("Please save file before exporting it.");
                return Result.Failure;
            }
            SynolinAutoImport.Init(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Rhino");
            SynolinAutoImport.Singleton.OnError += new SynolinAutoImport.LogMessageHandler(Singleton_OnError);
            // ExportObject is called here instead of ExportGeometry; O3dPath and
            // ExportSettingsPath are read only after it has run.
            SynolinAutoImport.Singleton.ExportObject(path);
            Rhino.Commands.Result result = ExportCommon.ExportGeometry(doc, SynolinAutoImport.Singleton.O3dPath, SynolinAutoImport.Singleton.ExportSettingsPath);
            if (result == Rhino.Commands.Result.Success)
            {
                // A failed write skips Save, while the Dispose call below runs after both
                // outcomes.
                if (SynolinAutoImport.Singleton.IsNew)
                {
                    SynolinAutoImport.Singleton.Save();
                }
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
