using System.Drawing;
using System.IO;

namespace Synolin.Forms
{
    /// <summary>
    /// The mouse cursor as the GUI sees it: position, clip, named shapes and visibility.
    /// </summary>
    public interface UICursor
    {
        Point Position { get; set; }
        Rectangle Clip { get; set; }
        void SetCursor(string name);
        void SetCursor(bool show);
        void SetCursor(Stream c);
        void SetVisible(bool visible);
    }
}
