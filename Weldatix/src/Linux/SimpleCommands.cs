/*
 * Static wrappers over LinuxCommand for common shell tools. Each one builds a command line, runs
 * it synchronously and returns stdout, stderr or a count of parsed rows. Path, host and password
 * arguments are wrapped in double quotes after Escape.
 */
using System;
using log4net;

namespace Weldatix.Linux
{
	public static class SimpleCommands
	{
		/// <summary>
		/// Turns null into an empty string and puts a backslash before each double quote, so a"b
		/// becomes a\"b.
		/// </summary>
		static string Escape(string value)
		{
			return value == null ? "" : value.Replace("\"", "\\\"");
		}
		
		public static void Kill(int pid)
		{
			// -9 sends SIGKILL; Parse is off because the output is not used.
			LinuxCommand c = new LinuxCommand("kill", "-9 "+pid, false);
			c.Parse = false;
			c.Run();
		}
		
		public static void Kill_INT(int pid)
		{
			// Sends SIGINT, which the target process can catch, unlike Kill.
			LinuxCommand c = new LinuxCommand("kill", "-INT "+pid, false);
			c.Parse = false;
			c.Run();
		}
		
		public static string Whoami()
		{
			LinuxCommand c = new LinuxCommand("whoami", false);
			c.Parse = false;
			c.Run();
			return c.StdOut;
		}
		
		public static string LsL(string path)
		{
			// Stderr is redirected so that an error is logged by Run, while only stdout is
			// returned.
			LinuxCommand c = new LinuxCommand("ls", "-l "+"\""+Escape(path)+"\"", true);
			c.Parse = false;
			c.Run();
			return c.StdOut;
		}
		
		public static string SymbolicLink(string targetPath, string linkPath)
		{
			LinuxCommand c = new LinuxCommand("ln", "-s "+"\""+Escape(targetPath)+"\""+" "+"\""+Escape(linkPath)+"\"", true);
			c.Parse = false;
			c.Run();
			return c.StdOut;
		}
		
		public static string Chmod(string fileMode, string filePath)
		{
			// The path is quoted only when it does not already start with a quote, so a pre-quoted
			// path passes through as is; an empty path throws here, before any process runs.
			if (filePath[0] != '\"') filePath = "\"" + Escape(filePath) + "\"";
			LinuxCommand c = new LinuxCommand("chmod", fileMode+" "+filePath, false);
			c.Parse = false;
			c.Run();
			return c.StdOut;
		}					
		
		public static string Sync()
		{
			LinuxCommand c = new LinuxCommand("sync", "", false);
			c.Parse = false;
			c.Run();
			return c.StdOut;
		}
		
		public static int GetCPUNum()
		{
			// Parse stays on, so each "processor" line of /proc/cpuinfo becomes one row and the
			// row count is the result.
			LinuxCommand c = new LinuxCommand("grep", "processor /proc/cpuinfo", false);
			c.Run();
			return c.Reply.Count;
		}
		
		public static string Ipmitool( string host, string password, string command)
		{
			// The command text is appended unquoted. LogArgs is off so the password never reaches
			// the log, and stderr is returned instead of stdout.
			LinuxCommand c = new LinuxCommand("ipmitool", "-I lanplus -H "+"\""+Escape(host)+"\""+" -P "+"\""+Escape(password)+"\""+" "+command, true);
			c.Parse = false;
			c.LogArgs = false;
			c.Run();
			return c.StdErr;
		}
	}
}
