namespace Synolin.Forms
{
    /// <summary>
    /// Answer of UIFileDialogProvider.SaveFile: the chosen path, the DialogResult as an int and the
    /// filter index the user left selected.
    /// </summary>
    public class SaveFileDialogResult
    {
        public string FilePath;
        public int DialogResult;
        public int FilterIndex;
    }
}
