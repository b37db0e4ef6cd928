using System.Drawing;

namespace Weldatix.Installer
{
	/// <summary>
	/// The font of the installer's messages; Init makes it before the first window opens.
	/// </summary>
	public class FontManager
	{
		private static FontManager singleton = new FontManager();
		public static FontManager Singleton
		{
			get { return singleton; }
		}

		private Font defaultFont;
		public Font DefaultFont
		{
			get { return defaultFont; }
		}

		public void Init()
		{
			defaultFont = new Font(FontFamily.GenericSansSerif, 8.25f);
		}
	}
}
