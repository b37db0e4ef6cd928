using System;
using System.Drawing;
using System.Windows.Forms;
using Weldatix.Net.Internet.Client.Proxy;

namespace Weldatix.Installer
{
	/// <summary>
	/// Proxy settings of the connection to the update server. OK copies the fields into the
	/// account; Cancel leaves it as it was.
	/// </summary>
	public class FormProxy : Form
	{
		private ProxyAccount proxyAccount;

		private CheckBox checkBoxEnable = new CheckBox();
		private ComboBox comboBoxType = new ComboBox();
		private TextBox textBoxHost = new TextBox();
		private NumericUpDown numericPort = new NumericUpDown();
		private TextBox textBoxUser = new TextBox();
		private TextBox textBoxPwd = new TextBox();
		private Button buttonOk = new Button();
		private Button buttonCancel = new Button();

		public FormProxy(ProxyAccount proxyAccount)
		{
			this.proxyAccount = proxyAccount;
			InitializeComponent();

			checkBoxEnable.Checked = proxyAccount.Enable;
			comboBoxType.Items.AddRange(Enum.GetNames(typeof(ProxyTypes)));
			comboBoxType.SelectedItem = proxyAccount.Type.ToString();
			textBoxHost.Text = proxyAccount.Host;
			numericPort.Value = Math.Max(0, Math.Min(65535, proxyAccount.Port));
			textBoxUser.Text = proxyAccount.User;
			textBoxPwd.Text = proxyAccount.Password;
		}

		private void InitializeComponent()
		{
			this.Text = "Proxy";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ClientSize = new Size(280, 210);

			checkBoxEnable.Text = "Use a proxy";
			checkBoxEnable.Location = new Point(12, 10);
			checkBoxEnable.Size = new Size(200, 20);
			comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
			numericPort.Maximum = 65535;
			textBoxPwd.PasswordChar = '*';

			Control[] fields = { comboBoxType, textBoxHost, numericPort, textBoxUser, textBoxPwd };
			string[] names = { "Type", "Host", "Port", "User", "Password" };
			for(int i = 0; i < fields.Length; i++)
			{
				Label label = new Label();
				label.Text = names[i];
				label.Location = new Point(12, 40 + i * 28);
				label.Size = new Size(70, 20);
				fields[i].Location = new Point(90, 38 + i * 28);
				fields[i].Size = new Size(176, 20);
				this.Controls.Add(label);
				this.Controls.Add(fields[i]);
			}

			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Location = new Point(110, 178);
			buttonOk.Click += new EventHandler(buttonOk_Click);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(192, 178);

			this.Controls.Add(checkBoxEnable);
			this.Controls.Add(buttonOk);
			this.Controls.Add(buttonCancel);
			this.AcceptButton = buttonOk;
			this.CancelButton = buttonCancel;
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			proxyAccount.Enable = checkBoxEnable.Checked;
			if(comboBoxType.SelectedItem != null)
				proxyAccount.Type = (ProxyTypes)Enum.Parse(typeof(ProxyTypes), (string)comboBoxType.SelectedItem);
			proxyAccount.Host = textBoxHost.Text;
			proxyAccount.Port = (int)numericPort.Value;
			proxyAccount.User = textBoxUser.Text;
			proxyAccount.Password = textBoxPwd.Text;
		}
	}
}
