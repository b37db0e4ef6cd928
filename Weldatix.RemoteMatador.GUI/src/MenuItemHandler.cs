using System;

namespace Weldatix.RemoteMatador.GUI
{
    /// <param name="menuItem">This param will be ignored when open the Local ContextMenu</param>
    public delegate void MenuItemHandler(Object sender, Object menuItem, System.Windows.Forms.MouseEventArgs e);
}
