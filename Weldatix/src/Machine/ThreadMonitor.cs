/*
 * Logs or formats the threads of operating system processes through System.Diagnostics. A
 * ThreadMonitor owns one background thread that, once Start is called, calls ListWorikingThreads
 * for the current process every periodTime seconds until Dispose clears the loop flag and
 * interrupts the sleep. Between rounds it keeps the previous round's thread ids so that threads
 * not seen before are flagged. The static methods are one-shot: one logs the threads of every
 * process, and the other returns a text report for all processes or for one pid. Each method
 * treats a null thread collection, or one whose first entry is null, as unsupported.
 */
using System;
using System.Threading;
using log4net;
using System.Collections;
using System.Diagnostics;

namespace Weldatix.Machine
{
	public class ThreadMonitor
	{
		Thread thread;
		/// <summary>
		/// Loop flag for the worker thread; only Dispose sets it to false.
		/// </summary>
		bool ancora;
		int sleepTime;
		
		/// <summary>
		/// Thread ids from the previous round; empty at first, so the first round marks every
		/// thread as new.
		/// </summary>
		ArrayList oldThreadsIds = new ArrayList();
		
		static ILog log = LogManager.GetLogger("ThreadsListener");
		
		public ThreadMonitor(int periodTime)
		{
			thread = new Thread(new ThreadStart(_Run));
			// ManagedThreadId is already assigned at construction, so the name holds the monitor
			// thread's own id.
			thread.Name = "["+thread.ManagedThreadId+"]ThreadMonitor";
			ancora = true;
			sleepTime = periodTime;
		}
		
		public void Start(){
			thread.Start();
		}
		
		/// <summary>
		/// Returns without waiting; the worker ends after finishing its current round.
		/// </summary>
		public void Dispose()
		{
			ancora = false;
			thread.Interrupt();
		}
		
		void _Run()
		{
			while (ancora)
			{
				ListWorikingThreads();
				// periodTime is in seconds; for example 30 sleeps 30000 ms. Dispose's Interrupt ends the sleep early.
				try { Thread.Sleep(sleepTime*1000); } catch (ThreadInterruptedException) { }
			}
		}
		
		public static void ListAllWorikingThreads()
		{
            Process[] allProc = Process.GetProcesses();
            if (allProc == null) log.Error("null allProc");
            foreach (Process proc in allProc)
            {
                ProcessThreadCollection myThreads = proc.Threads;
                log.Debug("process: " + proc.ProcessName + " id: " + proc.Id);
                // Mono gives null or a collection of null entries.
                if (myThreads == null || (myThreads.Count > 0 && myThreads[0] == null))
                {
                	log.Error("myThreads is null. This is not implemented under mono");
                	// break leaves the whole process loop, so no process after this one is logged.
                	break;
                }
                foreach (ProcessThread thread in myThreads)
                {
                	DateTime	startTime = thread.StartTime;
                	TimeSpan	cpuTime = thread.TotalProcessorTime;
                	int			priority = thread.BasePriority;
                	log.Debug("  thread:  " + thread.Id);
                	log.Debug("    started: " + startTime.ToString());
                	log.Debug("    CPU time: " + cpuTime);
                	log.Debug("    priority: " + priority);
                }
            }
		}
		
		public static String GetAllWorikingThreads()
		{
			// -1 selects every process.
			return GetWorikingThreads(-1);
		}

		public static String GetWorikingThreads(int pid)
		{
			Process[] allProc = Process.GetProcesses();
			String ris = "";
            foreach (Process proc in allProc)
            {
            	// With a real pid, all other processes are skipped.
            	if ((pid != -1)&&(pid != proc.Id)) continue;
                ProcessThreadCollection myThreads = proc.Threads;
                ris += "process: " + proc.ProcessName + " id: " + proc.Id + "\n";
                // Returning here discards the text gathered for earlier processes.
                if (myThreads == null || (myThreads.Count > 0 && myThreads[0] == null)) return "myThreads is null. This is not implemented under mono";
                foreach (ProcessThread thread in myThreads)
                {
                	DateTime	startTime = thread.StartTime;
                	TimeSpan	cpuTime = thread.TotalProcessorTime;
                	int			priority = thread.BasePriority;
                	System.Diagnostics.ThreadState	tState = thread.ThreadState;
                	ris += "  thread:  " + thread.Id + "\n";
                	ris += "    started: " + startTime.ToString() + "\n";
                	ris += "    CPU time: " + cpuTime + "\n";
                	ris += "    priority: " + priority + "\n";
                	ris += "    thread state: " + tState.ToString() + "\n";
                }
            }
            return ris;
		}

		public void ListWorikingThreads()
		{
            Process allProc = Process.GetCurrentProcess();
            ArrayList newThreadsIds = new ArrayList();
            ProcessThreadCollection myThreads = allProc.Threads;
            log.Debug("process: " + allProc.ProcessName + " id: " + allProc.Id);
            if (myThreads == null || (myThreads.Count > 0 && myThreads[0] == null))
            {
                log.Error("myThreads is null. This is not implemented under mono");
                return;
            }
            foreach (ProcessThread thread in myThreads)
            {
            	DateTime	startTime = thread.StartTime;
            	TimeSpan	cpuTime = thread.TotalProcessorTime;
            	int			priority = thread.BasePriority;
            	System.Diagnostics.ThreadState	tState = thread.ThreadState;
                // ArrayList stores boxed ints, and Contains compares them by value.
                if (!oldThreadsIds.Contains(thread.Id))
                {
                log.Debug("!!!New thread");
                }
            	log.Debug("  thread:  " + thread.Id);
            	log.Debug("    started: " + startTime.ToString());
            	log.Debug("    CPU time: " + cpuTime);
            	log.Debug("    priority: " + priority);
            	log.Debug("    thread state: " + tState.ToString());
            	newThreadsIds.Add(thread.Id);
            }
			// The list is replaced, not merged, so only threads absent from the immediately
			// previous round are flagged and vanished threads are not reported.
			oldThreadsIds = newThreadsIds;
			log.Debug("Number of working threads: " + newThreadsIds.Count);
		}
	}
}
