/*
 * Writes the whole document to a chosen .o3d file, with no id folders. The last path is kept in
 * this command's profile. A non-interactive run with a stored path writes there without a dialog.
 * An interactive run, or one with no stored path, asks through a save dialog first.
 */
using System;
using RMA.Rhino;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace SynolinMenu
{
    public class SynolinO3dExportCmd : MRhinoCommand
    {
        /// <summary>
        /// Empty until a first dialog succeeds; LoadProfile and SaveProfile keep it between
        /// sessions.
        /// </summary>
        string lastExportPath = "";

        public override Guid CommandUUID()
        {
            return new Guid("212F5730-794F-44f4-A8C3-51A8F9A9B7DC");
        }
        public override string EnglishCommandName()
        {
            return "SynolinO3dExport";
        }

        public override void LoadProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
            pc.LoadProfileString(lpszSection, "lastExportPath", ref lastExportPath);
        }

        public override void SaveProfile(string lpszSection, ref MRhinoProfileContext pc)
        {
            pc.SaveProfileString(lpszSection, "lastExportPath", lastExportPath);
        }

        public override IRhinoCommand.result RunCommand(IRhinoCommandContext context)
        {
            try
            {
                // The dialog appears on every interactive run, and on a scripted run whenever no
                // path is stored.
                if (context.IsInteractive() || lastExportPath == "" || lastExportPath == null)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.DefaultExt = ".o3d";
                    // Prefills the dialog with the previous path.
                    saveFileDialog.FileName = lastExportPath;
                    saveFileDialog.Filter = "Synolin o3d (*.o3d)|*.o3d";
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The path is stored before writing, so it is kept even when the write
                        // fails.
                        lastExportPath = saveFileDialog.FileName;
                        Weldatix.Export.WriteFile inst = new Weldatix.Export.WriteFile();
                        bool ok = inst.WriteToFile(saveFileDialog.FileName, context.m_doc);
                        if (ok)
                            return IRhinoCommand.result.success;
                        else
                            return IRhinoCommand.result.failure;
                    }
                    // A dismissed dialog returns cancel and leaves lastExportPath untouched.
                    return IRhinoCommand.result.cancel;
                }
                else
                {
                    // Scripted repeat: rewrites the stored path without asking.
                    Weldatix.Export.WriteFile inst = new Weldatix.Export.WriteFile();
                    bool ok = inst.WriteToFile(lastExportPath, context.m_doc);
                    if (ok)
                        return IRhinoCommand.result.success;
                    else
                        return IRhinoCommand.result.failure;
                }
            }
            catch (Exception ex)
            {
                // The stack trace is saved as error.txt next to lastExportPath, and the message
                // box names that file.
                MessageBox.Show(string.Format("Error message: {0} for stack trace check {1}", ex.Message, Path.Combine(Path.GetDirectoryName(lastExportPath), "error.txt")), "File saving error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(lastExportPath), "error.txt"), ex.Message + ex.StackTrace);
                return IRhinoCommand.result.failure;
            }            
        }

    }
}
