/*
 * Registers a Rhino file-export plug-in that offers a single .o3d file type and passes the
 * document to the exporter's WriteFile class, reporting success or failure back to Rhino.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Rhino;
using Rhino.FileIO;
using Rhino.PlugIns;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;

namespace Weldatix.SynolinForRhino.O3dFileExportPlugIn
{
    public class ExportModelToO3dPlugIn : FileExportPlugIn
    {
        public ExportModelToO3dPlugIn()
        {
            // Keeps the constructed object reachable through Instance; a later construction would
            // replace it.
            Instance = this;
        }

        ///<summary>Gets the only instance of the ExportModelToO3dPlugIn plug-in.</summary>
        public static ExportModelToO3dPlugIn Instance { get; private set; }

        protected override FileTypeList AddFileTypes(FileWriteOptions options)
        {
            var rc = new FileTypeList();
            rc.AddFileType("Synolin Render (*.o3d)", "o3d");
            return rc;
        }

        protected override WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
        {
            try
            {
                var exporter = new WriteFile();

                // A false return falls through to Failure with no message; only exceptions show a
                // dialog.
                if (exporter.WriteToFile(filename, doc, true, true))
                {
                    return WriteFileResult.Success;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error message: {ex.Message} for stack trace check {Path.Combine(Path.GetDirectoryName(filename), "error.txt")}", "File saving error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The error file goes next to the target path, and the dialog above names it
                // before it is written.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(filename), "error.txt"), ex.Message + ex.StackTrace);
            }

            return WriteFileResult.Failure;
        }
    }
}
