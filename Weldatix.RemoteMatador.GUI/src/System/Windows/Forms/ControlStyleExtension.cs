using System.Drawing;
using System.Runtime.CompilerServices;
using Weldatix.RemoteMatador.GUI;

namespace System.Windows.Forms
{
    /// <summary>
    /// Gives every Control its render style and background colour style.
    /// </summary>
    public static class ControlStyleExtension
    {
        private static readonly ConditionalWeakTable<Control, Style> styles = new ConditionalWeakTable<Control, Style>();

        public static Style GetRenderStyle(this Control c)
        {
            return styles.GetValue(c, k => new Style());
        }

        extension(Control c)
        {
            /// <summary>
            /// The background colour of the control's render style; setting it repaints the control.
            /// </summary>
            public Color BackColorStyle
            {
                get { return c.GetRenderStyle().BackgroundColor; }
                set
                {
                    c.GetRenderStyle().BackgroundColor = value;
                    c.Invalidate();
                }
            }
        }
    }
}
