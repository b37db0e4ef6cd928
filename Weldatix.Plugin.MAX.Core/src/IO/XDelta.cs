/*
 * Wraps the external xdelta and xdelta3 programs to create, apply and inspect binary delta files,
 * running each one as a child process. The static Version chooses the tool and the file suffix for
 * new deltas ("~~" or "~~3"). When a patch is applied or read, the version is instead detected
 * from the delta file's own suffix. Every argument is quoted for the Windows command-line
 * convention before it is passed to the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Weldatix.Machine;

namespace Weldatix.IO
{
	[Obsolete("Delta path sono legati a path assoluti e quindi non utilizzati" )]
	// Exception of xDelta class
	public class XDeltaException : Exception
	{
		public XDeltaException(string msg)
			: base(msg) { }
	}

	[Obsolete("deve sparire è il wrapper dell'xdelta 1 e 3 ")]
	// xDelta class, helper to calculate delta of file
	// make a call to xdelta console application
	public class XDelta
	{
		private static StringBuilder buffer = null;
		/// <summary>
		/// Defaults to V_1, so DeltaFileExtension is "~~" and xdelta creates deltas unless a caller
		/// sets V_3.
		/// </summary>
		private static XDeltaVersion version = XDeltaVersion.V_1;

		public static XDeltaVersion Version
		{
			get { return XDelta.version; }
			set { XDelta.version = value; }
		}

		public static string DeltaFileExtension
		{
			get {
				return GetDeltaFileExtension(Version);
			}
		}

		public static string GetDeltaFileExtension(XDeltaVersion version)
		{
			if (version == XDeltaVersion.V_3)
				return "~~3";
			else
				return "~~";
		}
		/// <summary>
		/// On Linux the bare name is returned and found through the PATH search; on Windows the
		/// .exe is expected in the application's base directory.
		/// </summary>
		public static string GetXdeltaPath(XDeltaVersion version)
		{
			string xdelta;
			if (version == XDeltaVersion.V_3)
				xdelta = "xdelta3";
			else
				xdelta = "xdelta";

			if (PlatformInfo.IsLinux)
				return xdelta;
			else
				return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, xdelta + ".exe");
		}

		/// <summary>
		/// The version is detected only by suffix, for example "a.max~~" gives V_1 and "a.max~~3"
		/// gives V_3; any other name gives Unknown, which makes the patch and delta builders throw.
		/// </summary>
		public static XDeltaVersion GetDeltaVersion(string fileName)
		{
			if (fileName.EndsWith("~~"))
				return XDeltaVersion.V_1;
			else if (fileName.EndsWith("~~3"))
				return XDeltaVersion.V_3;
			else
				return XDeltaVersion.Unknown;
		}

		public static string LastMessage { get { return buffer.ToString(); } }

		static XDelta()
		{
			buffer = new StringBuilder(10000);
		}

		public XDelta()
		{
		}

		public static bool MakeDelta(string filePath)
		{
			return MakeDelta(filePath + "~", filePath);
		}

		public static bool MakeDelta(string filePathOld, string filePathNew)
		{
			// A delta is rebuilt when none exists or when the new file was written later than the
			// file named filePathOld plus "~". For MakeDelta("a.max") that compared file is
			// "a.max~~". Otherwise true is returned without running the tool.
			if (!File.Exists(filePathNew + DeltaFileExtension) || new FileInfo(filePathNew).LastWriteTime.CompareTo(new FileInfo(filePathOld + "~").LastWriteTime) > 0)
			{
				int exitcode = xDelta_CalculateDeltaFile(filePathOld, filePathNew, filePathNew + DeltaFileExtension);
				if (exitcode == 0)
					return (true);
				else
					return (false);
			}
			else return true;
		}

		public static bool MakeManualDelta(string filepathOld, string filepathNew, string filePathDelta)
		{
			int exitcode = xDelta_CalculateDeltaFile(filepathOld, filepathNew, filePathDelta);
			if (exitcode == 0)
				return (true);
			else
				return (false);

		}

		public static bool PatchFile(string filepath, string deltaPath)
		{
			return XDelta.PatchFile(filepath + "~", filepath, deltaPath);
		}

		/// <summary>
		/// A missing delta file throws XDeltaException instead of returning false, and the tool is
		/// chosen by the delta's suffix rather than by Version.
		/// </summary>
		public static bool PatchFile(string oldFilePath, string newFilePath, string deltaFilePath)
		{
			if (File.Exists(deltaFilePath))
			{
				int exitcode = xDelta_aplyPatch(deltaFilePath, oldFilePath, newFilePath);
				if (exitcode == 0)
					return (true);
				else
					return (false);
			}
			else
				throw new XDeltaException("file " + oldFilePath + " don't have a delta");
		}

		/// <summary>
		/// Looks only for the "~~" suffix. Any exception raised while running the tool is replaced
		/// by an XDeltaException holding the text of the shared buffer.
		/// </summary>
		public static string DeltaInfo(string filepath)
		{
			if (File.Exists(filepath + "~~"))
			{
				try
				{
					string strdeltaInfo;
					int exitcode = xDelta_getDeltaInfo(filepath + "~~", out strdeltaInfo);
					if (exitcode == 0)
						return strdeltaInfo;
					else
						new XDeltaException(strdeltaInfo);
				}
				catch (Exception)
				{
					throw new XDeltaException(buffer.ToString());
				}
			}

			throw new XDeltaException("file " + filepath + " not have a delta");
		}

		/// <summary>
		/// Builds one quoted argument so that the command-line parser returns the original text.
		/// Backslashes are doubled only when a quote or the closing quote follows them, and a quote
		/// is escaped with one extra backslash. For example, C:\a b\ becomes "C:\a b\\" and a"b
		/// becomes "a\"b". A null argument becomes "".
		/// </summary>
		private static string QuoteArgument(string argument)
		{
			if (argument == null)
				argument = "";

			StringBuilder quoted = new StringBuilder("\"");
			int backslashes = 0;

			foreach (char ch in argument)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}

				if (ch == '"')
				{
					quoted.Append('\\', backslashes * 2 + 1);
					quoted.Append('"');
				}
				else
				{
					quoted.Append('\\', backslashes);
					quoted.Append(ch);
				}

				backslashes = 0;
			}

			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}

		// new xdelta wrapper
		private static int xDelta_CalculateDeltaFile(string oldFilePath, string newFilePath, string deltaFilePath)
		{
			string cmdLineArgs;

			switch (version)
			{
				case XDeltaVersion.V_1:
					// xdelta 1 syntax: the delta subcommand takes the old file, the new file and
					// then the output delta.
					cmdLineArgs = "delta " + QuoteArgument(oldFilePath) + " " + QuoteArgument(newFilePath) + " " + QuoteArgument(deltaFilePath);
					break;
				case XDeltaVersion.V_3:
					// xdelta3 encodes by default, with -s naming the source (old) file, followed
					// by the new file and the output delta.
					cmdLineArgs = "-s " + QuoteArgument(oldFilePath) + " " + QuoteArgument(newFilePath) + " " + QuoteArgument(deltaFilePath);
					break;
				case XDeltaVersion.Unknown:
				default:
					throw new Exception("Unknown delta version for file: " + deltaFilePath);
			}

			return xDelta_runDeltaCommand(cmdLineArgs, Version);
		}


		private static int xDelta_aplyPatch(string deltaFilePath, string oldFilePath, string newFilePath)
		{
			string cmdLineArgs;

			// Detecting the version here lets a "~~3" delta be applied with xdelta3 even while
			// Version is V_1.
			XDeltaVersion detectedVersion = XDelta.GetDeltaVersion(deltaFilePath);

			switch (detectedVersion)
			{
				case XDeltaVersion.V_1:
					cmdLineArgs = "patch " + QuoteArgument(deltaFilePath) + " " + QuoteArgument(oldFilePath) + " " + QuoteArgument(newFilePath);
					break;
				case XDeltaVersion.V_3:
					// -d decodes and -f lets xdelta3 overwrite an existing output file; -s gives
					// the old file that the delta is applied to.
					cmdLineArgs = "-df -s " + QuoteArgument(oldFilePath) + " " + QuoteArgument(deltaFilePath) + " " + QuoteArgument(newFilePath);
					break;
				case XDeltaVersion.Unknown:
				default:
					throw new Exception("Unknown delta version for file: " + deltaFilePath);
			}

			return xDelta_runDeltaCommand(cmdLineArgs, detectedVersion);
		}

		private static int xDelta_getDeltaInfo(string deltaFilePath, out string deltaInfo)
		{
			string cmdLineArgs = "info " + QuoteArgument(deltaFilePath);

			return xDelta_runDeltaCommand(cmdLineArgs, XDelta.GetDeltaVersion(deltaFilePath), out deltaInfo);
		}



		private static int xDelta_runDeltaCommand(string argumnets, XDeltaVersion version, out string stdOut)
		{
			Process process = new Process();
			process.StartInfo.FileName = GetXdeltaPath(version);
			process.StartInfo.Arguments = argumnets;

			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;

			process.Start();

			// Standard output is read to the end before WaitForExit, so a child that fills the
			// pipe cannot block while this process waits for it.
			stdOut = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			return process.ExitCode;
		}

		/// <summary>
		/// Success is judged by standard error, not the exit code. Empty stderr returns 0, text
		/// containing "warning:" is only logged, and any other text throws XDeltaException.
		/// Failures to start the process are wrapped in XDeltaException too, so any return from
		/// this method is 0.
		/// </summary>
		private static int xDelta_runDeltaCommand(string argumnets, XDeltaVersion version)
		{
			Process process = new Process();

			try
			{
				process.StartInfo.FileName = GetXdeltaPath(version);
				process.StartInfo.Arguments = argumnets;

				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.RedirectStandardError = true;

				process.Start();

				string errorStr = process.StandardError.ReadToEnd();
				process.WaitForExit();

				if (errorStr.CompareTo("") != 0)
				{
					if (errorStr.Contains("warning:")) // HACK Xdelta firma il warning di destazione cartella mancante.
						log4net.LogManager.GetLogger("XDelta").Warn(errorStr);
					else
						throw new XDeltaException(errorStr);
				}
			}
			catch (XDeltaException e)
			{
				// forward the message
				throw e;
			}
			catch (Exception e)
			{
				throw new XDeltaException("xDelta error:" + e.ToString());
			}

			return 0;
		}
	}
}
