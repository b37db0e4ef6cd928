using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Occures if context menu should be displayed, allows to cancel the context menu display,
    /// or change different options (max rows for example)
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="menu"></param>
    /// <returns>If false is returned, the context menu will not openes</returns>
    public delegate bool ContextMenuOpenHandler(Object sender, ContextMenu menu);
}
