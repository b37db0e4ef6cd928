/*
 * A borderless main window hosts a UIControl filling its client area and supplies the title-bar
 * behaviour itself: dragging, corner resizing, minimize, a three-step maximize button and close.
 * At construction it sets up console and rolling-file logging and initialises the toolkit. It then
 * reads a few settings from a style file, creates the control and connects its mouse, size and
 * clipboard events. Size changes are requested from the control's guiContext with AskResize and
 * applied when it raises OnSizeChanged. The fields normalLoc and normalSize hold the Normal-mode
 * bounds that the close button saves.
 */
using log4net;
using OpenTK;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Weldatix.Graphics.Zeus;
using Weldatix.Window;
using Weldatix.Window.Inspector;
using Weldatix.Window.Style;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.ComponentModel;
using System.Security.Policy;

namespace Synolin.App.Win
{
    public class MainForm : Form
    {
        /// <summary>
        /// Location of the window while in Normal mode; restored when leaving full maximize and
        /// saved on close.
        /// </summary>
        private Point normalLoc;
        /// <summary>
        /// Size of the window while in Normal mode; updated from OnSizeChanged only when
        /// windowSizeMode is Normal, so maximized sizes never overwrite it.
        /// </summary>
        private Size normalSize;
        private ILog log = LogManager.GetLogger("MainForm");
        private UIControl ctrl;

        private WindowSizeMode windowSizeMode = WindowSizeMode.Normal;
        private bool isActive = false;
        
        private bool mouse_is_down = false;

        /// <summary>
        /// Form location captured at mouse-down; a drag adds the cursor's travel since then to this
        /// point.
        /// </summary>
        private Point mouse_pos = default(Point);
        /// <summary>
        /// Cursor screen position at mouse-down, the origin for the drag delta.
        /// </summary>
        private Point screen_mouse_pos = default(Point);

        /// <summary>
        /// The window corner that stays put during a corner resize, taken at mouse-down from the
        /// mode chosen by the last hover.
        /// </summary>
        private Point fixedCorner;
        /// <summary>
        /// Set on every hover while no button is down, so a mouse-down acts on whatever region the
        /// cursor was last over.
        /// </summary>
        private MoveResizeMode moveResizeMode = MoveResizeMode.None;

        private ImgButton imageButtonClose;
        private ImgButton imageButtonResize;


        private ImgButton imageButtonMax;
        private ImgButton imageButtonMin;

        /// <summary>
        /// Height in client pixels of the top band that drags the window.
        /// </summary>
        int HeaderHeight = 34;

        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_XBUTTONDOWN = 0x20B;

        private const UInt16 XBUTTON1 = 0x0001;
        private const UInt16 XBUTTON2 = 0x0002;

        /// <summary>
        /// Last cursor position handled during a drag; repeated events at the same point are
        /// skipped.
        /// </summary>
        private Point current_pos;

        private System.ComponentModel.IContainer components = null;

