using System;
using log4net;

namespace Weldatix.IO
{
	/// Converter da e verso sintassi del server / client
	public static class PathConverter
	{
		private static ILog log = LogManager.GetLogger("Path Converter");

        /// <summary>
        /// compare two paths, even with windows and linux paths mixed
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static bool Compare(string path1, string path2)
        {
            // Both sides go to Linux form, so "C:\a\b" and "/mnt/c/a/b" compare equal. Apart from
            // the drive letter, the comparison is case-sensitive.
            path1 = WindowsToLinuxPath(path1);
            path2 = WindowsToLinuxPath(path2);
            return (path1 == path2);
        }

		/// <summary>
		/// Parsa un percorso transformandolo nella sintassi corrente OS
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string ParsePath(string path)
		{
			// On a '/' system, anything not starting with '/' is treated as Windows. On Windows,
			// anything starting with '/' is treated as Linux.
			if(path == null)
				return null;

			if(path == "")
				return "";

			// Riconoscimento sistema operativo
			if(System.IO.Path.DirectorySeparatorChar == '/')
			{
				// Verifico se è un percorso windows
				if(path.StartsWith("/"))
					return path;

				// For example, "D:\x" becomes "/mnt/d/x" and "a\b" becomes "a/b". A non-empty path
				// under three characters throws.
				return WindowsToLinuxPathForce(path);
			}
			
			// Verifico se è un percorso linux
			if(path.StartsWith("/"))
				return LinuxToWindowsPathForce(path);

			// Percorso win attuale
			return path;
		}

		/// <summary>
		/// Trasforma un percorso relativo nel formato locale valido per stale
		/// NB: L'intento e' di trasformare qualsiasi percorso in qualcosa che puo' essere combinato 
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string ConvertRelativePathToLocalSystem(string path)
		{
			// Only swaps separators. Drive letters and a leading '/' are kept as they are.
			if(path == null)
				return null;
			
			if(path == "")
				return "";

			if(System.IO.Path.DirectorySeparatorChar == '/')
				// Trasformo le barre in /
				path= path.Replace('\\', '/');
			else
				// Trasformo le barre in \
				path= path.Replace('/', '\\');

			return path;
		}
		
		/// <summary>
		/// Windows to linux path transformations
		/// </summary>
		/// <param name="windowsPath"></param>
		/// <returns></returns>
		public static string WindowsToLinuxPath(string windowsPath)
		{
			// Verifico se è un percorso windows
			if(windowsPath.StartsWith("/"))
				return windowsPath;
			
			// A null path throws here on StartsWith.
			return WindowsToLinuxPathForce(windowsPath);
		}

		public static string WindowsToLinuxPathForce(string windowsPath)
		{
			// For example, "C:\dir\f.txt" lowers the drive to 'c', drops "C:", and gives
			// "/mnt/c/dir/f.txt". Any path whose second character is not ':' only has its slashes
			// swapped.
			if(windowsPath.Length == 0)
				return windowsPath;

			// Verifico se è un percorso windows
			if(windowsPath.Length < 3)
				throw new Exception("Windows path is shorter than 3. winPath = " + windowsPath);

			// Se non c'è unità di partizione gestisco come percorso relativo
			if(windowsPath[1] != ':')
				return windowsPath.Replace("\\", "/");

			// Trasformo in percorso linux
			char driveChar= windowsPath.ToLower()[0];
			windowsPath= windowsPath.Substring(2, windowsPath.Length-2);
			return String.Format("/mnt/{0}{1}", driveChar, windowsPath.Replace("\\", "/"));
		}

		/// <summary>
		/// Linux to windows path transformations
		/// </summary>
		/// <param name="linuxPath"></param>
		/// <returns></returns>
		public static string LinuxToWindowsPath(string linuxPath)
		{
			if(!linuxPath.StartsWith("/"))
				return linuxPath;
			
			return LinuxToWindowsPathForce(linuxPath);
		}

		public static string LinuxToWindowsPathForce(string linuxPath)
		{
			// Only "/mnt/<letter>/..." maps back to a drive, which stays lower case: "/mnt/c/dir"
			// gives "c:\dir". Any other path lands on r:, so "/home/x" gives "r:\home\x".
			try
			{
				// Verifico se è un percorso mappato in host (il mapping deve essere come da WindowsToLinuxPath: /mnt/<a>/)
				if(linuxPath.StartsWith("/mnt/") && linuxPath[6] == '/')
				{
					// Prendo il drive
					char driveChar= linuxPath[5];
					linuxPath= linuxPath.Substring(6, linuxPath.Length-6);
					linuxPath= linuxPath.Replace("/", @"\");
					return String.Format("{0}:{1}", driveChar, linuxPath);
				}
				else
				{
					linuxPath= linuxPath.Replace("/", @"\");
					return "r:" + linuxPath;
				}
			}
			catch(Exception ex)
			{
				// For example, "/mnt/c" is too short for the index check. The error is logged and
				// "" is returned.
				log.Error("Error converting path: " + linuxPath + " (" + ex.ToString() + ")");
				return "";
			}
		}

        /// <summary>
        /// add the path to a directory with a specific syntax
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="serverIsLinux"></param>
        /// <returns></returns>
        public static string RemotePathCombine(bool serverIsLinux, params string[] paths)
        {
            // Strips one trailing separator from the first part and one leading separator from
            // each later part, then joins with the server separator. For example, (true, "/srv/",
            // "/a", "b") gives "/srv/a/b". The caller's array is modified in place.
            string mergedPath = paths[0];

			if(mergedPath.EndsWith("/") || mergedPath.EndsWith("\\"))
				mergedPath = mergedPath.Substring(0, mergedPath.Length-1);

            for (int i = 1; i < paths.Length; i++)
            {
                if (paths[i].StartsWith("/") || paths[i].StartsWith("\\"))
                    paths[i] = paths[i].Substring(1);

                if (serverIsLinux)
                    mergedPath = mergedPath + "/" + paths[i];
                else
                    mergedPath = mergedPath + "\\" + paths[i];
            }
            return mergedPath;
        }

		/// <summary>
		/// retrieve parent directory from a path
		/// linux / and windows \ slash are interpreted wether your native OS is one of that
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
        public static string GetParentDir(string dir)
        {
            // Split at the last '/' without touching the filesystem: "/a/b" gives "/a" and "/a"
            // gives "".
            if (dir.StartsWith("/"))
            {
                int slashPos = dir.LastIndexOf ('/');
                return dir.Substring(0, slashPos);
            }
            else if (System.IO.Path.DirectorySeparatorChar == '/' && dir.Contains("\\"))
            {
                // A Windows path seen on a '/' system is split at its last backslash.
                int slashPos = dir.LastIndexOf ('\\');
                return dir.Substring(0, slashPos);
            }
            else
            {
                // Relative paths resolve against the current directory. For a root, Parent is null
                // and this throws.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(dir);
                return dirInfo.Parent.FullName;
            }
        }
	}
}
