namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Mouse action type
    /// </summary>
    public enum ListViewMouseItemType
    {
        /// <summary>
        /// mouse down event
        /// </summary>
        Down,
        /// <summary>
        /// mouse up event
        /// </summary>
        Up,
        /// <summary>
        /// mouse move event
        /// </summary>
        Move,
        /// <summary>
        /// mouse exit event
        /// </summary>
        Exit
    }
}
