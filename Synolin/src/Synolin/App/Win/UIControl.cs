/*
 * Hosts the application's OpenGL-rendered interface inside a Windows Forms control and bridges it
 * to a GUIContext. Mouse, keyboard, resize, focus and paint events are forwarded to the context,
 * with mouse positions in screen coordinates. Two thread-pool timers poll flags that the context
 * clears through a callback when it queues work: one runs UI work off the UI thread under a lock,
 * and the other marshals main work onto the UI thread. The control also supplies cursors, native
 * dialogs that marshal to the UI thread when needed, screen and scaling queries, and forwarding to
 * a shared inspector.
 */
using Synolin.Forms;
using log4net;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Weldatix;

namespace Synolin.App.Win
{
    
    public class UIControl : OpenTK.GLControl, Synolin.Forms.UISystemInformation, UIFileDialogProvider
        , Synolin.Forms.UICursor, Weldatix.Window.InspectorProvider
    {
        #region Constants and Enums
        /// <summary>
        /// Index values passed to GDI's GetDeviceCaps: the logical vertical resolution and the
        /// physical desktop vertical resolution, whose ratio GetScalingFactor reports.
        /// </summary>
        public enum DeviceCap : int
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117
        }
        public enum Bool : int
        {
            False = 0,
            True = 1
        }
        #endregion

        public System.Drawing.Rectangle PrimaryScreen { get => Screen.PrimaryScreen.Bounds; }
        public System.Drawing.Rectangle[] AllScreens { get => Screen.AllScreens.Select(X => X.Bounds).ToArray(); }
        public System.Drawing.Point Position { get => System.Windows.Forms.Cursor.Position; set => System.Windows.Forms.Cursor.Position = value; }
        public System.Drawing.Rectangle Clip { get => System.Windows.Forms.Cursor.Clip; set => System.Windows.Forms.Cursor.Clip = value; }

        /// <summary>
        /// Cursor loaded from an embedded icon and used when the pointer should be hidden. It stays
        /// null if the resource is absent or fails to load.
        /// </summary>
        System.Windows.Forms.Cursor noCursor = null;

        ILog log = log4net.LogManager.GetLogger("UIControl");
        bool DebugMode = false;
        public GUIContext guiContext = null;

        System.Threading.Timer timer_paint;
        System.Threading.Timer timer_ui;
        System.Threading.Timer timer_main;
        bool gfxValid = true;
        /// <summary>
        /// These flags are true when nothing is pending. The context's callback sets one to false
        /// to request work, and the matching tick sets it back to true once the context reports
        /// that work done.
        /// </summary>
        bool invokeValid_main = true;
        bool invokeValid_ui = true;
        bool autoFinish = true;
        bool autoSwapBuffers = true;
        bool autoCheckErrors = true;
        /// <summary>
        /// False until the constructor finishes, so the Resize event raised by setting Size there
        /// is not passed to the context.
        /// </summary>
        bool eventActive = false;

        public System.Action<int, int, bool> OnBackgroundMouseButtonEvent;

        ErrorCode errorCode;
        private OpenFileDialog openFileDialog = new OpenFileDialog();
        private SaveFileDialog saveFileDialog = new SaveFileDialog();
        private FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

        /// <summary>
        /// Requests a framebuffer with 8 bits per color channel plus alpha, a 24-bit depth buffer,
        /// an 8-bit stencil buffer and the given number of antialiasing samples for the window. The
        /// separate UI sample count goes to the context.
        /// </summary>
        public UIControl(int window_antialiasSamples, int UI_antialiasSamples, float fontAlfaFactor, float font_winform_to_gl, String[] args) : base(new GraphicsMode(new ColorFormat(8, 8, 8, 8), 24, 8, window_antialiasSamples))
        {
            this.Name = "UIControl";
            this.Location = new System.Drawing.Point(0, 0);
            this.TabIndex = 0;
            this.Resize += new System.EventHandler(this.ReshapeView);
            this.VisibleChanged += new System.EventHandler(SmartOpenglControl_VisibleChanged);

            this.MouseDown += new MouseEventHandler(this.SmartOpenglControl_MouseDown);
            this.MouseUp += new MouseEventHandler(this.SmartOpenglControl_MouseUp);
            this.MouseMove += new MouseEventHandler(this.SmartOpenglControl_MouseMove);
            this.MouseClick += new MouseEventHandler(this.SmartOpenglControl_MouseClick);
            this.MouseDoubleClick += new MouseEventHandler(this.SmartOpenglControl_MouseDoubleClick);
            this.KeyDown += new KeyEventHandler(this.SmartOpenglControl_KeyDown);
            this.KeyUp += new KeyEventHandler(this.SmartOpenglControl_KeyUp);
            this.KeyPress += new KeyPressEventHandler(this.SmartOpenglControl_KeyPress);
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.SmartOpenglControl_PreviewKeyDown);
            this.MouseLeave += new EventHandler(this.SmartOpenglControl_MouseLeave);
            this.MouseWheel += new MouseEventHandler(this.SmartOpenglControl_MouseWheel);
            

