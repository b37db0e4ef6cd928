using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Render style of a control: the colours and radius its painting uses. An empty style leaves
    /// the control's own colours in place.
    /// </summary>
    public class Style
    {
        public Color Color { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BorderBottomColor { get; set; }
        public float BorderRadius { get; set; }

        public bool IsEmpty
        {
            get { return Color.IsEmpty && BackgroundColor.IsEmpty && BorderBottomColor.IsEmpty && BorderRadius == 0; }
        }
    }
}
