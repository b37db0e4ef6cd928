using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Method that handles the image in the ContextMenu and uses its size, 
    /// the size has to be changed if the image is scaled in order for aligning the item text
    /// </summary>
    /// <param name="sender">Sender of this event => ColumnHeader</param>
    /// <param name="menu"></param>
    /// <param name="item">The item calling for the image</param>
    /// <param name="size">The image size, will be used for aligning the text</param>
        /// <returns>The eventual image</returns>
    public delegate Image ContextMenuImageHandler(Object sender,  Menu menu, MenuItem item, ref Size size);
}
