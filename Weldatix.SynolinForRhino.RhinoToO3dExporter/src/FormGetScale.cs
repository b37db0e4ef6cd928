/*
 * Dialog asking for a conversion factor when the model unit has no fixed factor. The caller sets
 * Unit, shows the dialog and then reads the public scale field. The two text boxes hold reciprocal
 * values, and each edit rewrites the other.
 */
using System;
using System.Windows.Forms;
using Rhino;

namespace Weldatix.SynolinForRhino.RhinoToO3dExporter
{
    public partial class FormGetScale : Form
    {
        UnitSystem unit;
        public UnitSystem Unit { get { return unit; } set { unit = value; label_unit.Text = "1 " + unit.ToString() + " = "; } }
        public float scale =1;
        /// <summary>
        /// Set while one handler writes into the other box, so the TextChanged event this triggers
        /// is ignored instead of echoing back.
        /// </summary>
        bool updating;

        public FormGetScale()
        {
            InitializeComponent();
        }

        private void textBox_meters_TextChanged(object sender, EventArgs e)
        {
            float val_meters;
            if (!updating && float.TryParse(textBox_meters.Text, out val_meters))
            {
                // Typing 4 sets scale to 0.25. Unparsable text leaves scale and the other box as
                // they were.
                scale= 1 / val_meters;
                updating = true;
                textBox_scale.Text = scale.ToString();
                updating = false;
            }
        }

        private void textBox_scale_TextChanged(object sender, EventArgs e)
        {
            float val_scale;
            if (!updating && float.TryParse(textBox_scale.Text, out val_scale))
            {
                scale = val_scale;
                updating = true;
                textBox_meters.Text = (1 / scale).ToString();
                updating = false;
            }
        }
    }
}
