/*
 * Finds the external application's install folder and writes Rhino document geometry to an o3d
 * file for it. SelectSynolinPath either takes the built-in default folder when Synolin.exe is
 * there or asks with a folder dialog, and stores the result in the plug-in's SynolinPath.
 * VeriffySynolinPath then checks that stored path and clears it if the executable is missing.
 * ExportGeometry runs WriteFile.WriteToFile with a mesh settings path and turns its outcome, or
 * any exception, into a command result.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Weldatix.Export;

namespace SynolinForRhino
{
    class ExportCommon
    {
          /// <summary>
          /// Accepts the default folder silently when Synolin.exe is found there.
          /// </summary>
          public static void SelectSynolinPath()
          {
              SelectSynolinPath(false);
          }

          public static void SelectSynolinPath(bool force)
          {

              string path = @"c:\VelmeTro\Synolin";
              // When force is true this shortcut is skipped and the dialog opens even if the
              // default folder is valid; the settings command relies on that to let the user pick
              // the folder again.
              if (File.Exists(Path.Combine(path, "Synolin.exe")) && !force)
              {
                  SynolinExportCommandsPackPlugIn.Instance.SynolinPath = path;
                  return;
              }

              FolderBrowserDialog dialog = new FolderBrowserDialog();
              dialog.SelectedPath = SynolinExportCommandsPackPlugIn.Instance.SynolinPath;
              dialog.Description = "Please select SYNOLIN directory (place where Synolin.exe is located)";

              if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
              {
                  SynolinExportCommandsPackPlugIn.Instance.SynolinPath = dialog.SelectedPath;
                  // A chosen folder without Synolin.exe is reported and cleared here, while a
                  // cancelled dialog leaves the stored path unchanged.
                  VeriffySynolinPath();
              }
          }

        /// <summary>
        /// True only when a path is set and Synolin.exe exists in it; otherwise it warns and clears
        /// the stored path.
        /// </summary>
        public static bool VeriffySynolinPath()
        {
            if (SynolinExportCommandsPackPlugIn.Instance.SynolinPath == ""
                || !File.Exists(Path.Combine(SynolinExportCommandsPackPlugIn.Instance.SynolinPath, "Synolin.exe")))
            {
                MessageBox.Show("Can not find Synolin.exe. Please instal SYNOLIN, and call the command one more time");
                SynolinExportCommandsPackPlugIn.Instance.SynolinPath = "";
                return false;
            }

            return true;
        }

        public static RMA.Rhino.IRhinoCommand.result ExportGeometry(RMA.Rhino.MRhinoDoc doc, string o3dPath, string meshParamsPath)
        {
            try
            {
                WriteFile writeFile = new WriteFile();
                if (!writeFile.WriteToFile(o3dPath, doc, meshParamsPath))
                {
                    return RMA.Rhino.IRhinoCommand.result.failure;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error message: {0} for stack trace check {1}",
                    ex.Message, Path.Combine(System.IO.Path.GetDirectoryName(o3dPath), "error.txt")), "File saving error!",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Puts the message and stack trace in error.txt next to the o3d target, which is
                // the file the message box above points the user to.
                File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(o3dPath), "error.txt"), ex.Message + ex.StackTrace);
                return RMA.Rhino.IRhinoCommand.result.failure;
            }

            return RMA.Rhino.IRhinoCommand.result.success;

        }

    }
}
