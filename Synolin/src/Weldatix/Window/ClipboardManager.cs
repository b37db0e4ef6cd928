namespace Weldatix.Window
{
    /// <summary>
    /// The GUI's way to the system clipboard. The host window registers the two handlers, since
    /// only it may touch the clipboard; without a handler GetData gives null and SetData does
    /// nothing.
    /// </summary>
    public static class ClipboardManager
    {
        public delegate object GetDataHandler(string format);
        public delegate void SetDataHandler(string format, object data);

        public static event GetDataHandler GetDataFromClipboard;
        public static event SetDataHandler SetDataToClipboard;

        public static object GetData(string format)
        {
            GetDataHandler h = GetDataFromClipboard;
            return h == null ? null : h(format);
        }

        public static void SetData(string format, object data)
        {
            SetDataHandler h = SetDataToClipboard;
            if (h != null)
                h(format, data);
        }
    }
}
