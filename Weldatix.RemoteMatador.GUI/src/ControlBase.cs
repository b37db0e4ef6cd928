using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Base of the kit's self-painted controls.
    /// </summary>
    public class ControlBase : Control
    {
        public ControlBase()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// Takes the colours of the render style that are set; repaints when invalidate is true.
        /// </summary>
        public void UpdateRenderStyles(bool invalidate)
        {
            Style s = this.GetRenderStyle();
            if (!s.BackgroundColor.IsEmpty) BackColor = s.BackgroundColor;
            if (!s.Color.IsEmpty) ForeColor = s.Color;
            if (invalidate) Invalidate();
        }
    }
}
