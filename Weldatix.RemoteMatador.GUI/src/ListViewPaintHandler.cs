using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Occures if VirtualListView should be  painted
    /// Sets the UIGraphics to Paint on
    /// </summary>
    /// <param name="sender">Sender of this event => VirtualListView</param>
    /// <param name="g"></param>
    public delegate void ListViewPaintHandler(Object sender, UIGraphics g);
}
