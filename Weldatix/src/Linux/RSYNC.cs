using System;
using System.Diagnostics;
using System.Text;

using log4net;

namespace Weldatix.Linux
{
	/// <summary>
	/// Summary description for RSYNC.
	/// </summary>
	public class RSYNC
	{
		protected ILog log = LogManager.GetLogger("RSYNC command");
		protected string	command;
		protected string	args;
		protected string	stdErr;
		
		public string StdErr
		{
			get{ return stdErr; }
		}

		public RSYNC(string sourceHost, string sourceDir, string destHost, string destDir, bool useDoubleQuotations)
			: this("-avc", sourceHost, sourceDir, destHost, destDir, useDoubleQuotations)
		{
			
		}

		public RSYNC(string rsyncOptions, string souceHost, string sourceDir, string destHost, string destDir, bool useDoubleQuotations)
		{
			// The "--" ends option parsing, so a path starting with '-' is not taken as an rsync
			// option.
			args = rsyncOptions + " -- ";
			string source = useDoubleQuotations ? QuoteRemote(sourceDir) : sourceDir;
			if (souceHost!="")
				source = souceHost + ":" + source;
			args += QuoteArgument(source) + " ";
			string dest = destDir;
			if (destHost!="")
				dest = destHost + ":" + dest;
			args += QuoteArgument(dest);

		}

		/// <summary>
		/// Wraps the value in single quotes for the remote shell and writes each embedded quote as
		/// '\'' : it's becomes 'it'\''s'.
		/// </summary>
		private static string QuoteRemote(string value)
		{
			return "'" + value.Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Backslashes are literal unless they come before a quote. Before a quote they are doubled
		/// and one more escapes the quote, so a\"b becomes "a\\\"b". Trailing ones are doubled
		/// before the closing quote, so dir\ becomes "dir\\".
		/// </summary>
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

		public virtual int Run()
		{
			Process p = new Process();
			try
			{
				log.Info("Run command: " + command + " " + args);
				p.StartInfo.FileName = "rsync";
				p.StartInfo.Arguments = args;
				p.StartInfo.CreateNoWindow = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.RedirectStandardError = true;
				p.StartInfo.UseShellExecute = false;
				
				p.Start ();
				p.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);
				p.BeginOutputReadLine();
				// Stdout is drained asynchronously while stderr is read to the end here, so
				// neither pipe can fill and block the child.
				stdErr = p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (stdErr!=null && stdErr!="")
					log.Error("rsync stdErr: " + stdErr);
				return p.ExitCode;
			}
			catch (Exception ex)
			{
				log.Error("Error executing command: " + ex.ToString());
				// Returns -1 when the process can't be started or read. Otherwise it returns
				// rsync's own exit code.
				return -1;
			}
			finally
			{
				p.Dispose();
			}
		}

		private	void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			log.Info("\t\tRSYNC: " + e.Data);
		}
	}
}
