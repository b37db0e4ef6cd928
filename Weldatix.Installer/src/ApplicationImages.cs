using System.Drawing;

namespace Weldatix.Installer
{
	/// <summary>
	/// The installer's button images (normal and mouse-over) and its background, from the
	/// assembly's resources (res/*.png).
	/// </summary>
	public class ApplicationImages
	{
		public Image ButtonOk { get; } = Get("ButtonOk");
		public Image ButtonOkSplashed { get; } = Get("ButtonOkSplashed");
		public Image ButtonOptions { get; } = Get("ButtonOptions");
		public Image ButtonOptionsSplashed { get; } = Get("ButtonOptionsSplashed");
		public Image ButtonBreak { get; } = Get("ButtonBreak");
		public Image ButtonBreakSplashed { get; } = Get("ButtonBreakSplashed");
		public Image ButtonHelp { get; } = Get("ButtonHelp");
		public Image ButtonHelpSplashed { get; } = Get("ButtonHelpSplashed");
		public Image InstallerBackground { get; } = Get("InstallerBackground");

		private static Image Get(string name)
		{
			return Image.FromStream(typeof(ApplicationImages).Assembly.GetManifestResourceStream("Weldatix.Installer.res." + name + ".png"));
		}
	}
}
