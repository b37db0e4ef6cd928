using System;
using System.IO;

namespace Weldatix.IO
{
	public static class PathConverter
	{
		static log4net.ILog log = log4net.LogManager.GetLogger("Path Converter");

		public static bool Compare(string path1, string path2)
		{
            path1 = WindowsToLinuxPath(path1);
            path2 = WindowsToLinuxPath(path2);
			return path1 == path2;
		}

		public static string ParsePath(string path)
		{
			if (path == null)
				return null;

			if (path == "")
				return "";

			// linux client
			if (Path.DirectorySeparatorChar == '/')
			{
				// linux path
				if (path.StartsWith("/"))
					return path;

				return WindowsToLinuxPathForce(path);
			}
			// windows client
			else
			{
				// linux path
				if (path.StartsWith("/"))
					return LinuxToWindowsPathForce(path);

				return path;
			}
		}

		public static string ConvertRelativePathToLocalSystem(string path)
		{
			if (path == null)
				return null;

			if (path == "")
				return "";


			// linux client
			if (Path.DirectorySeparatorChar == '/')
			{
				// Only separators are swapped; no drive or mount prefix is added or removed.
				if (path.Contains("\\"))
					return path.Replace('\\', '/');
			}
			// windows client
			else
			{
				if (path.Contains("/"))
					return path.Replace('/', '\\');
			}

			return path;
		}


		/// <summary>
		/// Convert windows path to a linux standard. 
		/// return path untouched if the path is already a linux standard one.
		/// </summary>
		/// <param name="windowsPath"></param>
		/// <returns></returns>
		public static string WindowsToLinuxPath(string windowsPath)
		{
			// check if the input path is a linux path
			if (windowsPath.StartsWith("/"))
			{
				return windowsPath;
			}

			return WindowsToLinuxPathForce(windowsPath);
		}

		/// <summary>
		/// Convert a windows path in to a linux standart.
		/// Do a force conversion avoiding competitive detections of linux path.
		/// </summary>
		/// <param name="windowsPath">Windows path to convert</param>
		public static string WindowsToLinuxPathForce(string windowsPath)
		{
			if (windowsPath.Length == 0)
				return windowsPath;

			// At least a drive letter, a colon and one more character are needed; shorter text
			// other than empty throws.
			if (windowsPath.Length < 3)
				throw new Exception("Windows path is shorter than 3. winPath = " + windowsPath);

			// Example: "C:\a\b" keeps "c", drops "C:", and gives "/mnt/c/a/b".
			char driveLetter = windowsPath.ToLower()[0];
			windowsPath = windowsPath.Substring(2, windowsPath.Length - 2);

			return "/mnt/" + driveLetter + windowsPath.Replace("\\", "/");
		}


		/// <summary>
		/// Convert linux path to a windows standard. 
		/// Return path untouch if the path is already a windows standard one.
		/// </summary>
		/// <param name="linuxPath"></param>
		/// <returns></returns>
		public static string LinuxToWindowsPath(string linuxPath)
		{
			// check if the input path is a windows path
			if (!linuxPath.StartsWith("/"))
			{
				return linuxPath;
			}

			return LinuxToWindowsPathForce(linuxPath);
		}

		public static string LinuxToWindowsPathForce(string linuxPath)
		{
			try
			{
				// Only "/mnt/x/..." with one letter at index 5 maps to that drive; "/mnt/c/a"
				// gives "c:\a".
				if (linuxPath.StartsWith("/mnt/") && linuxPath[6] == '/')
				{
					char driveLetter = linuxPath[5];
					linuxPath = linuxPath.Substring(6, linuxPath.Length - 6);
					linuxPath = linuxPath.Replace("/", "\\");
					return driveLetter + ":" + linuxPath;
				}

				// Every other Linux path goes under drive r:, so "/srv/a" gives "r:\srv\a".
				linuxPath = linuxPath.Replace("/", "\\");
				return "r:" + linuxPath;
			}
			catch (Exception e)
			{
				// Any failure, such as a path too short for index 6, is logged and returns an
				// empty string.
				log.Error("Error converting path: " + linuxPath + " (" + e.ToString() + ")");
				return "";
			}
		}


		/// <summary>
		/// Only one trailing separator is trimmed from the first part and one leading separator
		/// from each later part; the caller's array is changed in place.
		/// </summary>
		public static string RemotePathCombine(bool serverIsLinux, params string[] paths)
		{
			string outDir = paths[0];

			if (outDir.EndsWith("/") || outDir.EndsWith("\\"))
				outDir = outDir.Substring(0, outDir.Length - 1);


			for (int i = 1; i < paths.Length; i++)
			{
				if (paths[i].StartsWith("/") || paths[i].StartsWith("\\"))
					paths[i] = paths[i].Substring(1);

				if (serverIsLinux)
					outDir = outDir + "/" + paths[i];
				else
					outDir = outDir + "\\" + paths[i];
			}

			return outDir;
		}


		/// <summary>
		/// Get the parend directory from a path.
		/// 
		/// Use directory separator:
		/// 1) local filesystem separator ("\\" on windows and "/" on linux)
		/// 2) "/" to identify a linux path assuming the path is from remote server.
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
		public static string GetParentDir(string dir)
		{
			// handle server reference path
			// we assume that if a path start with '/' is a path of a remote/reference server
			if (dir.StartsWith("/"))
			{
				// For "/a/b" this gives "/a"; for "/a" it gives an empty string.
				int ln = dir.LastIndexOf('/');
				return dir.Substring(0, ln);
			}

			// misconvert local windows path
			if (Path.DirectorySeparatorChar == '/' && dir.Contains("\\"))
			{
				int ln = dir.LastIndexOf('\\');
				return dir.Substring(0, ln);
			}

			// agnostic (platform independent)
			DirectoryInfo di = new DirectoryInfo(dir);
			// Parent is null at a root, so a root path throws here.
			return di.Parent.FullName;
		}
		
	}
}
