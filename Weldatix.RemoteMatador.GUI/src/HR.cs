/*
 * A bar control held at BarHeight pixels tall, filled in one colour.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    public class HR : System.Windows.Forms.Control
    {
        public int BarHeight = 1;

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            // Every resize snaps the height back, so a new BarHeight value takes effect only at
            // the next size change.
            Height = BarHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            SolidBrush b = new SolidBrush(ForeColor);
            Style s = this.GetRenderStyle();
            // A non-empty render style's Color overrides ForeColor.
            if (!s.IsEmpty)
            {
                b = new SolidBrush(s.Color);
            }

            e.Graphics.FillRectangle(b, ClientRectangle);
        }
    }
}
