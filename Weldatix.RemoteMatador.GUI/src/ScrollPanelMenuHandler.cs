using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// idx gives the position the menu was opened for, along with the mouse data.
    /// </summary>
    public delegate void ScrollPanelMenuHandler(Object sender, int idx, MouseEventArgs e);
}
