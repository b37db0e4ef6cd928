/*
 * A dialog that asks for a conversion factor when the document's unit system has no fixed one. It
 * keeps two linked text boxes holding reciprocal values and stores the result in the public scale
 * field, which callers read once ShowDialog returns. Setting Unit relabels the prompt with the
 * unit's name.
 */
using System;
using System.Windows.Forms;
using RMA.OpenNURBS;

namespace Weldatix.Export
{
	public partial class FormGetScale : Form
	{
        public float scale = 1;

		public FormGetScale()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Each handler rewrites the other box; the flag keeps that write from echoing back.
        /// </summary>
        private bool updating;

        private void textBox_meters_TextChanged(object sender, EventArgs e)
        {
            float temp;
            // Text that does not parse leaves scale and the other box unchanged. Entering 4 here
            // makes scale 0.25 and shows "0.25" in the scale box.
            if (!updating && float.TryParse(textBox_meters.Text, out temp))
            {
                scale = 1 / temp;
                updating = true;
                textBox_scale.Text = scale.ToString();
                updating = false;
            }
        }

        private void textBox_scale_TextChanged(object sender, EventArgs e)
        {
            float temp;
            if (!updating && float.TryParse(textBox_scale.Text, out temp))
            {
                scale = temp;
                updating = true;
                textBox_meters.Text = (1/scale).ToString();
                updating = false;
            }
        }

        IOn.unit_system unit;
        public IOn.unit_system Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                label_unit.Text = "1 "+unit.ToString()+" = ";
            }
        }
	}
}
