using System.Collections.Generic;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// Named GUI settings (e.g. "&lt;prefix&gt;.&lt;parameter&gt;.Visible"). While InitGuiSettings
    /// is true, controls register the entries they read, with their defaults.
    /// </summary>
    public class InterfaceCustomizer
    {
        public static bool InitGuiSettings = false;

        private static InterfaceCustomizer singleton;
        public static InterfaceCustomizer Singleton
        {
            get { if (singleton == null) singleton = new InterfaceCustomizer(); return singleton; }
        }

        private Dictionary<string, bool> entries = new Dictionary<string, bool>();

        /// <summary>
        /// Registers name with its default; an entry already there keeps its value.
        /// </summary>
        public void AddEntry(string name, bool defaultValue)
        {
            if (!entries.ContainsKey(name))
                entries[name] = defaultValue;
        }

        public bool GetBool(string name, bool defaultValue)
        {
            bool value;
            return entries.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
