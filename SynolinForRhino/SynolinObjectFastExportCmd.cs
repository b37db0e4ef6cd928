/*
 * Exports to the external application through the auto-import session, in the same way as the
 * scene export, but starts the session with ExportObject instead of ExportGeometry. It first makes
 * sure a valid install folder is stored and requires a saved document, whose path is handed to the
 * session. It then writes geometry to the session's o3d path with the session's export settings.
 * The session is saved only after a successful write when IsNew is true, and it is disposed
 * afterwards.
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
    public class SynolinObjectFastExportCmd : Rhino.Commands.Command
    {
        public SynolinObjectFastExportCmd()
        {
            Instance = this;
        }

        public static SynolinObjectFastExportCmd Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "SynolinObjectExport"; }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            if (SynolinExportCommandsPackPlugIn.Instance.SynolinPath == "")
            {
                ExportCommon.SelectSynolinPath();
            }

            if (!ExportCommon.VeriffySynolinPath())
                return Rhino.Commands.Result.Failure;

            string materialsPath = doc.Path;
            // An unsaved document has no path to give the session, so the command stops here
            // before any session is created.
            if (string.IsNullOrEmpty(materialsPath))
            {
                MessageBox.Show("Please save file before exporting it.");
                return Rhino.Commands.Result.Failure;
            }

            SynolinAutoImport.Init(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Rhino");
            SynolinAutoImport.Singleton.OnError += new SynolinAutoImport.LogMessageHandler(Singleton_OnError);
            SynolinAutoImport.Singleton.ExportObject(materialsPath);



            RMA.Rhino.IRhinoCommand.result exportResult = ExportCommon.ExportGeometry(
                RMA.Rhino.MRhinoDoc.WrapNativePointer(Rhino.Runtime.Interop.NativeRhinoDocPointer(doc), false, false),
                SynolinAutoImport.Singleton.O3dPath, SynolinAutoImport.Singleton.ExportSettingsPath);


            if (exportResult == RMA.Rhino.IRhinoCommand.result.success && SynolinAutoImport.Singleton.IsNew)
            {
                SynolinAutoImport.Singleton.Save();
            }

            SynolinAutoImport.Singleton.Dispose();
            return (Rhino.Commands.Result)exportResult;

        }

        /// <summary>
        /// Prints each error reported by the session on the Rhino command line with an ERROR
        /// prefix.
        /// </summary>
        private void Singleton_OnError(string message)
        {
            RMA.Rhino.RhUtil.RhinoApp().Print("ERROR: " + message);
        }

    }
}
