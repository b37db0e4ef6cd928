using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Borderless window that shows a ToolTipControlDocument: text, a picture, or the drawing a
    /// TextToImage laid out (HTML is shown as its text).
    /// </summary>
    public class ToolTipControl : Form
    {
        private ToolTipControlDocument document;

        public ToolTipControl(ToolTipControlDocument document)
        {
            this.document = document;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.FromArgb(255, 255, 225);
            Font = FontManager.Singleton.DefaultFont;
            Size size = new Size(document.Width, document.Height);
            if (document.Type == ToolTipControlDocument.ToolTipControlType.String)
                size = TextRenderer.MeasureText(document.Content, Font) + new Size(8, 6);
            ClientSize = size;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            switch (document.Type)
            {
                case ToolTipControlDocument.ToolTipControlType.TextToImage:
                    document.TextToImage.gfx.Draw(e.Graphics);
                    break;
                case ToolTipControlDocument.ToolTipControlType.Image:
                    e.Graphics.DrawImage(document.Image, 0, 0, document.Width, document.Height);
                    break;
                default:
                    TextRenderer.DrawText(e.Graphics, document.Content, Font, ClientRectangle, Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
                    break;
            }
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }
}
