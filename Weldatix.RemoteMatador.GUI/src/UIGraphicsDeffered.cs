using System;
using System.Collections.Generic;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Records drawing calls to be played later on a real surface (a tooltip lays out its content
    /// before its window exists).
    /// </summary>
    public class UIGraphicsDeffered
    {
        private List<Action<Graphics>> calls = new List<Action<Graphics>>();

        public void DrawString(string s, Font font, Brush brush, RectangleF layout, StringFormat format)
        {
            calls.Add(g => g.DrawString(s, font, brush, layout, format));
        }

        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            calls.Add(g => g.DrawString(s, font, brush, x, y));
        }

        public void DrawImage(Image image, int x, int y, int width, int height)
        {
            calls.Add(g => g.DrawImage(image, x, y, width, height));
        }

        /// <summary>
        /// Plays the recorded calls, in order, on g.
        /// </summary>
        public void Draw(Graphics g)
        {
            foreach (Action<Graphics> call in calls)
                call(g);
        }
    }
}
