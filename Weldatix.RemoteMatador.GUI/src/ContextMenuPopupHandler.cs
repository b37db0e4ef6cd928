using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Indicates that the default context menu is opened, method should return the menu name based on the datasource
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="e">Mousevent data</param>
    /// <returns>The item name of the popup menu</returns>
    public delegate string ContextMenuPopupHandler(Object sender, MouseEventArgs e);
}
