extern alias synolin;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using synolin::Synolin.App.Win;
using synolin::Synolin.Forms;
using Xunit;
using SWF = System.Windows.Forms;

namespace Weldatix.Tests.Synolin
{
    // Synolin.exe comes in under the alias "synolin": its Weldatix.Graphics namespace would hide
    // System.Drawing.Graphics from the other tests' Weldatix.Tests namespaces.
    // The windows need an X display (DISPLAY). Startup.Update works on update/ beside the test dlls,
    // where the Installer tests mirror too, hence their collection.
    [Collection("Net")]
    public class SynolinTests
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        // Pumps the window's messages (the size comes back through UIControl's 10 ms timer) until f holds.
        static bool WaitFor(Func<bool> f)
        {
            for (int i = 0; i < 500 && !f(); i++) { SWF.Application.DoEvents(); Thread.Sleep(10); }
            return f();
        }

        static GUIContext Context(MainForm form) => ((UIControl)form.Controls["UIControl"]).guiContext;

        [Fact]
        public void UpdateCopiesTheUpdateFolderOverTheInstall()
        {
            string update = Path.Combine(Base, "update"), file = Path.Combine(Base, "synolin-test.txt");
            if (Directory.Exists(update)) Directory.Delete(update, true);
            Directory.CreateDirectory(update);
            File.WriteAllText(file, "old");
            File.WriteAllText(Path.Combine(update, "synolin-test.txt"), "new");
            Startup.Update();
            Assert.Equal("new", File.ReadAllText(file));
            Assert.Empty(Directory.GetFiles(update));
            File.Delete(file);
        }

        [Fact]
        public void TheWindowTakesItsBackgroundFromSynolinCss()
        {
            using (var form = new MainForm(new string[0]))
                Assert.Equal(Color.FromArgb(65, 65, 67), form.BackColor);
        }

        [Fact]
        public void AskedSizeComesBackThroughTheWindowToTheRoot()
        {
            using (var form = new MainForm(new string[0]))
            {
                form.Show();
                Context(form).AskResize(500, 400);
                Assert.True(WaitFor(() => Context(form).CurrentRootSize() == new Size(500, 400)));
                Assert.Equal(new Size(500, 400), form.Size);
            }
        }

        [Fact]
        public void CloseSavesTheBoundsTheNextWindowOpensWith()
        {
            try
            {
                var form = new MainForm(new string[0]);
                form.Show();
                form.Location = new Point(40, 30);
                Context(form).AskResize(500, 400);
                Assert.True(WaitFor(() => form.Size == new Size(500, 400)));
                // Dragged by its top strip: the handlers read the pointer's place on the screen, so the pointer is put there first.
                SWF.Control ctrl = form.Controls["UIControl"];
                foreach (var (on, x, y) in new[] { ("OnMouseMove", 140, 40), ("OnMouseDown", 140, 40), ("OnMouseMove", 240, 140), ("OnMouseUp", 240, 140) })
                {
                    SWF.Cursor.Position = new Point(x, y);
                    typeof(SWF.Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctrl, new object[] { new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, x - 40, y - 30, 0) });
                }
                Assert.Equal(new Point(140, 130), form.Location);
                SWF.Control close = form.Controls["imageButtonClose"];
                typeof(SWF.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(close, new object[] { EventArgs.Empty });
                Assert.True(form.IsDisposed);

                using (var next = new MainForm(new string[0]))
                {
                    next.Show();
                    Assert.True(WaitFor(() => next.Size == new Size(500, 400)));
                    Assert.Equal(new Point(140, 130), next.Location);
                }
            }
            finally { File.Delete(GUIContext.WinBoundFile); }
        }
    }
}
