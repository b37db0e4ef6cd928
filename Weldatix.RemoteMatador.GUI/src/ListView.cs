using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's list view: a header row and item rows, each cell painted by DefaultItemDraw. A click
    /// selects a row; with CheckBoxes, a click in the check column of the first cell toggles it.
    /// </summary>
    public class ListView : ControlBase
    {
        public static int CheckColumnSize = 20;

        public SolidBrush bgColor = Colors.ListViewItemBackBrush;
        public SolidBrush bgColor_sel = Colors.ListViewItemSelectedBackBrush;
        public SolidBrush bgColor_o = Colors.ListViewItemOverBackBrush;
        public SolidBrush fgColor = Colors.ListViewItemForeSelectBrush;
        public SolidBrush fgColor_sel = new SolidBrush(Colors.ListViewItemSelectedForeColor);
        public SolidBrush fgColor_o = Colors.ListViewItemForeSelectBrush;
        public bool Selectable = true;
        public bool CheckBoxes = false;
        public bool drawBounds = true;
        public int LeftMargin = 2;
        public int CellPaddingSize = 2;
        public int ItemHeight = 20;

        public List<Column> Columns = new List<Column>();
        public List<ListViewItem> Items = new List<ListViewItem>();

        private DefaultItemDraw itemDraw;

        public ListView()
        {
            // The check images of DefaultItemDraw come from this assembly.
            if (ImageManager.Singleton.Get("active") == null)
            {
                ImageManager.Singleton.ImportImage(this, "Weldatix.RemoteMatador.GUI.active.png", "active");
                ImageManager.Singleton.ImportImage(this, "Weldatix.RemoteMatador.GUI.inactive.png", "inactive");
            }
            BackColor = Colors.ListViewBackColor;
            itemDraw = new DefaultItemDraw(this);
        }

        public void DrawString(UIGraphics g, string text, Font font, SolidBrush brush, Rectangle rect, HorizontalAlignment alignment, int padding)
        {
            StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
            sf.LineAlignment = StringAlignment.Center;
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.Alignment = alignment == HorizontalAlignment.Right ? StringAlignment.Far
                : alignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            rect.Inflate(-padding, 0);
            g.DrawString(text, font, brush, rect, sf);
            sf.Dispose();
        }

        private int RowAt(int y)
        {
            int row = y / ItemHeight - 1;
            return row >= 0 && row < Items.Count ? row : -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            UIGraphics g = new UIGraphics(e.Graphics);
            int x = 0;
            foreach (Column col in Columns)
            {
                Rectangle h = new Rectangle(x, 0, col.Width, ItemHeight);
                g.FillRectangle(Colors.ListViewHeaderBackBrush, h);
                DrawString(g, col.Text, Font, Colors.ListViewHeaderForeBrush, h, col.TextAlignment, CellPaddingSize);
                g.DrawLine(Colors.ListViewBorderPen, h.Left, h.Bottom - 1, h.Right, h.Bottom - 1);
                x += col.Width;
            }
            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem item = Items[i];
                x = 0;
                for (int c = 0; c < Columns.Count && c < item.SubItems.Count; c++)
                {
                    Rectangle bound = new Rectangle(x, (i + 1) * ItemHeight, Columns[c].Width, ItemHeight - 1);
                    // The first cell's text starts after the margin, the check column and the row
                    // image; the other cells are drawn from their left edge.
                    int startXOffset = -1;
                    if (c == 0)
                        startXOffset = LeftMargin + (CheckBoxes ? CheckColumnSize : 0) + (item.Image != null ? item.Image.Width : 0);
                    itemDraw.ItemDrawHandler(Columns[c], item, c, g, bound, Font, startXOffset);
                    x += Columns[c].Width;
                }
            }
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int row = RowAt(e.Y);
            for (int i = 0; i < Items.Count; i++)
                Items[i].OverSelected = i == row;
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (ListViewItem item in Items)
                item.OverSelected = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int row = RowAt(e.Y);
            if (row < 0) return;
            ListViewItem item = Items[row];
            if (CheckBoxes && e.X >= LeftMargin && e.X < LeftMargin + CheckColumnSize)
                item.CheckState = item.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            else if (Selectable)
                foreach (ListViewItem it in Items)
                    it.Selected = it == item;
            Invalidate();
        }
    }
}
