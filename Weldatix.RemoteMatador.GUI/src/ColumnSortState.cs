namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Sorting state of the column
    /// </summary>
    public enum ColumnSortState
    {
        /// <summary>
        /// SortedDown is the default value.
        /// </summary>
        SortedDown,
        SortedUp,
    }
}
