using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Occures if ListViewItem should be drawn
    /// </summary>
    /// <param name="sender">Sender of this event => ListView</param>
    /// <param name="col">The column to be drawn</param>
    /// <param name="item">The item to be drawn</param>
    /// <param name="subIdx">Index of the subitem of col to be drawn</param>
    /// <param name="g"></param>
    /// <param name="bound">The item rectangle</param>
    /// <param name="font">Font to be used</param>
    public delegate void ItemDrawHandler( Object sender, Column col, ListViewItem item, int subIdx, UIGraphics  g, Rectangle bound, Font font);
}
