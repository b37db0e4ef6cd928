/*
 * A thin progress indicator derived from ControlBase. Setting Value repaints the control when it
 * is visible. Painting fills a vertical gradient bar whose width is Value's share of Maximum, over
 * a one pixel line along the bottom edge. With ShowOnlyWork on, nothing is drawn at zero or at
 * completion, so the bar shows only while work is in progress.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Weldatix.RemoteMatador.GUI
{
    public class ProgressBar : ControlBase
    {
        private static SolidBrush backBrush = new SolidBrush(Color.FromArgb(100, 50, 50, 50));
        private static SolidBrush brush = new SolidBrush(Color.FromArgb(100, 10, 10, 50));
        
        private int pos;
        private int lastPos = 0;
        private int lastX = 0; 
        private int max = 100;
        private bool showOnlyWork = true;

        public int Value
        {
            get
            {
                return pos;
            }
            set
            {
                // Skipping equal values avoids redundant repaints.
                if (pos == value)
                    return;


                lastPos = pos;
                pos = value;
                if (pos == 0)
                {
                    lastPos = 0;
                    lastPos = 0;
                }

                if (base.Visible)   
                    Invalidate();
                
            }

        }
        public int Maximum { get { return max; } set { max = value; } }

        public bool ShowOnlyWork 
        {
            get { return showOnlyWork; } 
            set { showOnlyWork = value; } 
        }

        public ProgressBar()
        {
            lastPos = 0;
            this.UpdateRenderStyles(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // && binds tighter than ||, so this draws whenever pos is positive, and with
            // showOnlyWork it also requires pos to be below max.
            if (pos > 0 && !showOnlyWork || showOnlyWork && pos > 0 && pos < max)
            {
                // Example: pos 50, max 200 and Width 400 give 0.25 × 400 = 100 pixels.
                int curPos = (int)((float)pos / (float)max * (float)Width);


                e.Graphics.FillRectangle(backBrush, 0, Height - 1, Width, 1);

                //create Linear gradient brush
                LinearGradientBrush br = new LinearGradientBrush(new Rectangle(0, 0, 1, Height),

                               Color.FromArgb(50, 10, 10, 50), Color.FromArgb(100, 10, 10, 50), 90.0F, false);

                Rectangle r = new Rectangle(0, 0, curPos, Height);


                // At 90 degrees the brush fades from alpha 50 at the top to alpha 100 at the
                // bottom, the same for every column of the bar.
                e.Graphics.FillRectangle(br, r);

                // The brush is created on each paint and disposed here to release its GDI+
                // resource.
                br.Dispose();
                
                lastX = curPos;
            }
        }
    }
}
