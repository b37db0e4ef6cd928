/*
 * A numeric entry control that shows a value scaled to an SI prefix plus a unit, such as "12.5
 * km". At rest a label shows the text; a click or focus swaps in a text box for typing. Dragging
 * sideways over the label changes the value, and dragging mostly up or down offers drag-and-drop.
 * The NumericValue setter clamps the value, picks a prefix and writes the same string into both
 * children. ParseString turns such a string back into a number. Both depend on enabledSiPrefix,
 * and fireEvents switches event raising off for Init.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Weldatix.RemoteMatador.GUI {
    public class SmartNumericBox : UserControl {

        /// <summary>
        /// Used both to format and to parse, so the decimal separator is always '.' whatever the
        /// machine culture is.
        /// </summary>
        public static CultureInfo en_cultureInfo = CultureInfo.CreateSpecificCulture("en");
        protected static log4net.ILog log = log4net.LogManager.GetLogger("SmartNumericBox");

        /// <summary>
        /// Parallel to availableSiPrefixValues. Index 8 is the empty prefix with factor 1, and the
        /// code below hard-codes that index as the neutral position.
        /// </summary>
        public static readonly string[] availableSiPrefix = new string[] {"a","f","p","n","u","m","c","d","","h","k","M" ,"G" ,"T" ,"P" ,"E" };
        public static readonly double[] availableSiPrefixValues = new double[] { 1E-18, 1E-15, 1E-12, 1E-9, 1E-6, 1E-3, 1E-2, 1E-1, 1, 100, 1E3, 1E6, 1E9, 1E12, 1E15, 1E18 };

        // minimum / maximum values
        private double minValue = 0; 
        private double maxValue = 99999999999999;
        [Browsable(false)]
        public int GuiDecimalCount { get; set; } = 4;


        /// <summary>
        /// Appended after the prefix when formatting and stripped as a suffix when parsing. With
        /// the default "m", "5 mm" parses as 5 with prefix "m".
        /// </summary>
        public string Units { get; set; } = "m";
        // value
        private double numericValue = 0;       

        // mouse control options
        private double incrementValue = 0.1;
        private bool readOnly = false;
        /// <summary>
        /// Fixed once per drag when the pointer first moves beyond 2 pixels. True means a
        /// drag-and-drop request; false means a horizontal value slide.
        /// </summary>
        private bool dragUpDownDirection = false;

        // components 
        private Label viewBox = new Label();
        private TextBox textBox = new TextBox();

        // events
        public event EventHandler NumericValueChanged;
        public event EventHandler NumericValueConfirmed;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event GUIDragHandler DragRequest;

        // others
        private bool mouseDragged = false;
        private bool slideEnabled = true;
        private bool fireEvents = true;
        /// <summary>
        /// Prefixes the formatter may choose and the parser accepts. The empty prefix is always
        /// allowed even though it is not in the list.
        /// </summary>
        private List<string> enabledSiPrefix = new List<string>();

        private bool mouseDown;
        private CursorPosition mousePos;

        [Browsable(false)]
        public bool SlideEnabled {
            get { return slideEnabled; }
            set { slideEnabled = value; }
        }

        [Browsable(false)]
        public new Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; textBox.BackColor = value; }
        }

        [Browsable(false)]
        public new Color ForeColor {
            get { return base.ForeColor; }
            set { base.ForeColor = value; textBox.ForeColor = value; }
        }

        [Browsable(false)]
        public bool ReadOnly {
            get { return readOnly; }
            set { readOnly = value; textBox.ReadOnly = value; }
        }

        [Browsable(true)]
        public ContentAlignment TextAlign {
            get { return viewBox.TextAlign; }
            set {
                viewBox.TextAlign = value;
                textBox.TextAlign = value;
            }
        }

        [Browsable(true)]
        public double IncrementValue {
            get { return incrementValue; }
            set { incrementValue = value; }
        }

        [Browsable(true)]
        public double MinValue {
            get { return minValue; }
            set {
                minValue = value;
                textBox.MinValue = value;
            }
        }

        [Browsable(true)]
        public double MaxValue {
            get { return maxValue; }
            set {
                maxValue = value;
                textBox.MaxValue = MaxValue;
            }
        }

        [Browsable(false)]
        public new Font Font {
            get {
                return base.Font;
            }
            // Assignments are ignored; the font is set once from FontManager in the constructor.
            set {
                
            }
        }
        public bool Nullable {
            get { return textBox.Nullable; }
            set { textBox.Nullable = value; }
        }
        /// <summary>
        /// Parsable text goes through NumericValue, so it is clamped and reformatted. Any other
        /// text is handed unchanged to the text box, and exceptions are only logged.
        /// </summary>
        public override string Text {
            get {
                return textBox.Text;
            }
            set {
                try {
                    int dummyPos;
                    double dummyVal, parsed;
                    if (ParseString(value, out dummyPos, out dummyVal, out parsed)) NumericValue = parsed;
                    else textBox.NumericValue = value;
                }
                catch(Exception ex) {
                    log.Error(ex.ToString());
                }
            }
        }

        public double NumericValue {
            get {
                return numericValue;
            }
            // The value is clamped to [minValue, maxValue] before formatting. Above 1 the loop
            // climbs from index 8 through the enabled prefixes and stops at the first one whose
            // scaled value is below 1000. With the default list, 12500 skips "" (12500) and the
            // disabled "h", then stops at "k" with 12.5, giving "12.5 km". At 1 or below the loop
            // descends instead, stopping at the first scaled value of at least 1. For example,
            // 0.004 skips "" and "d" and "c" (0.4), then stops at "m", giving "4 mm".
            set {
                try {
                    numericValue = value;

                    if (numericValue < minValue) numericValue = minValue;
                    if (numericValue > maxValue) numericValue = maxValue;

                    double absValue = Math.Abs(numericValue);
                    int siPrefixIndex = 8;

                    // absolute value 0
                    if (absValue == 0) siPrefixIndex = 8; 
                    // find for bigger about 1 the prefix with the largest availableSiPrfix
                    else if (absValue > 1) {
                        for (int i = 8; i < availableSiPrefix.Length; i++) {
                            // valid si prefix || empty prefix
                            if (enabledSiPrefix.Contains(availableSiPrefix[i]) || availableSiPrefix[i] == "") {
                                siPrefixIndex = i;
                                if ((absValue / availableSiPrefixValues[i]) < 1000) break;
                            }
                        }
                    // find for smaller than 1 the prefix with the smallest availableSiPrefix
                    } else {
                        for (int i = 8; i >= 0; i--) {
                            // valid si prefix || empty prefix
                            if (enabledSiPrefix.Contains(availableSiPrefix[i]) || availableSiPrefix[i] == "") {
                                siPrefixIndex = i;
                                if ((absValue / availableSiPrefixValues[i]) >= 1) break;
                            }
                        }
                    }

                    textBox.Text = Math.Round(numericValue / availableSiPrefixValues[siPrefixIndex], GuiDecimalCount).ToString(en_cultureInfo) + " " + availableSiPrefix[siPrefixIndex] + Units;
                    viewBox.Text = textBox.Text;

                    // Suppressed while fireEvents is false, which Init uses to load a value
                    // silently.
                    if (NumericValueChanged != null && fireEvents) NumericValueChanged(this, EventArgs.Empty);
                }
                catch(Exception ex) {
                    log.Error(ex.ToString());
                }
            }
        }

        public List<string> EnabledSiPrefix {
            get => enabledSiPrefix;
            set => enabledSiPrefix = value;
        }

        public SmartNumericBox() {
            // "d" and "h" are left out by default, so deci and hecto are never chosen or accepted
            // unless a caller adds them.
            enabledSiPrefix.AddRange(new string[]{ "a", "f", "p", "n", "u", "m", "c", "k", "M", "G", "T", "P", "E" });
            
            base.Font = FontManager.Singleton.DefaultFont;

            ForeColor = Colors.TextBoxForeColor;
            BackColor = Colors.TextBoxBackColor;

            viewBox._Translate = false;
            viewBox.Dock = System.Windows.Forms.DockStyle.Fill;
            viewBox.WordWrap = false;
            viewBox.ScaleFont = true;
            viewBox.SetStyleClass("label-back");
            viewBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.viewBox_MouseDown);
            viewBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.viewBox_MouseUp);
            viewBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.viewBox_MouseMove);
            viewBox.Paint += new System.Windows.Forms.PaintEventHandler(this.viewBox_Paint);
            viewBox.TextChanged += new System.EventHandler(this.ViewBox_TextChanged);

            textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            textBox.Paint += new System.Windows.Forms.PaintEventHandler(this.textBox_Paint);
            textBox.LostFocus += new System.EventHandler(this.textBox_LostFocus);
            textBox.MinValue = MinValue;
            textBox.MaxValue = MaxValue;
            textBox.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_Validating);
            textBox.Validated += new System.EventHandler(this.TextBox_Validated);
            // The text box holds the whole formatted string, prefix and unit included, as plain
            // text. TextBox_Validating does the number parsing.
            textBox.ValueType = TextBoxType.String;
            textBox.DecimalCount = 0;

            // The label is shown first and the text box starts hidden. The two are swapped by
            // clicks, focus and LostFocus.
            this.Controls.Add(viewBox);
            this.Controls.Add(textBox);
            textBox.Visible = false;
        }

        private void ViewBox_TextChanged(object sender, EventArgs e) {
            try {
                if (fireEvents && NumericValueChanged != null) NumericValueChanged(this, EventArgs.Empty);
                // During a slide, confirmation is held back here and raised by viewBox_MouseUp
                // instead. Exceptions from subscriber handlers are swallowed.
                if (fireEvents && NumericValueConfirmed != null && !mouseDragged) NumericValueConfirmed(this, EventArgs.Empty);
            }
            catch {
                
            }
        }

        private void TextBox_Validated(object sender, EventArgs e) {
            
        }

        /// <summary>
        /// On a parse failure the validation is cancelled, so the typed text is not taken as the
        /// value. On success the text is re-set through NumericValue, which normalises it, for
        /// example "2500 m" becomes "2.5 km".
        /// </summary>
        private void TextBox_Validating(object sender, CancelEventArgs e) {
            try {
                int dummyPos;
                double dummyVal, value;
                if (ParseString(textBox.Text, out dummyPos, out dummyVal, out value)) {
                    NumericValue = value;
                }
                else e.Cancel = true;
            }
            catch {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns the number as typed (guiValue), its base-unit value and the prefix index. For
        /// "12.5 km" the unit "m" is stripped to "12.5 k", and the last character "k" maps to index
        /// 10. That gives guiValue 12.5 and value 12500. A space or digit before the unit means no
        /// prefix, so both "3 m" and "3m" give index 8. Text not ending in Units is read as a bare
        /// number. A comma is read as a decimal point, so "2,5" is 2.5. Null, empty or unparsable
        /// text, or a disabled prefix, returns false with zeros and index 8.
        /// </summary>
        private bool ParseString(string txt, out int siPrefixIndes, out double guiValue, out double value) {
            try {
                string ltxt = txt.Trim();
                if (ltxt.EndsWith(Units)) {
                    ltxt = ltxt.Substring(0, ltxt.Length - Units.Length);
                    string siPrefix = ltxt.Substring(ltxt.Length - 1);
                    if (siPrefix == " " || (siPrefix[0] >= '0' && siPrefix[0] <= '9')) siPrefix = "";
                    if (enabledSiPrefix.Contains(siPrefix) || siPrefix == "") {
                        for (int i = 0; i < availableSiPrefix.Length; i++) {
                            if (availableSiPrefix[i] == siPrefix) {
                                string remaningTxt;
                                if (siPrefix.Length> 0)remaningTxt = ltxt.Remove(ltxt.Length - siPrefix.Length).Trim();
                                else remaningTxt = ltxt.Trim();
                                remaningTxt = remaningTxt.Replace(',', '.');
                                guiValue = double.Parse(remaningTxt, en_cultureInfo);
                                value = guiValue * availableSiPrefixValues[i];
                                siPrefixIndes = i;
                                return true;
                            }
                        }
                    }

                    value = 0;
                    guiValue = 0;
                    siPrefixIndes = 8;
                    return false;
                }
                else {
                    ltxt = ltxt.Replace(',', '.');
                    guiValue = double.Parse(ltxt, en_cultureInfo);
                    value = guiValue;
                    siPrefixIndes = 8;
                    return true;
                }
            }
            catch {
                value = 0;
                guiValue = 0;
                siPrefixIndes = 8;
                return false;
            }
        }
        /// <summary>
        /// Loads a value without raising NumericValueChanged or NumericValueConfirmed, because both
        /// handlers check fireEvents.
        /// </summary>
        public void Init(double numericValue) {
            fireEvents = false;
            NumericValue = numericValue;
            fireEvents = true;
        }
        /// <summary>
        /// Clears only the displayed text; numericValue keeps its last value.
        /// </summary>
        public void SetNull() {
            textBox.SetNull();
            viewBox.Text = "";
        }
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            if (Visible) Invalidate();
        }
        /// <summary>
        /// Focus entering the control goes straight to the text box, with all its text selected for
        /// overtyping.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            viewBox.Visible = false;
            textBox.Visible = true;
            textBox.Focus();
            TextBoxSelectNumber();
        }
        /// <summary>
        /// Only a left press with sliding enabled arms a slide. The public MouseDown event is still
        /// raised for other buttons, but never when ReadOnly is set.
        /// </summary>
        private void viewBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {

            if (readOnly) return;
            if (e.Button == System.Windows.Forms.MouseButtons.Left && slideEnabled) {
                mouseDragged = false;
                mouseDown = true;
                mousePos = CursorHelper.CursorPosition(e);
            }
            if (MouseDown != null) MouseDown(this, e);
        }

        private void viewBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (readOnly) return;
            // A left release without movement is a click and opens the editor. A finished slide,
            // or any other button, raises NumericValueConfirmed and restores the cursor.
            if (!mouseDragged && e.Button == System.Windows.Forms.MouseButtons.Left) {
                viewBox.Visible = false;
                textBox.Visible = true;
                textBox.Focus();
                TextBoxSelectNumber();
            }
            else {
                if (fireEvents && NumericValueConfirmed != null) NumericValueConfirmed(this, EventArgs.Empty);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            mouseDragged = false;
            mouseDown = false;
            if (MouseUp != null) MouseUp(this, e);
        }
        /// <summary>
        /// With withUnits false only the text before the first space is selected, which is the
        /// number without prefix and unit. Callers here use the default, so everything is selected.
        /// </summary>
        private void TextBoxSelectNumber(bool withUnits = true) {
            textBox.SelectionStart = 0;
            int spaceIndex = textBox.Text.IndexOf(' ');
            if (spaceIndex != -1 && !withUnits) textBox.SelectionLength = spaceIndex;
            else textBox.SelectionLength = textBox.Text.Length;
        }
        private void viewBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (readOnly) return;
            if (mouseDown) {
                if (mouseDragged == false) {
                    if (Math.Abs(e.X - mousePos.X) > 2 || Math.Abs(e.Y - mousePos.Y) > 2) {
                        // False only when X moved more than 2 pixels and Y at most 2. A move of
                        // dx=5, dy=1 slides the value, while dx=5, dy=4 is treated as a drag
                        // request.
                        dragUpDownDirection = Math.Abs(e.X - mousePos.X) <= 2 || Math.Abs(e.Y - mousePos.Y) > 2;

                        if (slideEnabled) {
                            mouseDragged = true;
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
                        }

                        if (dragUpDownDirection) {
                            if (DragRequest != null) {
                                object data = null;
                                DragDropEffects dragEffects = 0;
                                // The DragRequest handler fills in the data and effects and
                                // returns whether a drag-and-drop should start.
                                if (DragRequest(this, ref data, ref dragEffects)) DoDragDrop(data, dragEffects);
                            }
                        }
                    }
                }
                if (mouseDragged && dragUpDownDirection == false) {
                    // Each pixel of horizontal movement adds incrementValue to the number as
                    // displayed, in the current prefix. For "12.5 km" with increment 0.1, moving 3
                    // pixels gives 12.8, that is 12800.
                    int movedSteps = e.X - mousePos.X;
                    // Sent back only when it moved: under Mono each warp raises another move.
                    if (System.Windows.Forms.Cursor.Position != mousePos.ScreenPos) mousePos.ResumePosition();

                    int siPrefixIndex;
                    double value, guiValue;
                    // The return value is not checked. On failure guiValue is 0 and the index is
                    // 8, which leads into the lower-bound branch below.
                    ParseString(viewBox.Text, out siPrefixIndex, out guiValue, out value);

                    guiValue += movedSteps * incrementValue;


                    // Going to zero or below sets a value just under the current prefix's factor,
                    // so the setter steps down one prefix. With only "c" enabled below "", index 8
                    // gives 0.99, shown as "99 c" plus Units. Index 5 gives 0.001 - 0.000001 =
                    // 0.000999, shown as "999 u". The setter's minValue clamp then applies.
                    if (guiValue <= 0) {
                        double minimumValue = 0;
                        if (siPrefixIndex == 8) {
                            if (enabledSiPrefix.Contains("d")) minimumValue = 0.9;
                            else if (enabledSiPrefix.Contains("c")) minimumValue = 0.99;
                            else minimumValue = 0.999;

                        }
                        else if (siPrefixIndex == 7) {
                            if (enabledSiPrefix.Contains("c")) minimumValue = 0.09;
                            else minimumValue = 0.099;
                        }
                        else if (siPrefixIndex == 6) minimumValue = 0.009;
                        else minimumValue = availableSiPrefixValues[siPrefixIndex] - 0.001* availableSiPrefixValues[siPrefixIndex];

                        NumericValue = minimumValue;
                    }
                    else {
                        // The cap makes the value step up one prefix. 1000 at "k" is 1E6, which
                        // the setter shows as "1 M" plus Units.
                        if (guiValue > 1000) guiValue = 1000;
                        NumericValue = guiValue * availableSiPrefixValues[siPrefixIndex];
                    }
                    // Repaints the label right away, so the display keeps up with the drag.
                    viewBox.Refresh();
                }
            }
            if (MouseMove != null) MouseMove(this, e);
        }

        /// <summary>
        /// Child paints are passed to RaisePaintEvent with this control, so they go to this
        /// control's Paint subscribers.
        /// </summary>
        private void viewBox_Paint(object sender, PaintEventArgs e) {
            RaisePaintEvent(this, e);
        }

        private void textBox_Paint(object sender, PaintEventArgs e) {
            RaisePaintEvent(this, e);
        }

        /// <summary>
        /// Leaving the editor always shows the label again. Accepted input has already been
        /// formatted into the label by TextBox_Validating through NumericValue.
        /// </summary>
        private void textBox_LostFocus(object sender, EventArgs e) {
            textBox.Visible = false;
            viewBox.Visible = true;
        }



        private void textBox_NumericValueChanged(object sender, EventArgs e) {

        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.Name = "SmartNumericBox";
            this.Size = new System.Drawing.Size(150, 20);
            this.ResumeLayout(false);
        }
    }
}
