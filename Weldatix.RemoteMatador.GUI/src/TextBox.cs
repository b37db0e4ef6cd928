using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's text box: holds the value settings its caller gives (MinValue, MaxValue, ValueType,
    /// DecimalCount), takes its alignment as a ContentAlignment and can be nulled.
    /// </summary>
    public class TextBox : System.Windows.Forms.TextBox
    {
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public bool Nullable { get; set; }
        public TextBoxType ValueType { get; set; } = TextBoxType.String;
        public int DecimalCount { get; set; } = 2;

        public new ContentAlignment TextAlign
        {
            get
            {
                if (base.TextAlign == HorizontalAlignment.Right) return ContentAlignment.MiddleRight;
                if (base.TextAlign == HorizontalAlignment.Center) return ContentAlignment.MiddleCenter;
                return ContentAlignment.MiddleLeft;
            }
            set
            {
                if (((int)value & 0x444) != 0) base.TextAlign = HorizontalAlignment.Right;
                else if (((int)value & 0x222) != 0) base.TextAlign = HorizontalAlignment.Center;
                else base.TextAlign = HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// The text is taken as it is (SmartNumericBox, the only caller, keeps ValueType String); an
        /// empty value nulls a Nullable box.
        /// </summary>
        public string NumericValue
        {
            get { return Text; }
            set
            {
                if (string.IsNullOrEmpty(value) && Nullable)
                {
                    SetNull();
                    return;
                }
                Text = value;
            }
        }

        public void SetNull()
        {
            Text = "";
        }
    }
}
