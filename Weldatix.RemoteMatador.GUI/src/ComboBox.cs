using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's combo box: shows the selected item and an open arrow; a click lists the items in a
    /// menu, and choosing one selects it.
    /// </summary>
    public class ComboBox : ControlBase
    {
        private object selectedItem;
        private CheckBoxItemCollection items;

        public CheckBoxItemCollection Items { get { return items; } }

        public ComboBox()
        {
            items = new CheckBoxItemCollection(this);
            BackColor = Colors.TextBoxBackColor;
            ForeColor = Colors.TextBoxForeColor;
        }

        /// <summary>
        /// The selected object is kept, so removing another item leaves it selected; CheckBoxItemCollection
        /// sets -1 to clear it.
        /// </summary>
        internal int selectedIndex
        {
            get { return ((System.Collections.IList)items).IndexOf(selectedItem); }
            set { selectedItem = value >= 0 && value < items.Count ? items[value] : null; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; Invalidate(); }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            UIGraphics g = new UIGraphics(e.Graphics);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            g.FillRoundRectangle(new SolidBrush(BackColor), r, 3);
            g.DrawRoundRectangle(Colors.ControlBorderPen, r, 3);
            if (SelectedItem != null)
                TextRenderer.DrawText(e.Graphics, SelectedItem.ToString(), Font, new Rectangle(4, 0, Width - 22, Height), ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            ComponentRenderer.DrawOpenClose(g, Colors.OpenClose, new Point(Width - 15, (Height - 9) / 2 + 1), true);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ContextMenu menu = new ContextMenu();
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                MenuItem mi = new MenuItem(items[i].ToString(), (s, a) => SelectedIndex = index);
                mi.Checked = i == selectedIndex;
                menu.MenuItems.Add(mi);
            }
            menu.Show(this, new Point(0, Height));
        }
    }
}
