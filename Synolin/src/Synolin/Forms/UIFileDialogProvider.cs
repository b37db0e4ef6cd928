using System;

namespace Synolin.Forms
{
    /// <summary>
    /// Native Open / Save / Folder dialogs for the GUI. Results carry the DialogResult as an int.
    /// </summary>
    public interface UIFileDialogProvider
    {
        Tuple<int, string> OpenFile(string title, string filter, int filterIndex, string defaultExt, bool multiselect, string filename);
        SaveFileDialogResult SaveFile(string title, string filter, int filterIndex, string defaultExt, string FileName);
        Tuple<int, string> FolderBrowser(string title, string SelectedPath);
    }
}
