namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Options in Context menu
    /// </summary>
    public enum ContextMenuHandlerOptionType
    {
        /// <summary>
        /// Explicit values keep the numbers fixed if members are reordered.
        /// </summary>
        MaxRows=0,
        SourceHeader=1
    }
}
