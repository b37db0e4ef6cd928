/*
 * Exports the saved document into the AutoImport\Rhino\Object folder under the renderer folder,
 * through the same id-folder scheme as the scene export.
 */
using System;
using RMA.Rhino;
using System.Windows.Forms;
using System.IO;
using Weldatix.Export;

namespace SynolinMenu
{
    public class SynolinObjectFastExportCmd : MRhinoCommand
    {
        public override Guid CommandUUID()
        {
            return new Guid("5D95CBB4-DCA1-4c44-817E-847C36F9D9D8");
        }
        public override string EnglishCommandName()
        {
            return "SynolinObjectExport";
        }

        public override IRhinoCommand.result RunCommand(IRhinoCommandContext context)
        {
            // Without a stored folder, the default is tried quietly or the user is asked; the
            // check below then stops the command if no valid folder resulted.
            if (SynolinMenuPlugIn.SynolinPath == "")
                ExportCommon.SelectSynolinPath();

            if(!ExportCommon.VeriffySynolinPath())
                return IRhinoCommand.result.failure;

            // ExportGeometry keys the id folders on this path, and an unsaved document has none.
            string currentFilePath = context.m_doc.GetPathName();
            if (currentFilePath == "")
            {
                MessageBox.Show("Please save file before exporting it.");
                return IRhinoCommand.result.failure;
            }


            string synolinImportPath = Path.Combine(SynolinMenuPlugIn.SynolinPath, Path.Combine("AutoImport", "Rhino"));
            if (!Directory.Exists(synolinImportPath))
                Directory.CreateDirectory(synolinImportPath);

            // Only this folder name differs from the scene export; the help text says the renderer
            // imports items here into its object library.
            string exportDir = Path.Combine(synolinImportPath, "Object");
            if (!Directory.Exists(exportDir))
                Directory.CreateDirectory(exportDir);

            return ExportCommon.ExportGeometry(context, currentFilePath, exportDir);
        }
    }
}
