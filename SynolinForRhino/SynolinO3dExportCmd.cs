/*
 * Writes the Rhino document to a user-chosen o3d file and remembers the last path in this
 * command's settings. In interactive mode, or when no path is remembered, a save dialog asks for
 * the file. Confirming the dialog stores the new path and saves the plug-in settings before
 * WriteToFile runs without a mesh settings path. In other run modes with a stored path, the file
 * at that path is written straight away without asking. Cancelling the dialog returns Cancel, and
 * exceptions are shown with their trace written to error.txt beside the last export path.
 */
using System;
using System.Text;
using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

using Weldatix.Export;

namespace SynolinForRhino
{
    public class SynolinO3dExportCmd : Rhino.Commands.Command
    {
        /// <summary>
        /// Reloaded from settings at the start of each run, so it also names the folder used for
        /// the error log.
        /// </summary>
        private string lastExportPath = "";

        public SynolinO3dExportCmd()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static SynolinO3dExportCmd Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "SynolinO3dExport"; }
        }


        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {


            try
            {
                lastExportPath = Settings.GetString("lastExportPath", @"");

                // Wraps the RhinoCommon document as an RMA document because WriteFile.WriteToFile
                // takes that type.
                RMA.Rhino.MRhinoDoc rhDoc = RMA.Rhino.MRhinoDoc.WrapNativePointer(Rhino.Runtime.Interop.NativeRhinoDocPointer(doc), false, false);

                // For example, a scripted run with a stored path skips the dialog, but the same
                // run with an empty setting still shows it.
                if (mode == RunMode.Interactive || lastExportPath == "" || lastExportPath == null)
                {

                    var dialog = new System.Windows.Forms.SaveFileDialog();
                    dialog.DefaultExt = ".o3d";
                    // Pre-fills the dialog with the previous file so a repeat export can be
                    // confirmed at once.
                    dialog.FileName = lastExportPath;
                    dialog.Filter = "Synolin o3d (*.o3d)|*.o3d";

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        lastExportPath = dialog.FileName;
                        Settings.SetString("lastExportPath", lastExportPath);
                        // The path is stored before writing, so it is kept even if the write then
                        // fails.
                        SynolinExportCommandsPackPlugIn.Instance.SaveSettings();

                        WriteFile writeFile = new WriteFile();
                        if (writeFile.WriteToFile(dialog.FileName, rhDoc))
                        {
                            return Rhino.Commands.Result.Success;
                        }
                        else
                        {
                            return Rhino.Commands.Result.Failure;
                        }


                    }
                    else
                    {
                        return Rhino.Commands.Result.Cancel;
                    }
                }
                else
                {
                    WriteFile writeFile = new WriteFile();
                    if (writeFile.WriteToFile(lastExportPath, rhDoc))
                    {
                        return Rhino.Commands.Result.Success;
                    }
                    else
                    {
                        return Rhino.Commands.Result.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error message: {0} for stack trace check {1}",
                    ex.Message, Path.Combine(System.IO.Path.GetDirectoryName(lastExportPath), "error.txt")), "File saving error!",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(lastExportPath), "error.txt"),ex.Message + ex.StackTrace);
                return Rhino.Commands.Result.Failure;
            }
        }
    }
}
