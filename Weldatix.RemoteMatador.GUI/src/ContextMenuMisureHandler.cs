using System;
using System.Windows.Forms;

using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Messures the width and height of the given item, used for sized based on the item content text, and the current font
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="menu">The ContextMenu holding the item which will be changed</param>
    /// <param name="item">The item which has to be messured</param>
    /// <returns>
    /// The measured size
    /// </returns>
    public delegate Size ContextMenuMisureHandler(Object sender, Menu menu, MenuItem item);
}
