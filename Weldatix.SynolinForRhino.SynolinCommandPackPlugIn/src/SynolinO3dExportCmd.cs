/*
 * Writes the document to a user-chosen .o3d file and remembers the last path in the command's
 * settings. In interactive mode, or when no path is stored, a save dialog opens with the stored
 * path filled in. Otherwise the stored path is overwritten without asking, so a non-interactive
 * run repeats the last export. Exceptions are shown in a message box, and their stack trace is
 * written to error.txt beside the target file.
 */
using System;
using System.IO;
using System.Text;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Mesh = Rhino.Geometry.Mesh;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    public class SynolinO3dExportCmd : Rhino.Commands.Command
    {
        public static SynolinO3dExportCmd Instance { get; private set; }

        public SynolinO3dExportCmd()
        {
            Instance = this;
        }

        string lastExportPath = "";

        public override string EnglishName
        {
            get { return "SynolinO3dExport"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                lastExportPath = Settings.GetString("lastExportPath", "");

                // For example, a non-interactive run with "a.o3d" stored skips the dialog and
                // writes there, while an interactive run opens the dialog even when a path is
                // stored.
                if (mode == RunMode.Interactive || lastExportPath  == "" || lastExportPath == null)
                {
                    SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog1.DefaultExt = ".o3d";
                    saveFileDialog1.FileName = lastExportPath;
                    saveFileDialog1.Filter = "Synolin o3d (*.o3d)|*.o3d";

                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        lastExportPath = saveFileDialog1.FileName;
                        // The path is stored and saved before writing, so it is remembered even if
                        // the write fails.
                        Settings.SetString("lastExportPath", lastExportPath);
                        SynolinExportCommandsPackPlugIn.Instance.SaveSettings();
                        WriteFile o3dWrite = new WriteFile();
                        // Unlike ExportCommon.ExportGeometry, this overload takes no mesh settings
                        // path.
                        if (o3dWrite.WriteToFile(saveFileDialog1.FileName, doc, SynolinExportCommandsPackPlugIn.Instance.ExportUV, SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects))
                        {
                            return Result.Success;
                        }
                        return Result.Failure;
                    }
                    // Cancelling the dialog writes nothing and leaves the stored path unchanged.
                    return Result.Cancel;
                }
                else
                {
                    WriteFile o3dWrite = new WriteFile();
                    // This branch reuses the stored path as it is, without checking that its
                    // folder still exists.
                    if (o3dWrite.WriteToFile(lastExportPath, doc, SynolinExportCommandsPackPlugIn.Instance.ExportUV, SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects))
                        return Result.Success;
                    return Result.Failure;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("Error message: {0} for stack trace check {1}", e.Message, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(lastExportPath), "error.txt")), "File saving error!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.IO.File.WriteAllText(Path.Combine(Path.GetDirectoryName(lastExportPath), "error.txt"), e.Message + e.StackTrace);
                return Result.Failure;
            }
        }
    }
}
