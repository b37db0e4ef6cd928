namespace Weldatix.RemoteMatador.GUI{
    /// <summary>
    /// csNone comes first, so it is the default value.
    /// </summary>
    public enum ColumnStates
{
        /// <summary>
        /// column is normal beside sorting, resizing etc
        /// </summary>
    csNone,
        /// <summary>
        /// column is pressed
        /// </summary>
    csPressed,
        /// <summary>
        /// column is active
        /// </summary>
    csHot
}
}
