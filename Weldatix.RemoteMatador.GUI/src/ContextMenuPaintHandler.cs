using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// draws the item, user must call base method first!
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="menu">Menu holding the item</param>
    /// <param name="item">Item to be drawn</param>
    /// <param name="g">UIGraphics object where item should be drawn</param>
    /// <param name="bound">The item retangle which must be drawn in</param>
    /// <param name="selected">True indicated the item is selected</param>
    /// <returns>True if the item should not drawn by the Menu</returns>
    public delegate bool ContextMenuPaintHandler(Object sender, Menu menu, MenuItem item, UIGraphics g, Rectangle bound, bool selected);
}
