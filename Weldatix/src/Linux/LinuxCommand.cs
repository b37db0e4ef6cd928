/*
 * Runs an external program with its standard output redirected, keeps stdout and optionally
 * stderr, and by default splits stdout into rows of space-separated words. The constructor stores
 * the command, the arguments and the stderr choice. Run starts the process, drains its streams,
 * waits for exit and then calls ParseReply when Parse is true, so StdOut, StdErr and Reply hold
 * data only after Run. ProcessList only builds a ps argument string and reuses Run and ParseReply
 * unchanged.
 */
using System;
using System.Diagnostics;
using log4net;
using System.Collections.Generic;

namespace Weldatix.Linux
{
	public class LinuxCommand{

		protected string command;
		protected string args;
		protected string stdOut;
		/// <summary>
		/// Created once in the constructor and only appended to by ParseReply, so a second Run on
		/// the same instance adds its rows after the first run's rows.
		/// </summary>
		protected List<List<string>> reply;
		/// <summary>
		/// Stays null unless redirectStdErr is true.
		/// </summary>
		protected string stdErr;
		
		public bool Parse
		{
			get{ return parse; }
			set{ parse = value; }
		}
		
		public bool LogArgs
		{
			get{ return logArgs; }
			set{ logArgs = value; }
		}
		
		public string Command
		{
			get{ return command; }
		}
		
		public string Args
		{
			get{ return args; }
		}
		
		public string StdOut
		{
			get{ return stdOut; }
		}
		
		public bool RedirectStdErr
		{
			get { return redirectStdErr; }
		}
		
		public string StdErr
		{
			get{ return stdErr; }
		}
		
		public List<List<string>> Reply
		{
			get{ return reply; }
		}

		protected ILog log = LogManager.GetLogger("LinuxCommand");

		/// <summary>
		/// Both flags default to true, so output is parsed and arguments are logged unless a caller
		/// turns them off.
		/// </summary>
		private bool parse = true;
		private bool logArgs = true;
		protected bool redirectStdErr = false;

		public LinuxCommand(string command, string args, bool redirectStdErr)
		{
			this.command = command;
			this.args = args;
			this.redirectStdErr = redirectStdErr;
			reply = new List<List<string>>();
		}
		
		public LinuxCommand(string command, bool redirectStdErr) : this(command, "", redirectStdErr)
		{
		}

		/// <summary>
		/// Returns the child's exit code, or -1 when starting, reading or waiting throws.
		/// </summary>
		public virtual int Run()
		{
			Process process = new Process();
			try{
				log.Info("Run command: "+command+(logArgs ? " "+args : ""));
				process.StartInfo.FileName = command;
				process.StartInfo.Arguments = args;
				process.StartInfo.CreateNoWindow = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError= redirectStdErr;
				process.StartInfo.UseShellExecute = false;
				process.Start();
				// Stderr is read asynchronously while stdout is read to the end, so both pipes
				// drain at once; reading one to completion first could stall if the child filled
				// the other pipe.
				System.Threading.Tasks.Task<string> errTask = redirectStdErr ? process.StandardError.ReadToEndAsync() : null;
				stdOut = process.StandardOutput.ReadToEnd();
				if (redirectStdErr)	stdErr = errTask.Result;
				process.WaitForExit();
				if ((stdErr != null)&&(stdErr != "")) log.Error("Command stdErr: " + stdErr);
				// Parsing runs whatever the exit code is.
				if (parse) ParseReply();
				return process.ExitCode;
			}catch(Exception e){
				log.Error("Error executing command: " + e.ToString());
				return -1;
			}finally{
				process.Dispose();
			}
		}
		
		protected virtual void ParseReply()
		{
			try{
				// For example, "1 a\n2 b\n" splits into "1 a", "2 b" and "", and the empty piece
				// is skipped, giving rows [1,a] and [2,b].
				string[] lines = stdOut.Split('\n');
				int numCol = 0;
				foreach(string line in lines)
				{
					if (line == "")
					{
						continue;
					}
					string trimmedLine = line.Trim();
					// Splitting on a single space keeps empty entries, so "1  a" with two spaces
					// yields three words, and a line holding only spaces becomes a one-word row.
					string[] words = trimmedLine.Split(' ');
					List<string> currWords = new List<string>( words );
					// The first non-empty line fixes the column count; later lines with any other
					// count are logged and dropped.
					if (numCol == 0) numCol = currWords.Count;
					if (currWords.Count == numCol)
						reply.Add( currWords );
					else
						log.Warn("Different number of collumns for line: " + line );
				}
			}catch(Exception e){
				log.Error("Error parsing command reply: " + e.ToString());
				log.Info("Full command reply: " + stdOut);
			}
		}
	}
	
	public class ProcessList : LinuxCommand
	{
		public ProcessList(string options, string collumnList) : base("ps", false)
		{
			// For example, ProcessList("h -C foo", "pid,comm") produces "h -C foo -o pid,comm";
			// the h option makes ps print no header line.
			args = options + " -o " + collumnList;
		}
		
		public ProcessList() : this("h", "pid,comm")
		{
		}
		
		public ProcessList(string processName) : this("h -C "+processName, "pid,comm")
		{
		}
	}
}
