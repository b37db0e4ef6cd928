/*
 * Generates an lsyncd configuration file for one source directory and runs lsyncd on it as a child
 * process, which mirrors the directory to a path on the configured remote server with rsync. The
 * constructor writes the config file before anything else. Start launches lsyncd with that file
 * and sends its exit and stderr to the log, and Stop kills it. The config and log paths are built
 * from the directories in the shared LsyncdConfig plus the process id, so the id has to be usable
 * as a file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using Weldatix.Machine;

namespace Weldatix.Linux
{
    public class LsyncProcess
    {
        private static ILog log = LogManager.GetLogger("LsyncProcess");

        private LsyncdConfig config;
        /// <summary>
        /// Stays null until Start gets past the Linux check, so Status reports "Process is null"
        /// and Stop does nothing for an instance that was never started.
        /// </summary>
        private Process proc = null;

        public string ProcessId { get; private set; }
        public string SourceDir { get; private set; }
        public string DstDir { get; private set; }

        public string LogFilePath => Path.Combine(config.LogDir, ProcessId+".log");
        public string StatusFilePath => Path.Combine(config.LogDir, ProcessId + "-status.log");
        /// <summary>
        /// Reports the child's state as text. HasExited throws when the Process object exists but
        /// was never started, and the catch turns that into Error.
        /// </summary>
        public string Status
        {
            get
            {
                try
                {
                    if (proc == null) return "Process is null";
                    if (proc.HasExited) return "Exited";
                    return "Running";
                }
                catch
                {
                    return "Error";
                }
            }
        }
        public string ConfigPath => Path.Combine(config.ConfigDir, ProcessId);

        public LsyncProcess(LsyncdConfig config, string processId, string sourceDir, string dstDir)
        {
            this.config = config;
            this.ProcessId = processId;
            this.SourceDir = sourceDir;
            this.DstDir = dstDir;

            CreateConfig();
        }

        private void CreateConfig()
        {
            // An existing file is kept as it is, so a later instance with the same id but other
            // directories reuses the old source and target.
            if (File.Exists(ConfigPath))
                return;

            try
            {
                using(StreamWriter w  = new StreamWriter(ConfigPath))
                {
                    w.WriteLine("settings {");
                    w.WriteLine("\tlogfile = \"" + LogFilePath + "\",");
                    w.WriteLine("\tstatusFile = \"" + StatusFilePath + "\",");
                    w.WriteLine("\tstatusInterval = 60,");
                    w.WriteLine("\tnodaemon = true");
                    w.WriteLine("}");
                    w.WriteLine();
                    w.WriteLine("sync {");
                        w.WriteLine("\tdefault.rsync,");
                        w.WriteLine("\tsource = \"" + SourceDir + "\",");
                        // The target takes the form server:path, which rsync reads as a remote
                        // destination.
                        w.WriteLine("\ttarget = \"" + config.RemoteServer + ":" + DstDir + "\",");
                        w.WriteLine("\tinit = false,");
                        w.WriteLine("\tdelay = 10,");
                        w.WriteLine("\trsync  = {");
                            w.WriteLine("\t\tperms  = true,");
                            w.WriteLine("\t\towner  = true,");
                            w.WriteLine("\t\tgroup  = true");
                        w.WriteLine("\t}");
                     w.WriteLine("}");
                }
            }
            catch(Exception e)
            {
                log.Error(e.ToString());
                // Removes a partly written file so that the File.Exists check above does not keep
                // a broken config on the next attempt.
                if (File.Exists(ConfigPath))
                    File.Delete(ConfigPath);
            }
        }
        
        public void Start()
        {
            try
            {
                log.Info("Run lsyncd for: " + ProcessId + "Config path: " + ConfigPath);

                if (!PlatformInfo.IsLinux)
                {
                    log.Error("Trying to start lsyncd not under linux. Exiting");
                    return;
                }

                proc = new Process();
                proc.StartInfo.FileName = "lsyncd";
                // The path is wrapped in quotes with inner quotes escaped, so a config path
                // containing spaces reaches lsyncd as one argument.
                proc.StartInfo.Arguments = "\"" + ConfigPath.Replace("\"", "\\\"") + "\""; // application parameters
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.UseShellExecute = false;
                // Without EnableRaisingEvents the Exited handler would never run.
                proc.EnableRaisingEvents = true;
                proc.Exited += Proc_Exited;
                proc.OutputDataReceived += Proc_OutputDataReceived;
                proc.ErrorDataReceived += Proc_ErrorDataReceived;

                var s = proc.Start();
                // Asynchronous reads can begin only after Start; they drive the two DataReceived
                // handlers below.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();

                if (s)
                    log.Info("Run lsyncd for: " + ProcessId + "STARTED");
                else
                    log.Info("Run lsyncd for: " + ProcessId + "ERROR");
            }
            catch (Exception e)
            {
                log.Error("lsyncd error: " + e.ToString());
            }
        }

        /// <summary>
        /// Standard output lines are read but dropped; only stderr lines are logged.
        /// </summary>
        private void Proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void Proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
                log.Error("Lsyncd (" + ProcessId + ") STDERR:" + e.Data);
        }

        private void Proc_Exited(object sender, EventArgs e)
        {
            // Runs whenever lsyncd ends, including after Stop kills it, so a normal stop also logs
            // this error line.
            log.Error("lsyncd process for " + ProcessId + " has exit. Exit code = " + proc.ExitCode);
        }

        public void Stop()
        {
            // Does nothing when lsyncd was never started or has already exited.
            if (proc == null || proc.HasExited)
                return;

            proc.Kill();
        }
    }
}
