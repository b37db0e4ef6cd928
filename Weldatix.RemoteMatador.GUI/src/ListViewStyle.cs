using System.Drawing.Drawing2D;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Explicit values keep the numbers fixed if members are reordered.
    /// </summary>
    public enum ListViewStyle
    {
        BorderLine=0,
        BorderRightClosed=1
    }

    /// <summary>
    /// Alone is 0 and so the default value.
    /// </summary>
    public enum ListViewStylePosition
    {
        Alone=0,
        Left=1,
        Middle=2,
        Rigth=3
    }
}
