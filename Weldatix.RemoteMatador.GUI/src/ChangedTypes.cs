namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Indicate the change type that will occur in ColType.
    /// For example, Column width changed.
    /// 
    /// </summary>
    public enum ChangedTypes
    {
        /// <summary>
        /// The entire tree will be redrawn.
        /// </summary>
        GeneralInvalidate = 0,
        /// <summary>
        /// Subitem changed, it will affect controls
        /// </summary>
        SubItemChanged = 1,
        /// <summary>
        /// Complete item changed, it will affect controls
        /// </summary>
        ItemChanged = 2,
        /// <summary>
        /// Child item changed, it will affect controls
        /// </summary>
        ItemCollectionChanged = 3,
        /// <summary>
        /// Column changed, it will affect controls
        /// </summary>
        ColumnChanged = 4,
        /// <summary>
        /// Column order changed, it will affect controls
        /// </summary>
        ColumnCollectionChanged = 5,
        /// <summary>
        /// Focused item changed, focused style
        /// </summary>
        FocusedChanged = 6,
    }
}
