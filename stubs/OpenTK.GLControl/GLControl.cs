// Stand-in for OpenTK.GLControl (the package is not served): a plain WinForms control that stands
// where the OpenGL surface would be. It creates no GL context; SwapBuffers has nothing to present,
// so whatever the control's own paint draws is what shows.
using System.Windows.Forms;
using OpenTK.Graphics;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        readonly GraphicsMode format;

        public GLControl(GraphicsMode mode)
        {
            format = mode;
        }

        public void SwapBuffers()
        {
        }
    }
}
