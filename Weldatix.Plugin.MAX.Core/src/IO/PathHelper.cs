/*
 * Joins path segments left to right: the first is kept as it is and each later one is added with
 * Path.Combine, so a rooted later segment replaces everything before it. An empty array returns
 * "". A null segment, or any error from Path.Combine, is rethrown as one Exception whose message
 * lists every segment separated by "|", with null shown as "null".
 */
using System;
using System.IO;

namespace Weldatix.IO
{
	/// <summary>
	/// Classe per gesitre la path di sistema
	/// </summary>
    public class PathHelper
    {
        public static string Combine(params string[] paths)
        {
            string path = "";
            try
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    string currentPath = paths[i];
                    // Path.Combine would throw ArgumentNullException on null; this check throws
                    // first so the message can name the segment index.
                    if (currentPath == null) throw new Exception("Empty parameter: " + i);
                    if (i == 0) path = currentPath;
                    else path = Path.Combine(path, currentPath);

                }
            }
            catch (Exception e)
            {
                string pathsList = "";
                for (int i = 0; i < paths.Length; i++)
                {
                    if (i > 0)
                        pathsList += "|";
                    if (paths[i] == null)
                        pathsList += "null";
                    pathsList += paths[i];
                }
                throw new Exception("Can not combine paths: " + pathsList + " " + e.ToString());
            }
            return path;
        }
    }
}
