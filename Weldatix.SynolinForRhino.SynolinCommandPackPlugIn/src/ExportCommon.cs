using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.IO;
using Weldatix;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Weldatix.Open3D.Storage;
using Weldatix.Machine;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    /// <summary>
    /// Shared helpers for the export commands: locating the Synolin folder and writing the scene to a
    /// given o3d path.
    /// </summary>
    class ExportCommon
    {
        public static void SelectSynolinPath()
        {
            SelectSynolinPath(false);
        }
        /// <summary>
        /// With force false, an existing Synolin.exe at the default folder is accepted without
        /// asking. The settings dialog passes true so the user can pick a folder even when the
        /// default exists.
        /// </summary>
        public static void SelectSynolinPath(bool force)
        {
            string defaultSynolinWindowsPath = @"c:\VelmeTro\Synolin";
            // On macOS the default becomes the app bundle's Main folder, but the check still looks
            // for Synolin.exe.
            if (PlatformInfo.IsMac)
                defaultSynolinWindowsPath = "/Applications/Synolin.app/Main";

            if (System.IO.File.Exists(Path.Combine(defaultSynolinWindowsPath, "Synolin.exe")) && !force)
            {
                SynolinExportCommandsPackPlugIn.Instance.SynolinPath = defaultSynolinWindowsPath;
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = SynolinExportCommandsPackPlugIn.Instance.SynolinPath;
                dialog.Description = "Please select SYNOLIN directory (place where Synolin.exe is located)";
                // Cancelling leaves SynolinPath unchanged and skips the check.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SynolinExportCommandsPackPlugIn.Instance.SynolinPath = dialog.SelectedPath;
                    VeriffySynolinPath();
                }
            }
        }

        /// <summary>
        /// On failure it clears SynolinPath, so the next export command asks for the folder again.
        /// </summary>
        public static bool VeriffySynolinPath()
        {
            if (SynolinExportCommandsPackPlugIn.Instance.SynolinPath == "" || !System.IO.File.Exists(Path.Combine(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Synolin.exe")))
            {
                System.Windows.Forms.MessageBox.Show("Can not find Synolin.exe. Please instal SYNOLIN, and call the command one more time");
                SynolinExportCommandsPackPlugIn.Instance.SynolinPath = "";
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A false return from WriteToFile fails silently. An exception shows a message and
        /// overwrites error.txt next to the o3d file with the message and stack trace.
        /// </summary>
        public static Rhino.Commands.Result ExportGeometry(RhinoDoc doc, string o3dPath, string meshParamsPath)
        {
            try
            {
                WriteFile o3dWrite = new WriteFile();
                if (!o3dWrite.WriteToFile(o3dPath, doc, meshParamsPath, SynolinExportCommandsPackPlugIn.Instance.ExportUV, SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects))
                {
                    return Rhino.Commands.Result.Failure;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(String.Format("Error message: {0} for stack trace check {1}", e.Message, Path.Combine(Path.GetDirectoryName(o3dPath), "error.txt")), "File saving error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                System.IO.File.WriteAllText(Path.Combine(Path.GetDirectoryName(o3dPath), "error.txt"), e.Message + e.StackTrace);
                return Rhino.Commands.Result.Failure;
            }
            return Rhino.Commands.Result.Success;
        }
    }
}
