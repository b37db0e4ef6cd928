using System;

using log4net;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Class used to apply an operation when the user select an option in a context menu strip.
    /// </summary>
    public class ContextMenuHandlerOption
    {
        /// <summary>
        /// What to change.
        /// </summary>
        public object item;
        /// <summary>
        /// Type of property to be changed.
        /// </summary>
        public ContextMenuHandlerOptionType Type;
        /// <summary>
        /// Value to be applied
        /// </summary>
        public object val;
        /// <summary>
        /// Fields are stored as given with no checks; item and val may be null, and how Type
        /// applies val is left to the handler.
        /// </summary>
        public ContextMenuHandlerOption(object item, ContextMenuHandlerOptionType Type, object val)
        {
            this.item = item;
            this.Type = Type;
            this.val = val;
        }
    }
}
