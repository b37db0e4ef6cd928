using System;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Fires if header of the col is clicked
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="col">The column which was clicked</param>
    /// <param name="bound">The rectangle of the header</param>
    /// <param name="ev">The mouse event data</param>
    public delegate void HeaderClickHandler(Object sender, Column col, Rectangle bound, System.Windows.Forms.MouseEventArgs ev);
}
