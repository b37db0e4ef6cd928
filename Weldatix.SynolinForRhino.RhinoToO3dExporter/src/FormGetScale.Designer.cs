namespace Weldatix.SynolinForRhino.RhinoToO3dExporter
{
    partial class FormGetScale
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            buttonOK = new System.Windows.Forms.Button();
            textBox1 = new System.Windows.Forms.TextBox();
            label_unit = new System.Windows.Forms.Label();
            textBox_meters = new System.Windows.Forms.TextBox();
            textBox_scale = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(105, 136);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            textBox1.Location = new System.Drawing.Point(12, 12);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new System.Drawing.Size(260, 53);
            textBox1.TabIndex = 2;
            textBox1.Text = "Your proget is using a scale non supported by synolin. Please write conversion factor.\r\nDefault Synolin unit is 1 meter.";
            // 
            // label_unit
            // 
            label_unit.Location = new System.Drawing.Point(12, 68);
            label_unit.Name = "label_unit";
            label_unit.Size = new System.Drawing.Size(85, 13);
            label_unit.TabIndex = 3;
            label_unit.Text = "1 angstrom =";
            label_unit.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textBox_meters
            // 
            textBox_meters.Location = new System.Drawing.Point(103, 65);
            textBox_meters.Name = "textBox_meters";
            textBox_meters.Size = new System.Drawing.Size(65, 20);
            textBox_meters.TabIndex = 4;
            textBox_meters.Text = "1";
            textBox_meters.TextChanged += textBox_meters_TextChanged;
            // 
            // textBox_scale
            // 
            textBox_scale.Location = new System.Drawing.Point(103, 91);
            textBox_scale.Name = "textBox_scale";
            textBox_scale.Size = new System.Drawing.Size(65, 20);
            textBox_scale.TabIndex = 5;
            textBox_scale.Text = "1";
            textBox_scale.TextChanged += textBox_scale_TextChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(60, 94);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(37, 13);
            label2.TabIndex = 6;
            label2.Text = "Scale:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(174, 68);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(15, 13);
            label3.TabIndex = 7;
            label3.Text = "m";
            // 
            // FormGetScale
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(284, 170);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(textBox_scale);
            Controls.Add(textBox_meters);
            Controls.Add(label_unit);
            Controls.Add(textBox1);
            Controls.Add(buttonOK);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "FormGetScale";
            Text = "Get scale";
            ResumeLayout(false);
            PerformLayout();
        }

       

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label_unit;
        private System.Windows.Forms.TextBox textBox_meters;
        private System.Windows.Forms.TextBox textBox_scale;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
