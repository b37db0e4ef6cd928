namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Enumeration which contains known Mouse Events
    /// </summary>
    public enum MouseEvents
    {
        /// <summary>
        /// new mouse position
        /// </summary>
        Move = 0x200,
        /// <summary>
        /// left button down event
        /// </summary>
        LeftButtonDown = 0x201,
        /// <summary>
        /// left button up event
        /// </summary>
        LeftButtonUp = 0x202,
        /// <summary>
        /// right button down event
        /// </summary>
        RightButtonDown = 0x204,
        /// <summary>
        /// right button up event
        /// </summary>
        RightButtonUp = 0x205,
        /// <summary>
        /// Values match the Windows mouse message ids. Double-click and middle-button messages are
        /// not listed.
        /// </summary>
        MouseWheel = 0x20a
    }
}
