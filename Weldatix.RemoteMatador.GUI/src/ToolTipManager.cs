using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Shows the tooltip document that a control's handler gives for the point under the mouse
    /// while the mouse rests on the control, and hides it when the mouse leaves.
    /// </summary>
    public class ToolTipManager
    {
        private ToolTipControl current;

        public void SetToolTip(Control control, ToolTipControlHandler handler)
        {
            control.MouseHover += (s, e) => Show(control, handler(control, control.PointToClient(Cursor.Position)));
            control.MouseLeave += (s, e) => Hide();
        }

        /// <summary>
        /// Shows document below and right of the mouse; a null document shows nothing.
        /// </summary>
        public void Show(Control control, ToolTipControlDocument document)
        {
            Hide();
            if (document == null) return;
            current = new ToolTipControl(document);
            current.Location = Cursor.Position + new Size(12, 16);
            current.Show(control.FindForm());
        }

        public void Hide()
        {
            if (current == null) return;
            current.Close();
            current = null;
        }
    }
}
