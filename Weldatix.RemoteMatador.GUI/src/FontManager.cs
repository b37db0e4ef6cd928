using System.Drawing;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// The font the kit's controls start with.
    /// </summary>
    public class FontManager
    {
        private static FontManager singleton;
        public static FontManager Singleton
        {
            get { if (singleton == null) singleton = new FontManager(); return singleton; }
        }

        public Font DefaultFont { get; } = new Font(FontFamily.GenericSansSerif, 8.25f);
    }
}
