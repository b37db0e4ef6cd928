using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Weldatix.Open3D.Storage;
using Xunit;

namespace Weldatix.Tests.Storage
{
    // Needs a display (DISPLAY, e.g. Xvfb).
    public class FormsTests
    {
        // A progress window as the program hands one to StorageManager.Open.
        class ProgressForm : Form, IFormImportExportProgress
        {
            public event EventHandler Abort;
            public List<string> Log = new List<string>();
            public void CloseForm() { Log.Add("closed"); Close(); }
            public void SetMessage(string message) { Log.Add(message); }
            public void SetProgessTitle(string progressTitle) { Log.Add(progressTitle); }
            public void SetProgress(int percent) { Log.Add(percent + "%"); }
        }

        static string SavedObj()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.obj");
            StorageManager.Singleton.Save(StorageTestData.ThreeLayers(), path);
            return path;
        }

        [Fact]
        public void OpenWithUndefinedModeShowsTheReadOptionsDialog()
        {
            FormReadOptions form = new FormReadOptions();
            bool shown = false;
            form.Shown += delegate { shown = true; form.Close(); };

            ObjectMesh mesh = StorageManager.Singleton.Open(SavedObj(), null, new ReadOptions(), form, null, false, 0);

            Assert.True(shown);
            Assert.Equal(3, mesh.Layers.Count);
        }

        [Fact]
        public void OpenShowsUpdatesAndClosesTheProgressForm()
        {
            ProgressForm progress = new ProgressForm();
            bool shown = false;
            progress.Shown += delegate { shown = true; };

            StorageManager.Singleton.Open(SavedObj(), null, new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), null, progress, false, 0);

            Assert.True(shown);
            Assert.Equal("Import progress:", progress.Log[0]);
            Assert.Contains("100%", progress.Log);
            Assert.Equal("closed", progress.Log[progress.Log.Count - 1]);
        }
    }
}
