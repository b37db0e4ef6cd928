/*
 * Paints a flat progress bar itself: a white track with faint white edge lines, then a red fill
 * proportional to Value/Maximum, edged with semi-transparent lines in ForeColor.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Weldatix.Installer
{
    public class SynolinProgresBar : ProgressBar
    {
        private Pen alphaBack = new Pen(Color.FromArgb(100, Color.White));
        
        public SynolinProgresBar() 
        {
            // UserPaint makes Windows Forms route painting through OnPaint instead of drawing the
            // native bar.
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen alpha = new Pen(Color.FromArgb(100, this.ForeColor));

            Rectangle rec = this.ClientRectangle;

            // For example, a client width of 200 with Value 30 and Maximum 100 gives a 60-pixel
            // fill.
            float width = (rec.Width * ((float)this.Value / (float)this.Maximum));

            e.Graphics.FillRectangle(Brushes.White, new RectangleF(0, 1 , rec.Width, rec.Height -2));

            e.Graphics.DrawLine(alphaBack, 1, 0, rec.Width - 2, 0);
            e.Graphics.DrawLine(alphaBack, 1, rec.Height -1, rec.Width - 2, rec.Height - 1);

            e.Graphics.FillRectangle(Brushes.Red, new RectangleF(0, 1 , width, rec.Height -2));

            e.Graphics.DrawLine(alpha, 1, 0, width - 2, 0);
            e.Graphics.DrawLine(alpha, 1, rec.Height -1, width - 2, rec.Height - 1);
        }   
    }
}
