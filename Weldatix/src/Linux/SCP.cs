using System;
using System.Text;

namespace Weldatix.Linux
{
	/// <summary>
	/// Summary description for SCP.
	/// </summary>
	public class SCP : LinuxCommand
	{
		public SCP(string souceHost, string sourceDir, string destHost, string destDir, string options)
			:base("scp", false)
		{
			// The "--" keeps paths beginning with '-' from being read as scp options.
			args = options + " -- ";
			if (souceHost!="")
			{
				// A remote path is quoted twice: first for the remote shell, then for parsing this
				// process's arguments.
				args += QuoteArgument(souceHost + ":" + QuoteRemote(sourceDir)) + " ";
			}
			else
				args += QuoteArgument(sourceDir) + " ";
			if (destHost!="")
			{
				args += QuoteArgument(destHost + ":" + QuoteRemote(destDir)) + " ";
			}
			else
				args += QuoteArgument(destDir);
			redirectStdErr = true;

		}

		private static string QuoteRemote(string value)
		{
			return "'" + value.Replace("'", "'\\''") + "'";
		}

		private static string QuoteArgument(string value)
		{
			StringBuilder sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in value)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
					sb.Append('\\', backslashes * 2 + 1);
				else
					sb.Append('\\', backslashes);
				backslashes = 0;
				sb.Append(c);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}
	}

}
