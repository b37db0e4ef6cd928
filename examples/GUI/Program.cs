using System;
using System.Drawing;
using Weldatix.RemoteMatador.GUI;
using Weldatix.RemoteMatador.GUI.Multilanguage;
using SWF = System.Windows.Forms;

// Opens a form with the kit's controls: a numeric box with units (drag sideways to slide, click to
// type), a combo box, a rule, a working progress bar and a list view whose rows show a tooltip.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        SWF.Application.EnableVisualStyles();
        SWF.Form form = new SWF.Form { Text = "Weldatix.RemoteMatador.GUI", ClientSize = new Size(460, 300), BackColor = Color.FromArgb(170, 172, 174) };

        Label caption = new Label { Text = "Length:", Bounds = new Rectangle(12, 14, 80, 20), TextAlign = ContentAlignment.MiddleLeft };
        SmartNumericBox length = new SmartNumericBox { Bounds = new Rectangle(100, 12, 140, 22), Units = "m" };
        length.Init(12345);
        ComboBox units = new ComboBox { Bounds = new Rectangle(260, 12, 180, 22) };
        units.Items.Add("Metric", "m", true);
        units.Items.Add("Imperial", "ft", true);
        units.SelectedIndex = 0;
        HR rule = new HR { Bounds = new Rectangle(12, 46, 428, 1), ForeColor = Color.FromArgb(88, 88, 87) };
        ProgressBar progress = new ProgressBar { Bounds = new Rectangle(12, 56, 428, 8), Value = 35 };

        ListView list = new ListView { Bounds = new Rectangle(12, 76, 428, 120), CheckBoxes = true };
        list.Columns.Add(new Column("Model", 180));
        list.Columns.Add(new Column("Polygons (M)", 120) { TextAlignment = SWF.HorizontalAlignment.Right });
        list.Columns.Add(new Column("Texture", 128) { TextAlignment = SWF.HorizontalAlignment.Right });
        list.Items.Add(new ListViewItem("bridge.o3d", CultureManager.PolygonCountToString(2500000), CultureManager.PixelsToString(12000000)) { Selected = true, CheckState = SWF.CheckState.Checked });
        list.Items.Add(new ListViewItem("tower.o3d", CultureManager.PolygonCountToString(830000), CultureManager.PixelsToString(4000000)));

        ToolTipManager tips = new ToolTipManager();
        ToolTipControlHandler tip = (c, p) =>
        {
            TextToImage t = new TextToImage(10, 10);
            t.DrawText("bridge.o3d", false);
            t.AddParamValue("Polygons", "2500000");
            t.AddParamValue("Length", length.Text);
            t.EndTable();
            return new ToolTipControlDocument(t.Draw());
        };
        tips.SetToolTip(list, tip);

        SWF.Timer timer = new SWF.Timer { Interval = 200 };
        timer.Tick += (s, e) => progress.Value = progress.Value % 100 + 1;
        timer.Start();
        // Shows the tooltip once at start, as if the mouse rested on the first row.
        form.Shown += (s, e) =>
        {
            SWF.Cursor.Position = list.PointToScreen(new Point(60, 30));
            tips.Show(list, tip(list, new Point(60, 30)));
        };

        form.Controls.AddRange(new SWF.Control[] { caption, length, units, rule, progress, list });
        SWF.Application.Run(form);
    }
}
