/*
 * Extension methods that pass through to a control's BackColorStyle, plus a snapshot of the
 * cursor's screen position and event-local position; ResumePosition moves the cursor back to the
 * saved screen point.
 */
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    public static class Control2Extender
    {
        public static void SetBackColorStyle(this Control c, Color bgColor) {
            c.BackColorStyle = bgColor;
        }

        public static Color GetBackColorStyle(this Control c)
        {
            return c.BackColorStyle;
        }
    }

    public class CursorPosition
    {
        public Point ScreenPos;
        public Point LocalPos;
        public int X { get { return LocalPos.X; } }
        public int Y { get { return LocalPos.Y; } }

        public void ResumePosition() {
            Cursor.Position = ScreenPos;
        }
    }

    public class CursorHelper
    {
        public static CursorPosition CursorPosition(MouseEventArgs evt) {
            CursorPosition c = new CursorPosition();
            // Cursor.Position is read at call time, so it may differ from where the mouse event
            // happened.
            c.ScreenPos = Cursor.Position;
            c.LocalPos = evt.Location;
            return c;
        }
    }
}
