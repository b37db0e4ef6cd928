using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Parent side of the GUI configuration interfaces; it only supplies a prefix string.
    /// </summary>
    public interface IInterfaceCustomizerParent
    {
        string GuiConfigPrefix { get; }
    }

    /// <summary>
    /// Lets configuration code check whether a control is disabled and see where it sits in its
    /// parent.
    /// </summary>
    public interface IInterfaceCustomizedControl
    {
        /// <summary>
        /// Indicate whether this control is disabled by GUI config
        /// </summary>
        bool DisabledByConfig { get; }

        /// <summary>
        /// The relative position of Control
        /// </summary>
        Point Location { get; }

        /// <summary>
        /// Which control contains this instance.
        /// </summary>
        Control Parent { get; }
    }
}
