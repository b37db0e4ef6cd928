using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// A column of the kit's ListView.
    /// </summary>
    public class Column
    {
        public string Text;
        public int Width;
        public HorizontalAlignment TextAlignment = HorizontalAlignment.Left;

        public Column(string text, int width)
        {
            Text = text;
            Width = width;
        }
    }
}
