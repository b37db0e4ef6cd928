using System;
using System.Drawing;
using System.Windows.Forms;
using Weldatix.RemoteMatador.GUI.Multilanguage;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's label: translates its text when painting, can keep it on one line and can shrink
    /// the font so the text fits the width.
    /// </summary>
    public class Label : ControlBase
    {
        public bool _Translate = true;
        public bool ScaleFont = false;
        public bool WordWrap = true;
        private string styleClass;
        private ContentAlignment textAlign = ContentAlignment.TopLeft;

        public Label()
        {
            // Takes no focus, as a WinForms label: under Mono a refused Tab out of one SmartNumericBox
            // selected the next box's label and left that box pointing at the first box's text box.
            SetStyle(ControlStyles.Selectable, false);
        }

        public ContentAlignment TextAlign
        {
            get { return textAlign; }
            set { textAlign = value; Invalidate(); }
        }

        public void SetStyleClass(string name)
        {
            styleClass = name;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            string text = _Translate ? CultureManager.Main.GetString(Text) : Text;
            TextFormatFlags flags = WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            if (((int)textAlign & 0x444) != 0) flags |= TextFormatFlags.Right;
            else if (((int)textAlign & 0x222) != 0) flags |= TextFormatFlags.HorizontalCenter;
            if (((int)textAlign & 0x700) != 0) flags |= TextFormatFlags.Bottom;
            else if (((int)textAlign & 0x070) != 0) flags |= TextFormatFlags.VerticalCenter;

            Font font = Font;
            if (ScaleFont && !string.IsNullOrEmpty(text))
            {
                // Shrinks in half points until the text fits the width (6 points at least).
                float size = font.Size;
                while (size > 6 && TextRenderer.MeasureText(text, font).Width > ClientSize.Width)
                {
                    size -= 0.5f;
                    if (font != Font) font.Dispose();
                    font = new Font(Font.FontFamily, size, Font.Style);
                }
            }
            TextRenderer.DrawText(e.Graphics, text, font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, flags);
            if (font != Font) font.Dispose();
            base.OnPaint(e);
        }
    }
}
