using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The kit's text box: takes its text as a value of ValueType, numbers clamped to
    /// MinValue..MaxValue and rounded to DecimalCount places.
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
        /// Text of a String box is taken as it is; a number is parsed (invariant culture, throws
        /// FormatException when it is none), clamped and rounded. An empty value nulls a Nullable box.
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
                if (ValueType == TextBoxType.String)
                {
                    Text = value;
                    return;
                }
                double v = double.Parse(value, CultureInfo.InvariantCulture);
                v = Math.Max(MinValue, Math.Min(MaxValue, v));
                bool integer = ValueType == TextBoxType.SmallInteger || ValueType == TextBoxType.Integer || ValueType == TextBoxType.LargeInteger;
                Text = Math.Round(v, integer ? 0 : DecimalCount).ToString(CultureInfo.InvariantCulture);
            }
        }

        public void SetNull()
        {
            Text = "";
        }
    }
}
