namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Enumeration providing a list of filters to filter the available events
    /// </summary>
    public enum HookTypes
    {
        #region None Options
        
        /// <summary>
        /// Option if no hook should be created
        /// </summary>
        None = -100,

        #endregion

        #region Options specifiying single hooks

        /// <summary>
        /// Keyboard Interface (use HookInfo class)
        /// </summary>
        Keyboard = 2,

        /// <summary>
        /// Mouse Interface (use HookInfo class)
        /// </summary>
        Mouse = 7,

        #endregion

        #region Options specifiying multiple hooks
		
        /// <summary>
        /// Monitors posted messages (use HookInfo class)
        /// </summary>
        Message = 4,
        
        /// <summary>
        /// Hardware events (use HookInfo class)
        /// </summary>
        Hardware = 8,

        /// <summary>
        /// Monitors Shell events (use HookInfo class)
        /// </summary>
        Shell = 10,
        
        /// <summary>
        /// Monitors low-level Keyboard events (use HookInfo class)
        /// </summary>
        KeyboardLL = 13,

        /// <summary>
        /// Monitors low-level Mouse events (use HookInfo class)
        /// </summary>
        MouseLL = 14,

        #endregion
    }
}
