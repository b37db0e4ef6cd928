namespace Weldatix.Export
{
    partial class FormGetScale
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label_unit = new System.Windows.Forms.Label();
            this.textBox_meters = new System.Windows.Forms.TextBox();
            this.textBox_scale = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(105, 136);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(260, 53);
            this.textBox1.TabIndex = 2;
            this.textBox1.Text = "Your proget is using a scale non supported by synolin. Please write conversion factor.\r\nDefault Synolin unit is 1 meter.";
            // 
            // label_unit
            // 
            this.label_unit.Location = new System.Drawing.Point(12, 68);
            this.label_unit.Name = "label_unit";
            this.label_unit.Size = new System.Drawing.Size(85, 13);
            this.label_unit.TabIndex = 3;
            this.label_unit.Text = "1 angstrom =";
            this.label_unit.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textBox_meters
            // 
            this.textBox_meters.Location = new System.Drawing.Point(103, 65);
            this.textBox_meters.Name = "textBox_meters";
            this.textBox_meters.Size = new System.Drawing.Size(65, 20);
            this.textBox_meters.TabIndex = 4;
            this.textBox_meters.Text = "1";
            this.textBox_meters.TextChanged += new System.EventHandler(this.textBox_meters_TextChanged);
            // 
            // textBox_scale
            // 
            this.textBox_scale.Location = new System.Drawing.Point(103, 91);
            this.textBox_scale.Name = "textBox_scale";
            this.textBox_scale.Size = new System.Drawing.Size(65, 20);
            this.textBox_scale.TabIndex = 5;
            this.textBox_scale.Text = "1";
            this.textBox_scale.TextChanged += new System.EventHandler(this.textBox_scale_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(60, 94);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Scale:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(174, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(15, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "m";
            // 
            // FormGetScale
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 170);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox_scale);
            this.Controls.Add(this.textBox_meters);
            this.Controls.Add(this.label_unit);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormGetScale";
            this.Text = "Get scale";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label_unit;
        private System.Windows.Forms.TextBox textBox_meters;
        private System.Windows.Forms.TextBox textBox_scale;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
