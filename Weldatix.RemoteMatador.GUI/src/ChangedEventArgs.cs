using System;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Data of a ChangedEventHandler event.
    /// </summary>
    public class ChangedEventArgs : EventArgs
    {
    }
}
