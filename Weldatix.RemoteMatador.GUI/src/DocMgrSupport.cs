using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The point is local to the given control.
    /// </summary>
    public delegate ToolTipControlDocument ToolTipControlHandler(Control control, Point localPoint);
    /// <summary>
    /// The nullable return lets a handler give no position at all.
    /// </summary>
    public delegate Nullable<Point> ToolTipManagerPositionHandler(ToolTipManager manager, Control control, ToolTipControl tootTipControl);
}
