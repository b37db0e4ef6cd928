/*
 * Settings dialog for the export commands. When it opens, it copies the plug-in's ExportUV,
 * InvertNormalsForMirroredObjects and SynolinPath into its controls. Each checkbox change is
 * written straight back to the plug-in property, so closing the dialog has nothing to apply or
 * undo. The OK button closes it through its DialogResult, and the ".." button hands off to
 * ExportCommon.SelectSynolinPath(true).
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Weldatix.Open3D.Storage;

namespace Weldatix.SynolinForRhino.SynolinCommandPackPlugIn
{
    public class FormSettings : Form
    {
        private Label label1;
        private TextBox textBox1;
        private Button buttonSelectSynolinDir;
        private Label label2;
        private CheckBox checkBox1;
        private Button buttonOK;
        private CheckBox checkBox2;
        private IContainer components = null;

        public FormSettings()
        {
            InitializeComponent();
            // This runs after InitializeComponent so the controls exist; setting Checked here can
            // raise CheckedChanged, which writes the same value back to the plug-in.
            checkBox1.Checked = SynolinExportCommandsPackPlugIn.Instance.ExportUV;
            checkBox2.Checked = SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects;
            // Filled once when the dialog opens. Only the ".." button changes SynolinPath.
            textBox1.Text = SynolinExportCommandsPackPlugIn.Instance.SynolinPath;
        }
        private void buttonSelectSynolinDir_Click(object sender, EventArgs e)
        {
            // Forces the folder dialog even when Synolin.exe exists at the default location.
            ExportCommon.SelectSynolinPath(true);
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // The new value applies to the next export straight away, without OK being pressed.
            SynolinExportCommandsPackPlugIn.Instance.ExportUV = checkBox1.Checked;
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects = checkBox2.Checked;
        }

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
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonSelectSynolinDir = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Synolin Directory";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(31, 33);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(297, 23);
            this.textBox1.TabIndex = 1;
            // 
            // buttonSelectSynolinDir
            // 
            this.buttonSelectSynolinDir.Location = new System.Drawing.Point(336, 31);
            this.buttonSelectSynolinDir.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonSelectSynolinDir.Name = "buttonSelectSynolinDir";
            this.buttonSelectSynolinDir.Size = new System.Drawing.Size(29, 27);
            this.buttonSelectSynolinDir.TabIndex = 2;
            this.buttonSelectSynolinDir.Text = "..";
            this.buttonSelectSynolinDir.UseVisualStyleBackColor = true;
            this.buttonSelectSynolinDir.Click += new System.EventHandler(this.buttonSelectSynolinDir_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 81);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Export Options";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(31, 103);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(78, 19);
            this.checkBox1.TabIndex = 4;
            this.checkBox1.Text = "export UV";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(160, 172);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 27);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(31, 128);
            this.checkBox2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(210, 19);
            this.checkBox2.TabIndex = 6;
            this.checkBox2.Text = "invert normals for mirrored objects";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // FormSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 218);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonSelectSynolinDir);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "FormSettings";
            this.Text = "Synolin Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
