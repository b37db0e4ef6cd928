/*
 * Dialog that shows a loaded file's path, lets the user pick how its geometry is grouped on
 * import, and previews the layers of the matching mesh. The caller fills the four ObjectMesh
 * properties, then calls Init with the path and read options, and Init checks the radio button for
 * the options' mode. Each radio handler stores its mode in modeSelected and calls Build. Build
 * reads CurrentObject and refills the table and totals, so the meshes must be set before the mode
 * changes or Build stops on null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Weldatix.Open3D.Storage
{
	public class FormReadOptions : System.Windows.Forms.Form, IFormReadOptions
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label labelInfo;

		private LoadOptionsAssemblyMode modeSelected;
		private ObjectMesh objMaterial;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ListView listView;
        private ObjectMesh objLayer;
        private ObjectMesh objLayerRenamed;
		private ObjectMesh objLayerDifferentMap;
        private System.Windows.Forms.RadioButton radioButtonMat;
        private System.Windows.Forms.RadioButton radioButtonOriginal;
        private RadioButton radioButtonLayerRenamed;
        private Label labelLayers;

		public ObjectMesh ObjectMaterial 
		{
			set {objMaterial = value;}
			get {return objMaterial;}
		}

		public ObjectMesh ObjectLayer 
		{
			set {objLayer = value;}
			get {return objLayer;}
		}
		
        public ObjectMesh ObjectLayerRenamed 
		{
			set {objLayerRenamed = value;}
			get {return objLayerRenamed;}
        }

		public ObjectMesh ObjectLayerDiffrentMap 
		{
			set {objLayerDifferentMap = value;}
			get {return objLayerDifferentMap;}
		}
        /// <summary>
        /// Maps the selected mode to one of the four meshes; any mode other than Material,
        /// Layers_Pure and Layers_DifferentMap, including Layers_Renamed, falls through to the
        /// renamed-layer mesh.
        /// </summary>
        public ObjectMesh CurrentObject
        {
            get 
            {
                if (modeSelected == LoadOptionsAssemblyMode.Material) return objMaterial;

                if (modeSelected == LoadOptionsAssemblyMode.Layers_Pure) return objLayer;
                if (modeSelected == LoadOptionsAssemblyMode.Layers_DifferentMap) return objLayerDifferentMap;

                return objLayerRenamed;
            }
        }

        /// <summary>
        /// Lets code holding the IFormReadOptions interface show this dialog as a Form.
        /// </summary>
        public Form Form
        {
            get { return this; }
        }
		private System.Windows.Forms.RadioButton radioButtonDiffrentMap;

		private System.ComponentModel.Container components = null;
		private ReadOptions options;

		public FormReadOptions()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Setting Checked raises CheckedChanged only when the value changes, so when the chosen
		/// button is already checked, as Original is by default, Build is not run from here.
		/// </summary>
		public void Init(string filePath, ReadOptions options)
		{
			modeSelected = options.AssemblyMode;

			if(modeSelected == LoadOptionsAssemblyMode.Layers_Pure)
				radioButtonOriginal.Checked = true;
			else if(modeSelected == LoadOptionsAssemblyMode.Layers_Renamed)
                radioButtonLayerRenamed.Checked = true;
			else if(modeSelected == LoadOptionsAssemblyMode.Layers_DifferentMap)
			    this.radioButtonDiffrentMap.Checked = true;
			else
				radioButtonMat.Checked = true;
			
			labelPath.Text = filePath;
			this.options = options;
		}

		public void Build()
		{
			ObjectMesh objMesh = CurrentObject;
			if(objMesh == null) return;

			// Disposing a control removes it from its parent's Controls, which is why the loop
			// below keeps disposing index 0 until the collection is empty.
			listView.Items.Clear();
			while(listView.Controls.Count > 0) listView.Controls[0].Dispose();
			foreach(ObjectLayer layer in objMesh.Layers)
			{
				ListViewItem item = new ListViewItem(layer.Name);
				listView.Controls.Add(new TextBox());
				item.SubItems.Add(""+layer.NumVertices);
				item.SubItems.Add(""+layer.NumFaces);
				item.SubItems.Add(layer.Material.Name == null ? "" : layer.Material.Name);
				item.SubItems.Add(layer.Material.Name == null ? "" : layer.Material.Name);
				// Diffuse components are scaled from 0–1 to 0–255 and truncated, e.g. red 0.5
				// gives 127; a component outside 0–1 gives a value that Color.FromArgb rejects
				// with an exception.
				item.SubItems[0].BackColor = Color.FromArgb((int)(layer.Material.DiffuseColor.red * 255),
					(int)(layer.Material.DiffuseColor.green * 255),
					(int)(layer.Material.DiffuseColor.blue * 255));
				listView.Items.Add(item);
			}
            labelLayers.Text = "Layers: " + listView.Items.Count;

			labelInfo.Text = "Total     Verts:" + objMesh.NumVertices + " Tri:" + objMesh.NumFaces;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.labelPath = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.radioButtonMat = new System.Windows.Forms.RadioButton();
            this.radioButtonOriginal = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.radioButtonLayerRenamed = new System.Windows.Forms.RadioButton();
            this.labelLayers = new System.Windows.Forms.Label();
            this.radioButtonDiffrentMap = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "Object Path";
            // 
            // labelPath
            // 
            this.labelPath.Location = new System.Drawing.Point(8, 32);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(496, 16);
            this.labelPath.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(8, 280);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 24);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.Location = new System.Drawing.Point(0, 72);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(512, 176);
            this.listView.TabIndex = 4;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 168;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Vertex";
            this.columnHeader2.Width = 73;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Triangles";
            this.columnHeader3.Width = 105;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Material";
            this.columnHeader4.Width = 145;
            // 
            // radioButtonMat
            // 
            this.radioButtonMat.Location = new System.Drawing.Point(272, 48);
            this.radioButtonMat.Name = "radioButtonMat";
            this.radioButtonMat.Size = new System.Drawing.Size(88, 24);
            this.radioButtonMat.TabIndex = 5;
            this.radioButtonMat.Text = "By Material";
            this.radioButtonMat.CheckedChanged += new System.EventHandler(this.radioButtonMat_CheckedChanged);
            // 
            // radioButtonOriginal
            // 
            this.radioButtonOriginal.Checked = true;
            this.radioButtonOriginal.Location = new System.Drawing.Point(104, 48);
            this.radioButtonOriginal.Name = "radioButtonOriginal";
            this.radioButtonOriginal.Size = new System.Drawing.Size(72, 24);
            this.radioButtonOriginal.TabIndex = 6;
            this.radioButtonOriginal.TabStop = true;
            this.radioButtonOriginal.Text = "Original";
            this.radioButtonOriginal.CheckedChanged += new System.EventHandler(this.radioButtonOriginal_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 23);
            this.label2.TabIndex = 7;
            this.label2.Text = "Import mode";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new System.Drawing.Point(8, 248);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(344, 23);
            this.labelInfo.TabIndex = 8;
            this.labelInfo.Text = "label3";
            this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // radioButtonLayerRenamed
            // 
            this.radioButtonLayerRenamed.Location = new System.Drawing.Point(168, 48);
            this.radioButtonLayerRenamed.Name = "radioButtonLayerRenamed";
            this.radioButtonLayerRenamed.Size = new System.Drawing.Size(104, 24);
            this.radioButtonLayerRenamed.TabIndex = 9;
            this.radioButtonLayerRenamed.Text = "Layer Renamed";
            this.radioButtonLayerRenamed.CheckedChanged += new System.EventHandler(this.radioButtonLayerRenamed_CheckedChanged);
            // 
            // labelLayers
            // 
            this.labelLayers.Location = new System.Drawing.Point(416, 248);
            this.labelLayers.Name = "labelLayers";
            this.labelLayers.Size = new System.Drawing.Size(100, 23);
            this.labelLayers.TabIndex = 10;
            this.labelLayers.Text = "label3";
            this.labelLayers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // radioButtonDiffrentMap
            // 
            this.radioButtonDiffrentMap.Location = new System.Drawing.Point(352, 47);
            this.radioButtonDiffrentMap.Name = "radioButtonDiffrentMap";
            this.radioButtonDiffrentMap.Size = new System.Drawing.Size(104, 24);
            this.radioButtonDiffrentMap.TabIndex = 11;
            this.radioButtonDiffrentMap.Text = "Layer";
            this.radioButtonDiffrentMap.CheckedChanged += new System.EventHandler(this.radioButtonDiffrentMap_CheckedChanged);
            // 
            // FormReadOptions
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(514, 312);
            this.ControlBox = false;
            this.Controls.Add(this.radioButtonDiffrentMap);
            this.Controls.Add(this.labelLayers);
            this.Controls.Add(this.radioButtonLayerRenamed);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.radioButtonOriginal);
            this.Controls.Add(this.radioButtonMat);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormReadOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select import options";
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The handlers do not check sender.Checked, so they also run when a button is unchecked;
		/// each one sets its own mode and rebuilds the table.
		/// </summary>
		void radioButtonOriginal_CheckedChanged(object sender, System.EventArgs e)
		{
			modeSelected = LoadOptionsAssemblyMode.Layers_Pure;
			Build();
		}

        void radioButtonLayerRenamed_CheckedChanged(object sender, System.EventArgs e)
        {
            modeSelected = LoadOptionsAssemblyMode.Layers_Renamed;
            Build();
        }

		void radioButtonMat_CheckedChanged(object sender, System.EventArgs e)
		{
			modeSelected = LoadOptionsAssemblyMode.Material;
			Build();
		}

		private void radioButtonDiffrentMap_CheckedChanged(object sender, EventArgs e)
		{
		    modeSelected = LoadOptionsAssemblyMode.Layers_DifferentMap;
		    Build();
		}
	}
}
