using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using log4net;
using Weldatix.Window;

namespace Synolin.Forms
{
    /// <summary>
    /// Root of the GUI drawn inside UIControl. It owns the root size (asked for with AskResize,
    /// set by Resize), keeps the window bounds between runs, and holds one line of text that keys
    /// edit and the clipboard shortcuts copy, cut and paste through ClipboardManager. The hosts are
    /// reached only through the provider interfaces.
    /// </summary>
    public class GUIContext
    {
        /// <summary>
        /// The size the host window should take, asked for by AskResize.
        /// </summary>
        public event Action<Size> OnSizeChanged;

        ILog log = LogManager.GetLogger("GUIContext");
        readonly Action invalidate;
        readonly Action<bool> requestInvoke;
        readonly Queue<Action> mainCalls = new Queue<Action>();
        readonly UISystemInformation systemInformation;
        readonly int uiAntialias;
        readonly float uiScale;
        readonly Brush textBrush = new SolidBrush(Synolin.App.Win.Colors.StdForeOverColor);

        Size rootSize;
        Point location;
        Rectangle savedBound = Rectangle.Empty;
        string text = "";

        /// <summary>
        /// Window bounds saved by SaveWinBound, as "x;y;width;height".
        /// </summary>
        public static string WinBoundFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Synolin.winbound"); }
        }

        /// <summary>
        /// uiScale is MainForm's UI-to-GL scaling factor, given back as RenderScale.
        /// </summary>
        public GUIContext(Action invalidate, Action<bool> gfxInvalidate, Action<bool> requestInvoke,
            UISystemInformation systemInformation, UIFileDialogProvider fileDialogProvider, UICursor cursor, InspectorProvider inspectorProvider,
            int uiAntialias, float uiScale, float fontWinformToGl, string[] args)
        {
            this.invalidate = invalidate;
            this.requestInvoke = requestInvoke;
            this.systemInformation = systemInformation;
            this.uiAntialias = uiAntialias;
            this.uiScale = uiScale;
            try
            {
                if (File.Exists(WinBoundFile))
                {
                    string[] v = File.ReadAllText(WinBoundFile).Split(';');
                    savedBound = new Rectangle(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]));
                    rootSize = savedBound.Size;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        public float RenderScale
        {
            get { return uiScale; }
        }

        public Size CurrentRootSize()
        {
            return rootSize;
        }

        /// <summary>
        /// Asks the host for a new size. OnSizeChanged is raised later, from InvokeCall_Main, and
        /// the root takes the size when the host's Resize comes back.
        /// </summary>
        public void AskResize(int w, int h)
        {
            lock (mainCalls)
            {
                mainCalls.Enqueue(() =>
                {
                    Action<Size> h2 = OnSizeChanged;
                    if (h2 != null)
                        h2(new Size(w, h));
                });
            }
            requestInvoke(true);
        }

        public void Resize(int w, int h)
        {
            rootSize = new Size(w, h);
            invalidate();
        }

        public void OnLocationChanged(Point p)
        {
            location = p;
        }

        /// <summary>
        /// Puts the window back where SaveWinBound left it in an earlier run.
        /// </summary>
        public void OnFirstVisible()
        {
            if (savedBound != Rectangle.Empty)
            {
                log.Info("Window bounds restored: " + savedBound);
                systemInformation.SetWinBound(savedBound);
            }
        }

        public void SaveWinBound(Rectangle r)
        {
            try
            {
                File.WriteAllText(WinBoundFile, r.X + ";" + r.Y + ";" + r.Width + ";" + r.Height);
                log.Info("Window bounds saved: " + r);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The root queues no calls for the GL side, so there is never anything left to run.
        /// </summary>
        public bool InvokeCall_UI()
        {
            return true;
        }

        /// <summary>
        /// Runs the calls queued for the host's main thread, in order; true once none is left.
        /// </summary>
        public bool InvokeCall_Main()
        {
            while (true)
            {
                Action a;
                lock (mainCalls)
                {
                    if (mainCalls.Count == 0)
                        return true;
                    a = mainCalls.Dequeue();
                }
                a();
            }
        }

        // The root holds no child controls, so no mouse event is taken: each returns false.
        public bool MouseDown(int button, int x, int y, int delta, int clicks) { return false; }
        public bool MouseUP(int button, int x, int y, int delta, int clicks) { return false; }
        public bool MouseMove(int button, int x, int y, int delta, int clicks) { return false; }
        public bool MouseWheel(int button, int x, int y, int delta, int clicks) { return false; }
        public bool MouseClick(int button, int x, int y, int delta, int clicks) { return false; }
        public bool MouseDoubleClick(int button, int x, int y, int delta, int clicks) { return false; }

        public void PreviewKeyDown(int key, int modifiers)
        {
        }

        /// <summary>
        /// Ctrl+C copies the text, Ctrl+X cuts it and Ctrl+V adds the clipboard's text at its end.
        /// </summary>
        public void KeyDown(int key, int modifiers)
        {
            if (modifiers != (int)Keys.Control)
                return;
            if (key == (int)Keys.C || key == (int)Keys.X)
            {
                ClipboardManager.SetData(DataFormats.Text, text);
                if (key == (int)Keys.X)
                    text = "";
            }
            else if (key == (int)Keys.V)
            {
                text += ClipboardManager.GetData(DataFormats.Text) as string;
            }
            invalidate();
        }

        public void KeyUp(int key, int modifiers)
        {
        }

        /// <summary>
        /// Backspace removes the last character; other control characters are ignored.
        /// </summary>
        public void KeyPress(char c)
        {
            if (c == '\b')
            {
                if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
            else if (!char.IsControl(c))
                text += c;
            invalidate();
        }

        public void WinLostFocus()
        {
        }

        public void Render(System.Drawing.Graphics g)
        {
            g.SmoothingMode = uiAntialias > 0 ? SmoothingMode.AntiAlias : SmoothingMode.None;
            g.TextRenderingHint = uiAntialias > 0 ? TextRenderingHint.AntiAlias : TextRenderingHint.SystemDefault;
            g.DrawString(text, Control.DefaultFont, textBrush, 8, 8);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
                textBrush.Dispose();
        }
    }
}