        public MainForm(string[] args)
        {
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

            InitializeComponent();
            this.Icon = ImageManager.Singleton.LogoIcon;
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // A console appender is configured first, so logging works even if the file appender
            // below fails.
            var consoleAppender = new log4net.Appender.ConsoleAppender();
            consoleAppender.Layout = new log4net.Layout.PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
            log4net.Config.BasicConfigurator.Configure(consoleAppender);

            try
            {
                var hier = log4net.LogManager.GetRepository() as log4net.Repository.Hierarchy.Hierarchy;
                var root = hier.Root;

                // Rolls log/Synolin.log at 2MB and keeps up to 10 old files; any exception here is
                // swallowed, leaving console logging only.
                var appFileAppender = new log4net.Appender.RollingFileAppender();
                appFileAppender.Name = "MainFileAppender";
                appFileAppender.File = "log/Synolin.log";
                appFileAppender.AppendToFile = true;
                appFileAppender.MaximumFileSize = "2MB";
                appFileAppender.MaxSizeRollBackups = 10;
                appFileAppender.Layout = new log4net.Layout.PatternLayout("%d [%t] %p-%m (%c{1}:%L)%n");
                appFileAppender.ActivateOptions();
                root.AddAppender(appFileAppender);
            }
            catch (Exception)
            {
            }

            // The toolkit is initialised before UIControl is constructed.
            ToolkitOptions options = new ToolkitOptions();
            options.Backend = PlatformBackend.PreferNative;
            Toolkit.Init(options);

            int windowsAntialias = 0;
            int uiAntialias = 0;
            float UIGLScalingFactor = 1.0f;
            float fontWF2GLScale = 0f;
            // Missing style file leaves the defaults above: no antialiasing, scale 0 and the
            // form's default background.
            string file = FileFinder.FindStyleFile(new string[] { "Synolin.css" });
            if (File.Exists(file))
            {
                string text = File.ReadAllText(file);
                // Each setting is the trimmed text between the key and the next semicolon; for
                // "window-antialias: 4;" the value starts 17 characters after the key, which is
                // the key's length, giving "4".
                int pos = text.IndexOf("window-antialias:");
                int pos2 = text.IndexOf(";", pos + 1);
                int.TryParse(text.Substring(pos + 17, pos2 - pos - 17).Trim(), out windowsAntialias);
                pos = text.IndexOf("ui-antialias:");
                pos2 = text.IndexOf(";", pos + 1);
                int.TryParse(text.Substring(pos + 13, pos2 - pos - 13).Trim(), out uiAntialias);
                pos = text.IndexOf("font-winform-to-gl:");
                pos2 = text.IndexOf(";", pos + 1);
                // The en-GB culture makes '.' the decimal separator, so "1.5" parses as one and a
                // half whatever the machine's locale.
                float.TryParse(text.Substring(pos + 19, pos2 - pos - 19).Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out fontWF2GLScale);

                pos = text.IndexOf("window-background-color");
                pos2 = text.IndexOf(";", pos + 1);
                // Skips the key plus two characters, which assumes a colon and one space after it.
                string bkColor = text.Substring(pos + 25, pos2 - pos - 25).Trim();
                // Drops the first four characters and the last one, so "rgb(10,20,30)" becomes
                // "10,20,30" and splits into three components.
                string[] i = bkColor.Substring(4,bkColor.Length-5).Split(',');

                this.BackColor = Color.FromArgb(Convert.ToInt32(i[0]), Convert.ToInt32(i[1]), Convert.ToInt32(i[2]));
            }
            ctrl = new UIControl(windowsAntialias, uiAntialias, UIGLScalingFactor, fontWF2GLScale, args);

            ctrl.Dock = DockStyle.Fill;
            ctrl.guiContext.OnSizeChanged += GuiContext_OnSizeChanged;

            // Passes the control's screen origin, not the form's, whenever the window moves.
            LocationChanged += (sender, e) => { ctrl.OnLocationChanged(ctrl.PointToScreen(new Point(0, 0))); };

            this.Controls.Add(ctrl);
            // Mouse presses the control reports on its background start and end a move or resize
            // as if they were left clicks.
            ctrl.OnBackgroundMouseButtonEvent += (x, y, isDown) =>
            {
                if (isDown) MoveResize_MouseDown(this, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                else MoveResize_MouseUp(this, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            };

            imageButtonResize.MouseDown += ImageButtonResize_MouseDown;
            imageButtonResize.MouseMove += MoveResize_MouseMove;
            imageButtonResize.MouseUp += MoveResize_MouseUp;

            ctrl.MouseMove += Ctrl_MouseMove;
            ctrl.MouseDown += Ctrl_MouseDown;
            ctrl.MouseUp += Ctrl_MouseUp;


            // Asks the control for the initial form size; the actual resize arrives back through
            // GuiContext_OnSizeChanged.
            ctrl.guiContext.AskResize(Size.Width, Size.Height);

            ClipboardManager.GetDataFromClipboard += ClipboardManager_GetDataFromClipboard;
            ClipboardManager.SetDataToClipboard += ClipboardManager_SetDataToClipboard;
        }

        /// <summary>
        /// Clipboard requests from ClipboardManager are marshalled onto the form's thread with
        /// Invoke before touching the Clipboard.
        /// </summary>
        private void ClipboardManager_SetDataToClipboard(string format, object data)
        {
            if (this.InvokeRequired)
                Invoke(new Action(() => { ClipboardManager_SetDataToClipboard(format, data); }));
            else
                Clipboard.SetData(format, data);
        }

        /// <summary>
        /// Invoke is synchronous, so a caller on another thread gets the clipboard data as the
        /// return value.
        /// </summary>
        private object ClipboardManager_GetDataFromClipboard(string format)
        {
            if (this.InvokeRequired)
                return Invoke(new ClipboardManager.GetDataHandler(ClipboardManager_GetDataFromClipboard), format);
            else
            {
                var res = Clipboard.GetData(format);
                return res;
            }
        }

        /// <summary>
        /// Applies a size the control has settled on; called back after AskResize and possibly from
        /// another thread.
        /// </summary>
        void GuiContext_OnSizeChanged(Size size)
        {
            if (this.InvokeRequired)
            {
                Invoke(new Action(() => { GuiContext_OnSizeChanged(size); }));
            }
            else
            {
                // Only Normal-mode sizes are remembered, so a maximized size never becomes the
                // restore size.
                if (windowSizeMode == WindowSizeMode.Normal)
                {
                    normalSize = size;
                    normalLoc = this.Location;
                }

                this.Size = size;
            }
        }

        private void InitializeComponent()
        {
            this.imageButtonResize = new ImgButton();
            this.imageButtonMin = new ImgButton();
            this.imageButtonMax = new ImgButton();
            this.imageButtonClose = new ImgButton();

            this.SuspendLayout();
            // 
            // imageButtonResize
            // 
            this.imageButtonResize.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.imageButtonResize.DialogResult = System.Windows.Forms.DialogResult.None;
            this.imageButtonResize.Flashing = false;
            this.imageButtonResize.ImageName = "resize";
            this.imageButtonResize.ImageNameFlash = "";
            this.imageButtonResize.Location = new System.Drawing.Point(420, 332);
            this.imageButtonResize.MouseOverStateEnabled = true;
            this.imageButtonResize.Name = "imageButtonResize";
            this.imageButtonResize.Size = new System.Drawing.Size(10, 10);
            this.imageButtonResize.TabIndex = 1;
            this.imageButtonResize.TabStop = false;
            this.imageButtonResize.Text = "imageButton1";
            this.imageButtonResize.Toggled = false;

            // 
            // imageButtonMin
            // 
            this.imageButtonMin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.imageButtonMin.DialogResult = System.Windows.Forms.DialogResult.None;
            this.imageButtonMin.Flashing = false;
            this.imageButtonMin.ImageName = "win_min";
            this.imageButtonMin.ImageNameFlash = "";
            this.imageButtonMin.Location = new System.Drawing.Point(352, 3);
            this.imageButtonMin.MouseOverStateEnabled = true;
            this.imageButtonMin.Name = "imageButtonMin";
            this.imageButtonMin.Size = new System.Drawing.Size(16, 16);
            this.imageButtonMin.TabIndex = 1;
            this.imageButtonMin.TabStop = false;
            this.imageButtonMin.Toggled = false;
            this.imageButtonMin.ImageResize = true;
            this.imageButtonMin.Click += new System.EventHandler(imageButtonMinimize_Click);

            // 
            // imageButtonMax
            // 
            this.imageButtonMax.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.imageButtonMax.DialogResult = System.Windows.Forms.DialogResult.None;
            this.imageButtonMax.Flashing = false;
            this.imageButtonMax.ImageName = "win_fit";
            this.imageButtonMax.ImageNameFlash = "";
            this.imageButtonMax.Location = new System.Drawing.Point(376, 3);
            this.imageButtonMax.MouseOverStateEnabled = true;
            this.imageButtonMax.Name = "imageButtonMax";
            this.imageButtonMax.Size = new System.Drawing.Size(16, 16);
            this.imageButtonMax.TabIndex = 2;
            this.imageButtonMax.TabStop = false;
            this.imageButtonMax.Toggled = false;
            this.imageButtonMax.ImageResize = true;
            this.imageButtonMax.Click += new System.EventHandler(imageButtonMax_Click);
            // 
            // imageButtonClose
            // 
            this.imageButtonClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.imageButtonClose.DialogResult = System.Windows.Forms.DialogResult.None;
            this.imageButtonClose.Flashing = false;
            this.imageButtonClose.ImageName = "win_close";
            this.imageButtonClose.ImageNameFlash = "";
            this.imageButtonClose.Location = new System.Drawing.Point(403, 3);
            this.imageButtonClose.MouseOverStateEnabled = true;
            this.imageButtonClose.Name = "imageButtonClose";
            this.imageButtonClose.Size = new System.Drawing.Size(16, 16);
            this.imageButtonClose.TabIndex = 3;
            this.imageButtonClose.TabStop = false;
            this.imageButtonClose.Toggled = false;
            this.imageButtonClose.ImageResize = true;
            this.imageButtonClose.Click += new System.EventHandler(this.imageButtonClose_Click);

            // 
            // MainForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(430, 342);
            this.Controls.Add(this.imageButtonResize);
            this.Controls.Add(this.imageButtonMin);
            this.Controls.Add(this.imageButtonMax);
            this.Controls.Add(this.imageButtonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Synolin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.SizeChanged += new System.EventHandler(this.FormBase_SizeChanged);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Guards OnFirstVisible so it runs once, although VisibleChanged also fires when the form
        /// is hidden.
        /// </summary>
        bool first = true;

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (first)
            {
                first = false;
                ctrl.OnFirstVisible();
            }
        }

        /// <summary>
        /// The title-bar buttons are invalidated so they repaint whenever the form gains or loses
        /// focus.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            this.imageButtonClose.Invalidate();
            this.imageButtonResize.Invalidate();
            this.imageButtonMin.Invalidate();
            this.imageButtonMax.Invalidate();
            isActive = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            this.imageButtonClose.Invalidate();
            this.imageButtonResize.Invalidate();
            this.imageButtonMin.Invalidate();
            this.imageButtonMax.Invalidate();
            isActive = false;
        }

        void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            
        }

        private void imageButtonMinimize_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Each click advances one step: Normal, then filling the primary screen's working area at
        /// (0,0), then WindowState Maximized, then back to Normal with the saved bounds.
        /// </summary>
        private void imageButtonMax_Click(object sender, EventArgs e)
        {
            switch (windowSizeMode)
            {
                case WindowSizeMode.Normal:
                    // The mode is changed before AskResize, so the resulting OnSizeChanged does
                    // not overwrite normalSize with the working-area size.
                    windowSizeMode = WindowSizeMode.MaximalizedWithTaskbar;
                    normalSize = this.Size;
                    normalLoc = this.Location;
                    this.Location = new Point(0, 0);
                    ctrl.guiContext.AskResize(Screen.PrimaryScreen.WorkingArea.Size.Width, Screen.PrimaryScreen.WorkingArea.Size.Height);
                    break;
                case WindowSizeMode.MaximalizedWithTaskbar:
                    windowSizeMode = WindowSizeMode.Maximalized;
                    this.WindowState = FormWindowState.Maximized;
                    break;
                case WindowSizeMode.Maximalized:
                    windowSizeMode = WindowSizeMode.Normal;
                    this.WindowState = FormWindowState.Normal;
                    // Restores the size saved before maximizing, then the location.
                    ctrl.guiContext.AskResize(normalSize.Width, normalSize.Height);
                    this.Location = normalLoc;
                    break;
            }

            // Pumps pending messages so the size change lands before the resize grip is shown or
            // hidden; the grip and corner resizing exist only in Normal mode.
            Application.DoEvents();
            imageButtonResize.Visible = (windowSizeMode == WindowSizeMode.Normal);
        }

        private void imageButtonClose_Click(object sender, EventArgs e)
        {
            // Saves the Normal-mode bounds, not the current ones, so a maximized window is stored
            // at its restore size.
            this.ctrl.guiContext.SaveWinBound(new Rectangle(normalLoc, normalSize));
            Close();
        }

        private void labelTitle_MouseEnter(object sender, EventArgs e)
        {
            mouse_is_down = false;
        }

        /// <summary>
        /// Forces a bottom-right resize regardless of the mode the last hover chose.
        /// </summary>
        private void ImageButtonResize_MouseDown(object sender, MouseEventArgs e)
        {
            moveResizeMode = MoveResizeMode.BottomRight;
            MoveResize_MouseDown(sender, e);
        }

        void Ctrl_MouseMove(object sender, MouseEventArgs e)
        {
            MoveResize_MouseMove(this, e);
        }

        void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            MoveResize_MouseDown(this, e);
        }

