using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using Weldatix.RemoteMatador.GUI;
using Weldatix.RemoteMatador.GUI.Multilanguage;
using Xunit;
using SWF = System.Windows.Forms;

namespace Weldatix.Tests.GUI
{
    [CollectionDefinition("GUI", DisableParallelization = true)]
    public class GUICollection { }

    // Needs an X display (DISPLAY): the controls read and move the mouse pointer. Runs apart: under Mono,
    // another test's window pumped on another thread at the same time can make this one's drag slide twice.
    [Collection("GUI")]
    public class ControlTests
    {
        static void Raise(SWF.Control c, string method, EventArgs e) =>
            typeof(SWF.Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });

        static Bitmap Paint(SWF.Control c)
        {
            Bitmap bmp = new Bitmap(c.Width, c.Height);
            using (Graphics g = Graphics.FromImage(bmp)) Raise(c, "OnPaint", new SWF.PaintEventArgs(g, c.ClientRectangle));
            return bmp;
        }

        // Types s into the box and leaves it, as a user does; false when the box refuses the text.
        static bool Type(SmartNumericBox box, string s)
        {
            box.Text = s;
            CancelEventArgs e = new CancelEventArgs();
            Raise(box.Controls[1], "OnValidating", e);
            return !e.Cancel;
        }

