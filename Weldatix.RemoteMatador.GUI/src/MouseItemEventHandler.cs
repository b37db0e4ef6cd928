using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Occures on mouse events
    /// </summary>
    /// <param name="sender">Sender of this event => ListViewItem</param>
    /// <param name="item">Item where the event occured</param>
    /// <param name="bound">Bound of the item</param>
    /// <param name="e">EventData</param>
    /// <param name="type">Type of the Action: Left down, Right down, left up etc</param>
    public delegate void MouseItemEventHandler(
        Object sender,
        ListViewItem item,
        Rectangle bound,
        MouseEventArgs e,
        ListViewMouseItemType type);
}
