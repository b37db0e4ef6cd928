using System;
using System.Drawing;
using System.Windows.Forms;

namespace Weldatix.Installer
{
	/// <summary>
	/// Tells what to do about the error whose id the login window shows (ApplicationManager.LastErrorId).
	/// </summary>
	public class FormMyHelp : Form
	{
		public FormMyHelp(int errorId)
		{
			Label labelHelp = new Label();
			Button buttonOk = new Button();

			this.Text = "Help";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ClientSize = new Size(360, 130);

			labelHelp.Location = new Point(12, 12);
			labelHelp.Size = new Size(336, 80);
			labelHelp.Text = GetHelp(errorId);
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Location = new Point(273, 98);

			this.Controls.Add(labelHelp);
			this.Controls.Add(buttonOk);
			this.AcceptButton = buttonOk;
		}

		private static string GetHelp(int errorId)
		{
			switch(errorId)
			{
			case 1:
				return "The update server could not be found. Check your internet connection and, if you connect through a proxy, its settings.";
			case 2:
				return "The update server did not accept the request. Check your internet connection and try again later.";
			case 3:
				return "Synolin cannot write to its folder. Install it in a folder where you have write permission.";
			default:
				return "Error " + errorId + ".";
			}
		}
	}
}
