using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// This method will be invoked when an item is dragged in App.
    /// In this method, allow item to be draged could be disabled
    /// </summary>
    /// <param name="sender">Sender of this event</param>
    /// <param name="data">The dragged data</param>
    /// <param name="effect">The drag drop effect</param>
    public delegate bool GUIDragHandler(Object sender, ref object data, ref DragDropEffects effect);
}
