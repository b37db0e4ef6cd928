using System.Drawing;
using System.Drawing.Drawing2D;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The drawing surface the kit's renderers paint on, over a System.Drawing.Graphics.
    /// </summary>
    public class UIGraphics
    {
        private Graphics g;

        public UIGraphics(Graphics g)
        {
            this.g = g;
        }

        /// <summary>
        /// Rectangle with corners rounded by radius (clipped to half the shorter side).
        /// </summary>
        private static GraphicsPath RoundPath(RectangleF r, float radius)
        {
            GraphicsPath p = new GraphicsPath();
            float d = System.Math.Min(2 * radius, System.Math.Min(r.Width, r.Height));
            if (d <= 0)
            {
                p.AddRectangle(r);
                return p;
            }
            p.AddArc(r.Left, r.Top, d, d, 180, 90);
            p.AddArc(r.Right - d, r.Top, d, d, 270, 90);
            p.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
            p.AddArc(r.Left, r.Bottom - d, d, d, 90, 90);
            p.CloseFigure();
            return p;
        }

        public void FillRoundRectangle(Brush brush, RectangleF rect, float radius)
        {
            using (GraphicsPath p = RoundPath(rect, radius))
                g.FillPath(brush, p);
        }

        public void DrawRoundRectangle(Pen pen, RectangleF rect, float radius)
        {
            using (GraphicsPath p = RoundPath(rect, radius))
                g.DrawPath(pen, p);
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            g.FillRectangle(brush, rect);
        }

        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            g.DrawRectangle(pen, rect);
        }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            g.DrawLine(pen, x1, y1, x2, y2);
        }

        public void DrawCurve(Pen pen, Point[] points, float tension)
        {
            g.DrawCurve(pen, points, tension);
        }

        public void FillPolygon(Brush brush, PointF[] points)
        {
            g.FillPolygon(brush, points);
        }

        public void DrawImage(Image image, int x, int y, int width, int height)
        {
            g.DrawImage(image, x, y, width, height);
        }

        public void DrawImageUnscaled(Image image, int x, int y)
        {
            g.DrawImageUnscaled(image, x, y);
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layout, StringFormat format)
        {
            g.DrawString(s, font, brush, layout, format);
        }
    }
}
