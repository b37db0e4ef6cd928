namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// This interface aim for MainNavigationBar.
    /// </summary>
    public interface SubMenuHandler
    {
        /// <summary>
        /// Raised with MenuItemHandler; its menuItem argument is ignored when the local context
        /// menu opens.
        /// </summary>
        event MenuItemHandler MenuItemOpen;
    }
}
