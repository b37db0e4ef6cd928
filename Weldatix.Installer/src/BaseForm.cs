using System.Windows.Forms;

namespace Weldatix.Installer
{
	/// <summary>
	/// Base of the installer's windows.
	/// </summary>
	public class BaseForm : Form
	{
	}
}
