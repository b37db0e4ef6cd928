/*
 * Adds a command that always opens the folder dialog, skipping the quiet default, and reports
 * success even when the dialog is cancelled.
 */
using System;
using RMA.Rhino;
using System.Windows.Forms;

namespace SynolinMenu
{
    public class SettingsCmd : MRhinoCommand
    {
        public override Guid CommandUUID()
        {
            return new Guid("46F609AE-16E7-4d30-859D-88DC635E7EA1");
        }

        public override string EnglishCommandName()
        {
            return "SynolinSettings";
        }

        public override IRhinoCommand.result RunCommand(IRhinoCommandContext context)
        {
            ExportCommon.SelectSynolinPath(true);
            return IRhinoCommand.result.success;
        }
    }
}
