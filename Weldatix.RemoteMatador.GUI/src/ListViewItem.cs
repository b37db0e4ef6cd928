using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// A row of the kit's ListView: one sub item per column.
    /// </summary>
    public class ListViewItem
    {
        public class ListViewSubItem
        {
            public string Text;
            public Image Image;

            public ListViewSubItem(string text)
            {
                Text = text;
            }
        }

        public List<ListViewSubItem> SubItems = new List<ListViewSubItem>();
        public bool Selected;
        public bool OverSelected;
        public CheckState CheckState = CheckState.Unchecked;
        public Image Image;

        public ListViewItem(params string[] texts)
        {
            foreach (string t in texts)
                SubItems.Add(new ListViewSubItem(t));
        }
    }
}
