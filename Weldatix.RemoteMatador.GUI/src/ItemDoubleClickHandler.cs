using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Occures if item of the list should be clicked
    /// Sets only the point where the item was clicked
    /// </summary>
    /// <param name="sender">Sender of this event => ListView</param>
    /// <param name="it">The clicked item</param>
    /// <param name="bound">The item rectangle</param>
    /// <param name="e">The MouseDown args</param>
    public delegate void ItemDoubleClickHandler(Object sender, ListViewItem it, Rectangle bound,MouseEventArgs  e);
}
