/*
 * Contract for a progress dialog during import or export: the caller sets the title, message and
 * percent, and stops work when Abort fires.
 */
using System;
using System.Windows.Forms;

namespace Weldatix.Open3D.Storage
{
    public interface IFormImportExportProgress
    {
        event EventHandler Abort;
        void CloseForm();
        void SetMessage(string message);
        void SetProgessTitle(string progressTitle);
        void SetProgress(int percent);
        DialogResult ShowDialog();
        void Show();
    }
}