        void Ctrl_MouseUp(object sender, MouseEventArgs e)
        {
            MoveResize_MouseUp(this, e);
        }


        /// <summary>
        /// Records the start of a gesture; it may be called from the control's background event on
        /// another thread, hence the Invoke.
        /// </summary>
        private void MoveResize_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => { MoveResize_MouseDown(sender, e); }));
                return;
            }

            mouse_pos = this.Location;
            screen_mouse_pos = Cursor.Position;
            mouse_is_down = true;

            
            // The fixed corner is opposite the dragged one; for BottomRight it is the form's
            // top-left, so only the size changes.
            switch (moveResizeMode)
            {
                case MoveResizeMode.TopLeft:
                    fixedCorner = new Point(this.Location.X + this.Width, this.Location.Y + this.Height);
                    break;
                case MoveResizeMode.TopRight:
                    fixedCorner = new Point(this.Location.X, this.Location.Y + this.Height);
                    break;
                case MoveResizeMode.BottomLeft:
                    fixedCorner = new Point(this.Location.X + this.Width, this.Location.Y);
                    break;
                case MoveResizeMode.BottomRight:
                    fixedCorner = new Point(this.Location.X, this.Location.Y);
                    break;
            }
        }

        private void MoveResize_MouseUp(object sender, MouseEventArgs e)
        {
            if (!mouse_is_down)
                return;

            // A release ends the gesture; without mouse_is_down set nothing happens.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => { MoveResize_MouseUp(sender, e); }));
                return;
            }

            mouse_is_down = false;
            this.Refresh();
            Cursor.Current = Cursors.Default;
        }

        private void MoveResize_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouse_is_down)
            {
                // Skips events where the cursor has not moved, such as ones raised after the
                // window itself moved under it.
                if (current_pos == Cursor.Position)
                    return;
                current_pos = Cursor.Position;

                Point currOsd = this.PointToClient(current_pos);

                float f = 1.0f;

                // Example drag: form at (100,50), pressed at screen (120,60), cursor now at
                // (150,70) gives delta (30,10) and a new location of (130,60).
                var delta = new Point(current_pos.X - screen_mouse_pos.X, current_pos.Y - screen_mouse_pos.Y);

                switch (moveResizeMode)
                {
                    case MoveResizeMode.TopLeft:
                        this.Location = current_pos;
                        // The new size is the distance from the cursor, now the top-left, to the
                        // fixed bottom-right corner.
                        ctrl.guiContext.AskResize(fixedCorner.X - this.Location.X, fixedCorner.Y - this.Location.Y);
                        break;
                    case MoveResizeMode.TopRight:
                        this.Location = new Point(this.Location.X, current_pos.Y);
                        ctrl.guiContext.AskResize(currOsd.X, fixedCorner.Y - this.Location.Y);
                        break;
                    case MoveResizeMode.BottomLeft:
                        this.Location = new Point(current_pos.X, this.Location.Y);
                        ctrl.guiContext.AskResize(fixedCorner.X - current_pos.X, current_pos.Y - fixedCorner.Y);
                        break;
                    case MoveResizeMode.BottomRight:
                        // The cursor's client position is the new size: cursor at client (500,400)
                        // requests 500 by 400.
                        ctrl.guiContext.AskResize(currOsd.X, currOsd.Y);
                        break;
                    case MoveResizeMode.Move:
                        Point newLoc = new Point(mouse_pos.X + (int)(f * delta.X), mouse_pos.Y + (int)(f * delta.Y));
                        this.Location = newLoc;
                        // A move in Normal mode is the place the close button saves.
                        if (windowSizeMode == WindowSizeMode.Normal)
                            normalLoc = newLoc;
                        // Pumps messages so the window repaints while being dragged.
                        Application.DoEvents();
                        break;
                }
            }
            else
            {
                // While no button is down, the hovered region picks the next gesture and sets a
                // matching diagonal resize cursor.
                moveResizeMode = GetMoveResizeMode();
                if (moveResizeMode == MoveResizeMode.TopLeft || moveResizeMode == MoveResizeMode.BottomRight)
                    Cursor.Current = Cursors.SizeNWSE;
                else if (moveResizeMode == MoveResizeMode.TopRight || moveResizeMode == MoveResizeMode.BottomLeft)
                    Cursor.Current = Cursors.SizeNESW;
            }
        }

        /// <summary>
        /// Corner regions are tested before the header, so the 5-pixel top corners resize instead
        /// of dragging; corners count only while the resize grip is visible, which is only in
        /// Normal mode.
        /// </summary>
        private MoveResizeMode GetMoveResizeMode()
        {
            Point cursor = Control.MousePosition;
            cursor = this.PointToClient(cursor);

            if (imageButtonResize.Visible)
            {
                if (cursor.X < 5 && cursor.Y < 5)
                    return MoveResizeMode.TopLeft;

                // The bottom-right zone matches the grip's size, 10 by 10 pixels as set up in
                // InitializeComponent.
                if (cursor.X >= this.Width-imageButtonResize.Width && cursor.Y >= this.Height-imageButtonResize.Height)
                    return MoveResizeMode.BottomRight;

                if (cursor.X >= this.Width-5 && cursor.Y < 5)
                    return MoveResizeMode.TopRight;

                if (cursor.X < 5 && cursor.Y >= this.Height-5)
                    return MoveResizeMode.BottomLeft;
            }

            // Anything else in the top 34 pixels drags the window; the rest of the form does
            // nothing.
            if (cursor.Y < HeaderHeight)
                return MoveResizeMode.Move;

            return MoveResizeMode.None;
        }


        /// <summary>
        /// Keeps the resize grip 1 pixel in from the bottom-right corner; a 430 by 342 form puts a
        /// 10 by 10 grip at (419,331).
        /// </summary>
        void FormBase_SizeChanged(object sender, EventArgs e)
        {
            imageButtonResize.Location = new Point(this.Width-imageButtonResize.Width - 1, this.Height-imageButtonResize.Height - 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The gestures a mouse press can start: none, moving the window, or resizing from one of
        /// four corners.
        /// </summary>
        enum MoveResizeMode : byte
        {
            None,
            Move,
            TopLeft,
            TopRight,
            BottomLeft, 
            BottomRight
        }

    }
}
