using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Enumeration which contains known Keyboard Events
    /// </summary>
    public enum KeyboardEvents
    {
        /// <summary>
        /// Values match the Windows key-down, key-up and system-key message ids.
        /// </summary>
        KeyDown = 0x100,
        KeyUp = 0x101,
        SystemKeyDown = 0x104,
        SystemKeyUp = 0x105
    }
}