            try
            {
                System.IO.Stream str = this.GetType().Assembly.GetManifestResourceStream("Synolin.App.Win.NoCursor.ico");
                if (str != null)
                {
                    noCursor = new System.Windows.Forms.Cursor(str);
                }
            }
            catch
            {

            }
            
            Disposed += (e, m) =>
            {

            };
            
                // Both timers fire on thread-pool threads, first after one second and then every
                // 10 ms. The null checks in the ticks cover calls that arrive before guiContext is
                // assigned below, and each timer is disposed when the control is disposed.
                timer_ui = new System.Threading.Timer(new System.Threading.TimerCallback(Tick_ui), this, 1000, 10);
                Disposed += (e, m) => { timer_ui.Dispose(); };
            
            
                timer_main = new System.Threading.Timer(new System.Threading.TimerCallback(Tick_main), this, 1000, 10);
                Disposed += (e, m) => { timer_main.Dispose(); };
            
            
            // The first callback repaints the control. The third marks main-thread work pending
            // when its flag is true and UI work pending otherwise; Tick_main or Tick_ui then picks
            // that work up.
            guiContext = new GUIContext(() =>
            {
                Invalidate();
            }, (gfxInvalidate) =>
            {

            }, (mainTask) =>
            {
                if (mainTask)
                    invokeValid_main = false;
                else
                    invokeValid_ui = false;
            }, this, this, this, this, UI_antialiasSamples, fontAlfaFactor, font_winform_to_gl, args);

            this.Size = guiContext.CurrentRootSize();

