using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's text button (a TextButtonToggleHandler receives it).
    /// </summary>
    public class TextButton : Button
    {
    }
}