        static void Drag(SWF.Control view, int dx)
        {
            Raise(view, "OnMouseDown", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 10, 5, 0));
            Raise(view, "OnMouseMove", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 0, 10 + dx, 5, 0));
            Raise(view, "OnMouseUp", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 10 + dx, 5, 0));
        }

        [Fact]
        public void SmartNumericBox_TakesTypedValuesWithUnitsAndPrefixes()
        {
            SmartNumericBox box = new SmartNumericBox();
            Assert.True(Type(box, "4.2 mm"));
            Assert.Equal(0.0042, box.NumericValue, 12);
            Assert.Equal("4.2 mm", box.Text);
            Assert.True(Type(box, "1500 m"));
            Assert.Equal("1.5 km", box.Text);
            Assert.True(Type(box, "3,5"));
            Assert.Equal("3.5 m", box.Text);
            Assert.False(Type(box, "2 hm"));
            Assert.Equal(3.5, box.NumericValue);
        }

        [Fact]
        public void SmartNumericBox_TextSetsTheValue()
        {
            SmartNumericBox box = new SmartNumericBox();
            box.Text = "4.2 mm";
            Assert.Equal(0.0042, box.NumericValue, 12);
        }

        [Fact]
        public void SmartNumericBox_ClampsAndInitRaisesNoEvent()
        {
            SmartNumericBox box = new SmartNumericBox { MinValue = 1, MaxValue = 10 };
            int changed = 0;
            box.NumericValueChanged += (s, e) => changed++;
            box.Init(20);
            Assert.Equal(10, box.NumericValue);
            Assert.Equal(0, changed);
            box.NumericValue = -5;
            Assert.Equal(1, box.NumericValue);
            Assert.NotEqual(0, changed);
            box.Nullable = true;
            box.SetNull();
            Assert.Equal("", box.Text);
        }

        [Fact]
        public void SmartNumericBox_DragSlidesInTheShownPrefix()
        {
            SmartNumericBox box = new SmartNumericBox();
            box.Init(12345);
            Drag(box.Controls[0], 5);
            Assert.Equal(12845, box.NumericValue, 6);
            // Sliding below zero stops just under one unit, in the next enabled prefix ("d" is off).
            box.Init(1);
            Drag(box.Controls[0], -20);
            Assert.Equal(0.99, box.NumericValue, 12);
            Assert.Equal("99 cm", box.Text);
        }

        [Fact]
        public void SmartNumericBox_DragLetsThePointerGo()
        {
            // No tab stop: the form would focus the box, which then shows its text box instead of the label.
            SmartNumericBox box = new SmartNumericBox { Width = 140, Height = 22, TabStop = false };
            box.Init(12345);
            // Placed away from where other tests' windows open, so that the pointer rests on this box.
            using (SWF.Form form = new SWF.Form { StartPosition = SWF.FormStartPosition.Manual, Location = new Point(900, 700) })
            {
                form.Controls.Add(box);
                form.Show();
                SWF.Control view = box.Controls[0];
                int moves = 0;
                // Under Mono each pointer warp raises a move; a drag that warps on every move never ends.
                box.MouseMove += (s, e) => { if (++moves == 100) Raise(view, "OnMouseUp", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 15, 5, 0)); };
                SWF.Cursor.Position = view.PointToScreen(new Point(10, 5));
                Raise(view, "OnMouseDown", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 10, 5, 0));
                SWF.Cursor.Position = view.PointToScreen(new Point(15, 5));
                // The moves come in when the X server sends them: pumped until the slide took one (5 s at most),
                // then a few times more for the moves that a drag still warping the pointer would raise.
                Stopwatch wait = Stopwatch.StartNew();
                while (box.NumericValue == 12345 && wait.ElapsedMilliseconds < 5000) SWF.Application.DoEvents();
                for (int i = 0; i < 5; i++) SWF.Application.DoEvents();
                Assert.InRange(moves, 1, 20);
                Assert.Equal(12845, box.NumericValue, 6);
            }
        }

        [Fact]
        public void SmartNumericBox_TabAfterARefusedValueKeepsTheFormOpen()
        {
            SmartNumericBox a = new SmartNumericBox(), b = new SmartNumericBox { Top = 30 };
            using (SWF.Form form = new SWF.Form())
            {
                form.Controls.AddRange(new SWF.Control[] { a, b });
                form.Show();
                SWF.Control text = a.Controls[1];
                Raise(a.Controls[0], "OnMouseUp", new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 5, 5, 0));
                // Typed and left with Tab (handed on as the message loop does); the refused Tab once left b
                // pointing at a's text box under Mono, and b's focus then threw and Mono closed the form.
                foreach (string s in new[] { "2 hm", "3,5" })
                {
                    text.Select();
                    text.Text = s;
                    SWF.Message tab = SWF.Message.Create(text.Handle, 0x100, (IntPtr)SWF.Keys.Tab, IntPtr.Zero);
                    text.PreProcessMessage(ref tab);
                    SWF.Application.DoEvents();
                }
                Assert.Equal(3.5, a.NumericValue);
                Assert.False(form.IsDisposed);
            }
        }

        [Fact]
        public void CursorPosition_IsCapturedAndRestored()
        {
            SWF.Cursor.Position = new Point(100, 120);
            SWF.CursorPosition pos = SWF.CursorHelper.CursorPosition(new SWF.MouseEventArgs(SWF.MouseButtons.Left, 1, 7, 8, 0));
            SWF.Cursor.Position = new Point(300, 300);
            pos.ResumePosition();
            Assert.Equal(new Point(100, 120), SWF.Cursor.Position);
            Assert.Equal(7, pos.X);
        }

        [Fact]
        public void ProgressBar_FillsTheDoneFractionOnlyWhileWorking()
        {
            ProgressBar pb = new ProgressBar { Width = 200, Height = 4, Value = 25 };
            Bitmap bmp = Paint(pb);
            Assert.NotEqual(0, bmp.GetPixel(45, 1).A);
            Assert.Equal(0, bmp.GetPixel(55, 1).A);
            pb.Value = 100;
            Assert.Equal(0, Paint(pb).GetPixel(45, 1).A);
        }

        [Fact]
        public void HR_KeepsItsHeightAndTakesTheStyleColour()
        {
            HR hr = new HR { Width = 50, ForeColor = Color.Blue };
            hr.Height = 10;
            Assert.Equal(1, hr.Height);
            Assert.Equal(Color.Blue.ToArgb(), Paint(hr).GetPixel(20, 0).ToArgb());
            SWF.ControlStyleExtension.GetRenderStyle(hr).Color = Color.Red;
            Assert.Equal(Color.Red.ToArgb(), Paint(hr).GetPixel(20, 0).ToArgb());
        }

        [Fact]
        public void ComponentRenderer_PlacesCheckBoxAndPointsTriangles()
        {
            Bitmap bmp = new Bitmap(60, 30);
            UIGraphics g = new UIGraphics(Graphics.FromImage(bmp));
            Font font = new Font(FontFamily.GenericSansSerif, 9f);
            Rectangle cell = new Rectangle(10, 10, 40, 20);
            Assert.Equal(new Rectangle(10, 15, 9, 9), ComponentRenderer.DrawCheckBox(g, font, null, null, cell, true));
            Assert.Equal(new Rectangle(41, 15, 9, 9), ComponentRenderer.DrawCheckBox(g, font, null, null, cell, false, SWF.HorizontalAlignment.Right));

            Bitmap open = new Bitmap(10, 10), closed = new Bitmap(10, 10);
            ComponentRenderer.DrawOpenClose(new UIGraphics(Graphics.FromImage(open)), new SolidBrush(Color.Black), new Point(0, 1), true);
            ComponentRenderer.DrawOpenClose(new UIGraphics(Graphics.FromImage(closed)), new SolidBrush(Color.Black), new Point(0, 1), false);
            Assert.NotEqual(0, open.GetPixel(4, 7).A);
            Assert.Equal(0, open.GetPixel(7, 4).A);
            Assert.NotEqual(0, closed.GetPixel(7, 4).A);
            Assert.Equal(0, closed.GetPixel(4, 7).A);
        }

        [Fact]
        public void DefaultItemDraw_PaintsSelectionOnlyInSelectableLists()
        {
            ListView lv = new ListView();
            ListViewItem item = new ListViewItem("a") { Selected = true };
            Func<Bitmap> cell = () =>
            {
                Bitmap bmp = new Bitmap(100, 20);
                using (Graphics gr = Graphics.FromImage(bmp))
                    new DefaultItemDraw(lv).ItemDrawHandler(new Column("c", 100), item, 0, new UIGraphics(gr), new Rectangle(0, 0, 100, 19), lv.Font, -1);
                return bmp;
            };
            Assert.Equal(lv.bgColor_sel.Color.ToArgb(), cell().GetPixel(95, 5).ToArgb());
            lv.Selectable = false;
            Bitmap plain = cell();
            Assert.Equal(lv.bgColor.Color.ToArgb(), plain.GetPixel(95, 5).ToArgb());
            Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), plain.GetPixel(50, 19).ToArgb());
        }

        [Fact]
        public void TextToImage_SizesTheTooltipDocument()
        {
            TextToImage t = new TextToImage(10, 10, new Font(FontFamily.GenericSansSerif, 9f));
            t.DrawImage(new Bitmap(200, 100), 100, 100);
            ToolTipControlDocument doc = new ToolTipControlDocument(t.Draw());
            Assert.Equal(ToolTipControlDocument.ToolTipControlType.TextToImage, doc.Type);
            Assert.Equal(110, doc.Width);
            Assert.Equal(60, doc.Height);
            t.AddRow("a", "b");
            Assert.Throws<Exception>(() => t.AddRow("c"));
        }

        [Fact]
        public void TextToImage_KeepsIndentAndPictureInsideTheImage()
        {
            Font font = new Font(FontFamily.GenericSansSerif, 9f);
            TextToImage plain = new TextToImage(10, 10, font), indented = new TextToImage(10, 10, font);
            plain.DrawText("    tree", false);
            indented.DrawText("tree", false, false, "    ");
            Assert.Equal(plain.Draw().imageWidth, indented.Draw().imageWidth);
            TextToImage t = new TextToImage(10, 10, font);
            t.DrawImage(new Bitmap(100, 90), 200, 50);
            Assert.Equal(60, t.Draw().imageHeight);
        }

        [Fact]
        public void CheckBoxItemCollection_KeepsTheSelectedItemUntilItIsRemoved()
        {
            ComboBox cb = new ComboBox();
            cb.Items.Add("x", 1, false);
            cb.Items.Add("y", 2, false);
            cb.Items.Add("z", 3, false);
            cb.SelectedIndex = 1;
            cb.Items.Remove(cb.Items[0]);
            Assert.Equal("y", cb.SelectedItem.ToString());
            cb.Items.Remove(cb.SelectedItem);
            Assert.Null(cb.SelectedItem);
            cb.SelectedIndex = 0;
            cb.Items.Clear();
            Assert.Equal(-1, cb.SelectedIndex);
        }

        [Fact]
        public void CultureManager_WritesCountsForTheCulture()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureManager.SetCulture("zh-CN");
            Assert.Equal("250万", CultureManager.PolygonCountToString(2500000));
            Assert.Equal("1200万像素", CultureManager.PixelsToString(12000000));
            CultureManager.SetCulture("en");
            Assert.Equal("2.5", CultureManager.PolygonCountToString(2500000));
            Assert.Equal("12.0MPx", CultureManager.PixelsToString(12000000));
        }
    }
}
