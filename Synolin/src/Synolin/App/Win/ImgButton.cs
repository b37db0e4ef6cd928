using System;
using System.Drawing;
using System.Windows.Forms;

namespace Synolin.App.Win
{
    /// <summary>
    /// Button drawn from ImageManager's images: the normal, mouse-over and pushed variants of
    /// ImageName, and the normal one while its form is not active.
    /// </summary>
    public class ImgButton : Control
    {
        private bool over = false;
        private bool pushed = false;

        /// <summary>
        /// While true, ImageNameFlash is drawn instead of ImageName.
        /// </summary>
        public bool Flashing { get; set; }
        public string ImageName { get; set; }
        public string ImageNameFlash { get; set; }
        public bool MouseOverStateEnabled { get; set; }
        /// <summary>
        /// A toggled button is drawn pushed.
        /// </summary>
        public bool Toggled { get; set; }
        /// <summary>
        /// True stretches the image over the button, false draws it at its own size.
        /// </summary>
        public bool ImageResize { get; set; }
        /// <summary>
        /// Like Button.DialogResult: a click sets it on the form, unless it is None.
        /// </summary>
        public DialogResult DialogResult { get; set; }

        public ImgButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BtnState state = BtnState.Normal;
            Form form = FindForm();
            if (form != null && Form.ActiveForm != form)
                state = BtnState.Inactive;
            else if (pushed || Toggled)
                state = BtnState.Pushed;
            else if (over && MouseOverStateEnabled)
                state = BtnState.MouseOver;

            Image img = ImageManager.Singleton.Get(Flashing ? ImageNameFlash : ImageName, state);
            if (img == null)
                return;
            if (ImageResize)
                e.Graphics.DrawImage(img, ClientRectangle);
            else
                e.Graphics.DrawImageUnscaled(img, 0, 0);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            over = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            over = false;
            pushed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pushed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pushed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            Form form = FindForm();
            if (form != null && DialogResult != DialogResult.None)
                form.DialogResult = DialogResult;
            base.OnClick(e);
        }
    }
}
