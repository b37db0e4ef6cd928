using System;
using System.IO;

namespace Weldatix.Window.Style
{
    public static class FileFinder
    {
        /// <summary>
        /// Full path of the first of names found in the program folder, then in the current
        /// folder; null when none is there.
        /// </summary>
        public static string FindStyleFile(string[] names)
        {
            foreach (string dir in new string[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                foreach (string name in names)
                {
                    string path = Path.Combine(dir, name);
                    if (File.Exists(path))
                        return path;
                }
            }
            return null;
        }
    }
}
