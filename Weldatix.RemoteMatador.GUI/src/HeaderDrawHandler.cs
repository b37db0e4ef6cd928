using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Fires if header of the col should be drawn
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="col">The column which have to be painted</param>
    /// <param name="g">The UIGraphics object to paint</param>
    /// <param name="bound">The rectangle where the header should be drawn in</param>
    /// <param name="font">The font to draw with</param>
    public delegate void HeaderDrawHandler(Object sender, Column col, UIGraphics g, Rectangle bound, Font font);
}
