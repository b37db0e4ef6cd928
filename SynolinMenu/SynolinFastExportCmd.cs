/*
 * Exports the saved document into the AutoImport\Rhino\Geometry folder under the renderer folder,
 * where, per the menu's help text, it is imported as a scene.
 */
using System;
using RMA.Rhino;
using System.Windows.Forms;
using System.IO;
using Weldatix.Export;

namespace SynolinMenu
{
    public class SynolinFastExportCmd : MRhinoCommand
    {
        public override Guid CommandUUID()
        {
            return new Guid("2aad24dc-d7c6-4798-8788-94d783fbe124");
        }
        public override string EnglishCommandName()
        {
            return "SynolinSceneExport";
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


            // Both folder levels are created on demand before exporting.
            string synolinImportPath = Path.Combine(SynolinMenuPlugIn.SynolinPath, Path.Combine("AutoImport", "Rhino"));
            if (!Directory.Exists(synolinImportPath))
                Directory.CreateDirectory(synolinImportPath);

            string exportDir = Path.Combine(synolinImportPath, "Geometry");
            if (!Directory.Exists(exportDir))
                Directory.CreateDirectory(exportDir);

            // The result and error handling come straight from ExportGeometry.
            return ExportCommon.ExportGeometry(context, currentFilePath, exportDir);
        }
    }
}
