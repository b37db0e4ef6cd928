using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Abort is passed by reference, so with several handlers each one sees the value left by the
    /// previous one.
    /// </summary>
    public delegate void ScrollBarDotHandler(Object sender, int value, ref bool abort);
}
