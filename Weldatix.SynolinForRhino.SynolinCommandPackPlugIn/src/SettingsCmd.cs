/*
 * Registers the SynolinSettings command, which shows FormSettings modally. It returns Success
 * however the dialog is closed, because each option is already applied as it is changed.
 */
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Weldatix.Open3D.Storage;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    public class SettingsCmd : Rhino.Commands.Command
    {
        public static SettingsCmd Instance { get; private set; }

        public SettingsCmd()
        {
            Instance = this;
        }

        public override string EnglishName
        {
            get { return "SynolinSettings"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            FormSettings fm = new FormSettings();
            fm.ShowDialog();
            return Result.Success;
        }
    }
}
