using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

using Weldatix.Export;
using Weldatix.Open3D.Storage;


namespace SynolinForRhino
{
    /// <summary>
    /// Lets the user pick the Synolin folder again even when one is already stored or the default
    /// exists.
    /// </summary>
    public class SettingsCmd : Rhino.Commands.Command
    {
           public SettingsCmd()
           {
               Instance = this;
           }

           public static SettingsCmd Instance
        {
            get; private set;
        }

           public override string EnglishName
        {
            get { return "SynolinSettings"; }
        }

           protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
           {
               // The forced call skips the default-folder shortcut and always shows the picker.
               ExportCommon.SelectSynolinPath(true);

               return Rhino.Commands.Result.Success;
           }
    }
}
