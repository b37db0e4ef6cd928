/*
 * Exports the whole Rhino scene for automatic import into the external application. RunCommand
 * first makes sure a valid install folder is stored. It then requires the document to be saved,
 * because the document path is passed to SynolinAutoImport.ExportGeometry. After that call, the
 * session singleton supplies the o3d output path and export settings path used by
 * ExportCommon.ExportGeometry. The session is saved only when the write succeeded and IsNew is
 * true, and it is disposed whether or not the write succeeded.
 */
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

using Weldatix.Export;
using Weldatix.Open3D.Storage;

namespace SynolinForRhino
{
    /// <summary>
    /// Sends the whole scene to Synolin through the auto-import session, naming the output from the
    /// saved document path.
    /// </summary>
    public class SynolinFastExportCmd : Rhino.Commands.Command
    {
        public SynolinFastExportCmd()
        {
            Instance = this;
        }

        public static SynolinFastExportCmd Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "SynolinSceneExport"; }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            if (SynolinExportCommandsPackPlugIn.Instance.SynolinPath == "")
            {
                // This asks only when nothing is stored, so a valid default folder may be accepted
                // without a dialog.
                ExportCommon.SelectSynolinPath();
            }

            if (!ExportCommon.VeriffySynolinPath())
                return Rhino.Commands.Result.Failure;

            string materialsPath = doc.Path;
            if (string.IsNullOrEmpty(materialsPath))
            {
                MessageBox.Show("Please save file before exporting it.");
                return Rhino.Commands.Result.Failure;
            }

            // Init has to run before Singleton is used, and the handler attaches to that session
            // so its errors are printed on the command line.
            SynolinAutoImport.Init(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Rhino");
            SynolinAutoImport.Singleton.OnError += new SynolinAutoImport.LogMessageHandler(Singleton_OnError);
            SynolinAutoImport.Singleton.ExportGeometry(materialsPath);



            RMA.Rhino.IRhinoCommand.result exportResult = ExportCommon.ExportGeometry(RMA.Rhino.MRhinoDoc.WrapNativePointer(Rhino.Runtime.Interop.NativeRhinoDocPointer(doc), false, false), 
                SynolinAutoImport.Singleton.O3dPath, SynolinAutoImport.Singleton.ExportSettingsPath);


            if (exportResult == RMA.Rhino.IRhinoCommand.result.success && SynolinAutoImport.Singleton.IsNew)
            {
                SynolinAutoImport.Singleton.Save();
            }

            SynolinAutoImport.Singleton.Dispose();
            // The RMA result is cast to Rhino.Commands.Result by its underlying value.
            return (Rhino.Commands.Result)exportResult;

        }

        private void Singleton_OnError(string message)
        {
            RMA.Rhino.RhUtil.RhinoApp().Print("ERROR: " + message);
        }

    }
}
