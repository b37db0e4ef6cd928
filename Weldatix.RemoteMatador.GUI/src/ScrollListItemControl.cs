using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Contract for controls placed in a scrolling list. It covers selection state, a minimum
    /// width, mouse-down and drag events, and the margin used to position the control. The list can
    /// only rely on these members and the cleanup method.
    /// </summary>
    public interface ScrollListItemControl
    {
        /// <summary>
        /// Indicate whether this control should be draged
        /// </summary>
        bool Selectable { get; }

        /// <summary>
        /// Indicate whether this control is selected, it's for control highlighted
        /// </summary>
        bool Selected { get; set; }

        /// <summary>
        /// While creating NavigateBar itesm, indicate minimal width 
        /// </summary>
        int MinWidth { get; }

        /// <summary>
        /// userInput Event
        /// </summary>
        event MouseEventHandler ItemMouseDown;
        
        /// <summary>
        /// userInput Event
        /// </summary>
        event DragEventHandler ItemDragEnter;
        
        /// <summary>
        /// userInput Event
        /// </summary>
        event DragEventHandler ItemDragDrop;

        /// <summary>
        /// Required to position the controls within the ScollList
        /// </summary>
        Padding ListMargin { get; set; }

        /// <summary>
        /// Object cleanup
        /// </summary>
        void Dispose2_DisableAll_AllowDrop();
    }
}
