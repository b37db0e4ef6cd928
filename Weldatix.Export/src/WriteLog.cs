/*
 * Appends a message line to the file at Path, reopening it on each call. A null Path turns logging
 * off.
 */
using System.IO;
using Weldatix.Export;

namespace Weldatix.Export
{
    public static class WriteLog
    {
        public static string Path;
        public static void Write(string message)
        {
            if (Path == null)
                return;
            StreamWriter sw = new StreamWriter(Path, true);
            sw.WriteLine(message);
            sw.Close();
        }
    }
}