            eventActive = true;

        }

        /// <summary>
        /// Converts the control's Location through PointToScreen and passes the result to the
        /// context.
        /// </summary>
        public void OnLocationChanged(System.Drawing.Point loc)
        {
            System.Drawing.Point current = this.PointToScreen(this.Location);
            guiContext.OnLocationChanged(current);
        }

        /// <summary>
        /// Plain and Shift-modified arrow keys count as input keys, so Windows Forms delivers them
        /// to KeyDown instead of using them to move focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Shift | Keys.Left:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Right:
                case Keys.Shift | Keys.Down: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    if (e.Shift)
                    {

                    }
                    else
                    {

                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a Yes/No message box and returns true only for Yes.
        /// </summary>
        public bool AskNativeDialog(string title, string message)
        {
            if (System.Windows.Forms.MessageBox.Show(message, title, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        public void OnFirstVisible()
        {
            guiContext.OnFirstVisible();
        }

        /// <summary>
        /// Runs queued UI work on the timer's thread-pool thread rather than the UI thread. When
        /// InvokeCall_UI returns false the flag stays false, so the next tick calls it again;
        /// gfxValid is set after every attempt that got the lock.
        /// </summary>
        private void Tick_ui(Object state)
        {
            if (guiContext == null)
                return;
            if (invokeValid_ui)
                return;
            // A call that outlasts the 10 ms period is not started again by the next tick meanwhile.
            if (!System.Threading.Monitor.TryEnter(timer_ui))
                return;
            if (guiContext.InvokeCall_UI())
            {
                invokeValid_ui = true;
            }
            System.Threading.Monitor.Exit(timer_ui);
            gfxValid = true;
        }
        /// <summary>
        /// Main work must run on the UI thread, so a tick from the pool re-enters this method there
        /// through a blocking Invoke. The flag is checked again there in case an earlier call
        /// already finished the work. As with UI work, a false result leaves the request pending
        /// for the next tick.
        /// </summary>
        private void Tick_main(Object state)
        {
            if (guiContext == null)
                return;
            if (invokeValid_main)
                return;
            else
            {
                if (this.InvokeRequired)
                {
                    Invoke(new TickHandler(Tick_main), state);
                }
                else
                {
                    if (!invokeValid_main)
                    {
                        if (guiContext.InvokeCall_Main())
                        {
                            invokeValid_main = true;
                        }
                        gfxValid = true;
                    }
                }
            }

        }


        /// <summary>
        /// X comes from the current cursor position and Y from the event location converted to
        /// screen coordinates. The context's return value is not acted on.
        /// </summary>
        private void SmartOpenglControl_MouseDoubleClick(System.Object sender, MouseEventArgs e)
        {
            int btn = (int)e.Button;
            if (!guiContext.MouseDoubleClick(btn, System.Windows.Forms.Cursor.Position.X, this.PointToScreen(e.Location).Y, e.Delta, e.Clicks))
            {
            }
        }

        /// <summary>
        /// Both coordinates come from the current cursor position, which is already in screen
        /// coordinates.
        /// </summary>
        private void SmartOpenglControl_MouseClick(System.Object sender, MouseEventArgs e)
        {
            int btn = (int)e.Button;
            if (!guiContext.MouseClick(btn, System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y, e.Delta, e.Clicks))
            {

            }
        }

        private delegate void TickHandler(Object state);
        /// <summary>
        /// These members hide the Control versions of the same names and forward to them, so calls
        /// made through a UIControl reference reach the standard behavior.
        /// </summary>
        public new void Invoke(System.Delegate m, params object[] pars)
        {
            (this as System.Windows.Forms.Control).Invoke(m, pars);
        }
        public new void Invalidate()
        {
            (this as System.Windows.Forms.Control).Invalidate();
        }
        public new void Update()
        {
            (this as System.Windows.Forms.Control).Update();
        }
        public void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// The context is disposed before the base control. The timers are disposed by the Disposed
        /// handlers the constructor registered, which the base disposal raises when disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            guiContext.Dispose(disposing);
            if (disposing)
            {

            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

        }

        public void SetCursor(bool show)
        {
        }
        /// <summary>
        /// The stream's contents are not read: null selects the default cursor, and any other
        /// stream selects the hidden cursor.
        /// </summary>
        public void SetCursor(System.IO.Stream c)
        {
            if (c == null)
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            else
                System.Windows.Forms.Cursor.Current = noCursor;
        }
        /// <summary>
        /// In the designer the control paints its back color and stretches any background image
        /// over the client area, without touching OpenGL. At run time the context renders and the
        /// back buffer is swapped to show the frame. Any exception is logged as an error, and the
        /// paint ends without rethrowing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (DebugMode)
                    log.Debug("START OPENGL  RENDER");

                if (this.DesignMode)
                {
                    e.Graphics.Clear(this.BackColor);
                    if (this.BackgroundImage != null)
                        e.Graphics.DrawImage(this.BackgroundImage,
                            this.ClientRectangle, 0, 0, this.BackgroundImage.Width, this.BackgroundImage.Height, GraphicsUnit.Pixel);
                    e.Graphics.Flush();
                    return;
                }

                guiContext.Render(e.Graphics);
                if (DebugMode)
                    log.Debug("FINISH");

                if (autoFinish)
                {
                }
                if (DebugMode)
                    log.Debug("SWAP");
                if (autoSwapBuffers)
                {
                    this.SwapBuffers();
                }

                if (DebugMode)
                    log.Debug("END RENDER");

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Hands the new client width and height to the context once construction has finished.
        /// </summary>
        protected void ReshapeView(System.Object sender, System.EventArgs e)
        {
            if (eventActive)
            {
                guiContext.Resize(Width, Height);
            }
        }

        /// <summary>
        /// Exceptions thrown while processing a window message are logged at debug level and
        /// swallowed, so one failing message does not end the message loop.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                log.Debug(ex.ToString());
            }
        }

        private void SmartOpenglControl_MouseLeave(System.Object sender, System.EventArgs e)
        {
            SetCursor(true);
        }

        /// <summary>
        /// Client coordinates are converted to screen coordinates before reaching the context;
        /// mouse up, move and wheel use the same conversion. The button is passed as the integer
        /// value of MouseButtons.
        /// </summary>
        private void SmartOpenglControl_MouseDown(System.Object sender, MouseEventArgs e)
        {
            System.Drawing.Point p = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
            int btn = (int)e.Button;
            if (!guiContext.MouseDown(btn, p.X, p.Y, e.Delta, e.Clicks))
            {

            }
        }

        private void SmartOpenglControl_MouseUp(System.Object sender, MouseEventArgs e)
        {
            System.Drawing.Point p = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
            int btn = (int)e.Button;
            if (!guiContext.MouseUP(btn, p.X, p.Y, e.Delta, e.Clicks))
            {

            }
        }

        private void SmartOpenglControl_MouseMove(System.Object sender, MouseEventArgs e)
        {
            System.Drawing.Point p = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
            int btn = (int)e.Button;
            if (!guiContext.MouseMove(btn, p.X, p.Y, e.Delta, e.Clicks))
            {

            }
        }
        private void SmartOpenglControl_MouseWheel(System.Object sender, MouseEventArgs e)
        {

            System.Drawing.Point p = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
            int btn = (int)e.Button;
            if (!guiContext.MouseWheel(btn, p.X, p.Y, e.Delta, e.Clicks))
            {

            }
        }

        private void SmartOpenglControl_PreviewKeyDown(System.Object sender, PreviewKeyDownEventArgs e)
        {
            guiContext.PreviewKeyDown((int)e.KeyCode, (int)e.Modifiers);
        }


        /// <summary>
        /// With Control held, C, X, V and A suppress the following KeyPress, so the control
        /// characters these combinations produce are not also passed to the context as typed
        /// characters. The context still receives the KeyDown.
        /// </summary>
        private void SmartOpenglControl_KeyDown(System.Object sender, KeyEventArgs e)
        {
            guiContext.KeyDown((int)e.KeyCode, (int)e.Modifiers);

            if ((e.Control) && (e.KeyCode == Keys.C || e.KeyCode == Keys.X || e.KeyCode == Keys.V || e.KeyCode == Keys.A))
            {
                e.SuppressKeyPress = true;
            }
        }

        private void SmartOpenglControl_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            guiContext.KeyPress(e.KeyChar);
        }

        private void SmartOpenglControl_KeyUp(System.Object sender, KeyEventArgs e)
        {
            guiContext.KeyUp((int)e.KeyCode, (int)e.Modifiers);
        }

        private void InitializeComponent()
        {
            this.Name = "UIControl";
        }

        /// <summary>
        /// When called from a thread other than the UI thread, this method re-enters itself on the
        /// UI thread through a blocking Invoke and returns that result. The tuple holds the
        /// DialogResult as an integer, OK being 1, together with the chosen file name, or an empty
        /// string when the dialog was not confirmed. With multiselect, only the first selected name
        /// is returned.
        /// </summary>
        public System.Tuple<int, string> OpenFile(string title, string filter, int filterIndex, string defaultExt, bool multiselect, string filename)
        {
            if (this.InvokeRequired)
            {
                return (System.Tuple<int, string>)(this as System.Windows.Forms.Control).Invoke(new OpenFileHandler(this.OpenFile), title, filter, filterIndex, defaultExt, multiselect, filename);
            }
            else
            {
                openFileDialog.Title = title;
                openFileDialog.Filter = filter;
                openFileDialog.FilterIndex = filterIndex;
                openFileDialog.FileName = filename;
                openFileDialog.DefaultExt = defaultExt;
                openFileDialog.Multiselect = multiselect;
                DialogResult result = openFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    return new System.Tuple<int, string>((int)result, openFileDialog.FileName);
                }
                else
                    return new System.Tuple<int, string>((int)result, "");
            }
        }


        /// <summary>
        /// Marshals to the UI thread like OpenFile. Both branches return the file name and filter
        /// index currently in the dialog, so callers must check DialogResult to tell a confirmed
        /// path from the initial one.
        /// </summary>
        public SaveFileDialogResult SaveFile(string title, string filter, int filterIndex, string defaultExt, string FileName)
        {
            if (this.InvokeRequired)
            {
                return (SaveFileDialogResult)(this as System.Windows.Forms.Control).Invoke(new SaveFileHandler(this.SaveFile), title, filter, filterIndex, defaultExt, FileName);
            }
            else
            {
                saveFileDialog.Title = title;
                saveFileDialog.Filter = filter;
                saveFileDialog.FilterIndex = filterIndex;
                saveFileDialog.FileName = FileName;
                saveFileDialog.DefaultExt = defaultExt;

                DialogResult result = saveFileDialog.ShowDialog(this);

                if (result == DialogResult.OK)
                {
                    return new SaveFileDialogResult() { FilePath = saveFileDialog.FileName, DialogResult = (int)result, FilterIndex = saveFileDialog.FilterIndex };
                }
                else
                    return new SaveFileDialogResult() { FilePath = saveFileDialog.FileName, DialogResult = (int)result, FilterIndex = saveFileDialog.FilterIndex }; ;
            }
        }

        private delegate Tuple<int, string> OpenFileHandler(string title, string filter, int filterIndex, string defaultExt, bool multiselect, string filename);
        private delegate SaveFileDialogResult SaveFileHandler(string title, string filter, int filterIndex, string defaultExt, string FileName);
        private delegate int SaveFileDialogResultHandler(string filePath, int filterIndex);

        /// <summary>
        /// Marshals to the UI thread like OpenFile. It returns the DialogResult as an integer with
        /// the selected folder, or with an empty string when the dialog was not confirmed.
        /// </summary>
        public System.Tuple<int, string> FolderBrowser(string title, string SelectedPath)
        {
            if (this.InvokeRequired)
            {
                return (System.Tuple<int, string>)(this as System.Windows.Forms.Control).Invoke(new FolderBrowserHandler(this.FolderBrowser), title, SelectedPath);
            }
            else
            {
                folderBrowserDialog.Description = title;
                folderBrowserDialog.SelectedPath = SelectedPath;

                DialogResult result = folderBrowserDialog.ShowDialog(this);

                if (result == DialogResult.OK)
                {
                    return new System.Tuple<int, string>((int)result, folderBrowserDialog.SelectedPath);
                }
                else
                    return new System.Tuple<int, string>((int)result, "");
            }
        }

        private delegate Tuple<int, string> FolderBrowserHandler(string title, string SelectedPath);

        /// <summary>
        /// Marshals to the UI thread, then maps a case-sensitive name to a standard cursor. "none"
        /// selects the hidden cursor, and an unrecognized name leaves the current cursor unchanged.
        /// </summary>
        public void SetCursor(string name)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Action(() => { SetCursor(name); }));
            }
            else
            {
                if (name == "Default")
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
                else if (name == "SizeNWSE")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNWSE;
                else if (name == "SizeNESW")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNESW;
                else if (name == "Hand")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
                else if (name == "AppStarting")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.AppStarting;
                else if (name == "WaitCursor")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                else if (name == "Arrow")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                else if (name == "Cross")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Cross;
                else if (name == "VSplit")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.VSplit;
                else if (name == "SizeWE")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeWE;
                else if (name == "SizeNS")
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNS;
                else if (name == "none")
                {
                    System.Windows.Forms.Cursor.Current = noCursor;
                }
            }
        }

        private void SmartOpenglControl_VisibleChanged(System.Object sender, System.EventArgs e)
        {
            Weldatix.Graphics.Zeus.Engine.Singleton.Update();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            guiContext.WinLostFocus();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            guiContext.WinLostFocus();
        }

        /// <summary>
        /// Hides or shows the pointer by switching between the hidden and default cursors.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (visible)
                SetCursor("Default");
            else
                SetCursor("none");
        }
        private Weldatix.Window.Forms.FormInspector ins = null;
        
        private delegate void OpenHandler(Weldatix.Window.InspectorForm form, Action onClosing);

        /// <summary>
        /// On the UI thread, creates an inspector window for the given form at location (0, 0) and
        /// shows it without blocking. The optional callback runs after that window closes, and each
        /// call replaces the reference kept in ins.
        /// </summary>
        public void Open(Weldatix.Window.InspectorForm form, Action onClosing)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new OpenHandler(Open), form, onClosing);
            }
            else
            {
                ins = new Weldatix.Window.Forms.FormInspector(this, form);
                this.ins.StartPosition = FormStartPosition.Manual;
                this.ins.Location = new Point(0, 0);
                this.ins.FormClosed += (object s, FormClosedEventArgs e) =>
                {
                    if (onClosing != null)
                        onClosing();
                };
                this.ins.Show();
            }
        }
        /// <summary>
        /// This member and the properties below forward to the shared inspector instance.
        /// </summary>
        public void Add(object control)
        {
            Weldatix.Window.Forms.Inspector.Singleton.Add(control);
        }

        public object Selected { get => Weldatix.Window.Forms.Inspector.Singleton.Selected; }
        public object Current { get => Weldatix.Window.Forms.Inspector.Singleton.Current; }
        public System.Drawing.Rectangle Misure { get => Weldatix.Window.Forms.Inspector.Singleton.Misure; }

        public StackFrame[] Find(object c)
        {
            return Weldatix.Window.Forms.Inspector.Singleton.Find(c).stackFrames;
        }

        /// <summary>
        /// Forwards to whatever handler is assigned to OnBackgroundMouseButtonEvent.
        /// </summary>
        public void OnBackgroundMouseButton(int x, int y, bool isDown)
        {
            OnBackgroundMouseButtonEvent(x, y, isDown);
        }

        /// <summary>
        /// Moves the parent control to the rectangle's location at once, while the size goes to the
        /// context as a resize request.
        /// </summary>
        public void SetWinBound(System.Drawing.Rectangle rect)
        {
            this.Parent.Location = rect.Location;
            guiContext.AskResize(rect.Size.Width, rect.Size.Height);
        }

        /// <summary>
        /// An empty rectangle returns the system working area. Otherwise the parent's bounds are
        /// clipped to the working area of the display holding most of the rectangle, less 20 pixels
        /// on the right and 40 at the bottom, and only those two edges are divided by RenderScale.
        /// Example: working area 0,0,1920,1040 with the parent at 100,50 sized 800 by 600 and
        /// RenderScale 1 gives right 880 and bottom 610, so the result is 100,50,780,560. With
        /// RenderScale 2 those edges become 440 and 305, giving 340 by 255.
        /// </summary>
        public System.Drawing.Rectangle GetWorkingArea(System.Drawing.Rectangle rect)
        {
            if (rect == System.Drawing.Rectangle.Empty)
                return SystemInformation.WorkingArea;
            float scale_factor = 1.0f / this.guiContext.RenderScale;
            Rectangle wa1 = Screen.GetWorkingArea(rect);
            Rectangle r2 = new Rectangle(this.Parent.Location, new Size(this.Parent.Width, this.Parent.Height));
            int x = Math.Max(r2.Left, wa1.X);
            int y = Math.Max(r2.Top, wa1.Y);
            int rw = (int)(scale_factor * (Math.Min(wa1.Right, r2.Right) - 20));
            int rh = (int)(scale_factor * (Math.Min(wa1.Bottom, r2.Bottom) - 40));
            return new Rectangle(x, y, rw - x, rh - y);
        }

        /// <summary>
        /// Divides the physical desktop height by the logical height that GDI reports for the
        /// screen; for example, 1440 physical over 960 logical gives 1.5. The same factor is
        /// returned for both axes.
        /// </summary>
        public float[] GetScalingFactor()
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();

            int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            int PhysicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            float ScreenScalingFactor = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;
            float dpiX, dpiY;
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = graphics.DpiX;
                dpiY = graphics.DpiY;
            }

            return new float[] { ScreenScalingFactor, ScreenScalingFactor };
        }

        /// <summary>
        /// Win32 GetDeviceCaps from gdi32, queried with the DeviceCap indices above.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
