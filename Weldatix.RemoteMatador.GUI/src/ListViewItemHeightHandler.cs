using System;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Item height request
    /// </summary>
    /// <param name="sender">Sender of this event => VirtualListView</param>
    /// <param name="pos">The vertical position</param>
    /// <param name="it">The item</param>
    /// <returns>The Height</returns>
    public delegate int ListViewItemHeightHandler(Object sender, int pos, ListViewItem it);
}
