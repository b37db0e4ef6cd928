using System;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Triggered if properties of the source have changed
    /// </summary>
    /// <param name="source">sender of the event</param>
    /// <param name="e">holding information about the changes</param>
    public delegate void ChangedEventHandler(Object source, ChangedEventArgs e);
}
