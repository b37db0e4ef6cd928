using System;
using System.Management;
using System.Data;
using System.Threading;
using log4net;

namespace Weldatix.Machine
{
	/// <summary>
	/// The observer sets the flag on its callback thread while the caller polls IsComplete. Only
	/// the last object delivered is kept.
	/// </summary>
	public class MyHandler
	{
		private bool isComplete = false;
		private System.Management.ManagementBaseObject 
			returnObject;
	
		public void Done(object sender, System.Management.ObjectReadyEventArgs e)
		{
			isComplete = true;
			returnObject = e.NewObject;
		}
		public bool IsComplete
		{
			get{return isComplete;}
		}
		public ManagementBaseObject ReturnObject
		{
			get{return returnObject;}
		}
	}
	public class RemoteMachine
	{
		public	string IP;
		public	string User;
		public	string Password;
		public	RemoteMachine(string ip, string user, string pass)
		{
			IP = ip;
			User = user;
			Password = pass;
		}

	}

	/// <summary>
	/// Summary description for WMIHelper.
	/// </summary>
	public class WMIHelper
	{
		protected static ILog log = LogManager.GetLogger("WMIHelper");

		public WMIHelper()
		{
		}

		void updateStatus(string msg)
		{
		}

		/// <summary>
		/// Backslashes are doubled before quotes are escaped, so the backslash added in front of a
		/// quote is not doubled again: O'Brien becomes O\'Brien. Null is returned unchanged.
		/// </summary>
		private static string EscapeWql(string value)
		{
			if (value == null)
				return value;
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Takes the drive letter from the first character, so the path must start with one:
		/// "D:\data" queries device "D:". An empty path throws from Substring. FreeSpace is in
		/// bytes. On Linux it only logs the path and throws.
		/// </summary>
		public static long FreeSpace(string path) 
		{
			if (PlatformInfo.IsLinux) {
				log.Debug("path " + path);
				throw new NotImplementedException();
			}
			string drive = path.Substring(0,1);
			ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
			disk.Get();
			return Convert.ToInt64(disk["FreeSpace"]);
		}


		public static int RunningProcesses(string processName)
		{
			// On Linux this always reports one instance without querying anything.
			if (PlatformInfo.IsLinux)
				return 1;
			// Name must match exactly, including any extension, and every matching instance is
			// counted.
			string sq = "SELECT Name  FROM Win32_Process where Name='" + EscapeWql(processName) + "'";
			SelectQuery q = new SelectQuery(sq);

			ManagementScope s = new ManagementScope(@"\\.\root\CIMV2");
			ManagementObjectSearcher mos = new ManagementObjectSearcher(s, q);
			
			ManagementObjectCollection moc = mos.Get();
			int i=0;
			foreach(ManagementObject mo in moc)
			{
				i++;
			}
			return i;
		}

		public static DataTable RunningProcesses()
		{
			if (PlatformInfo.IsLinux)
				return new DataTable();
			string sq = "SELECT Name, ProcessId, Caption, ExecutablePath  FROM Win32_Process";
			SelectQuery q = new SelectQuery(sq);

			ManagementScope s = new ManagementScope(@"\\.\root\CIMV2");
			ManagementObjectSearcher mos = new ManagementObjectSearcher(s, q);
			
			ManagementObjectCollection moc = mos.Get();
			DataTable dt = new DataTable();

			dt.Columns.Add("Name", Type.GetType("System.String"));
			dt.Columns.Add("ProcessId", Type.GetType("System.Int32"));
			dt.Columns.Add("Caption", Type.GetType("System.String"));
			dt.Columns.Add("Path", Type.GetType("System.String"));
			foreach (ManagementObject mo in moc)
			{
				DataRow dr = dt.NewRow();
				dr["Name"] = mo["Name"].ToString();
				dr["ProcessId"] = Convert.ToInt32(mo["ProcessId"]);
				// Caption and Path stay DBNull when the process gives no value. Name and ProcessId
				// are read without a null check.
				if (mo["Caption"]!=null)
					dr["Caption"] =  mo["Caption"].ToString();
				if (mo["ExecutablePath"]!=null)
					dr["Path"] =  mo["ExecutablePath"].ToString();
				dt.Rows.Add(dr);

			}
			return dt;
		}

		ManagementObjectCollection getProcessCollection(string stringQuery,
														RemoteMachine machine)
		{
			string strHost = "";
			ManagementObjectSearcher searcher;
			ManagementObjectCollection queryCollection = null;
			ObjectQuery query;
			ConnectionOptions coOptions = new ConnectionOptions();
			
			strHost = machine.IP;
			coOptions.Username = machine.User;
			coOptions.Password = machine.Password;
			ManagementScope remoteScope = new ManagementScope("\\\\" + strHost + "\\root\\cimv2", coOptions);
			updateStatus("Getting Services Information");
			//connect to the remote machine
			query = new ObjectQuery(stringQuery);
			searcher = new ManagementObjectSearcher(remoteScope,query);
			//Get the requested management object collection from the remote machine
			queryCollection = searcher.Get();
			updateStatus("Ready");
			return queryCollection;
		}


		public void CreateProcess1(string stringCommandLine, RemoteMachine machine, NotifyHandler notify)
		{

		}


		//Create a remote process
		public void CreateProcess(string stringCommandLine, RemoteMachine machine, NotifyHandler notify)
		{
			ManagementOperationObserver observer = new ManagementOperationObserver();
			MyHandler completionHandler = new MyHandler();
			observer.ObjectReady += new ObjectReadyEventHandler(completionHandler.Done);

			string strHost = "";
			//create a new process, call the create method of class win32_process
			ConnectionOptions coOptions = new ConnectionOptions();
			coOptions.EnablePrivileges = true; //set required privilege
			coOptions.Authentication = AuthenticationLevel.Call;
			coOptions.Impersonation = ImpersonationLevel.Impersonate;
			
			strHost = machine.IP;
			if(strHost.Trim().Length==0)
			{
				// The first notify argument is true for an error and false for success.
				if(notify!=null)
					notify(true, "Must enter machine IP address or name.");
				return;
			}
			coOptions.Username = machine.User;
			coOptions.Password = machine.Password;
			ManagementScope remoteScope = new ManagementScope("\\\\" + strHost + "\\root\\cimv2", coOptions);
			
			ManagementPath classMpath = new ManagementPath("Win32_Process");	
			ManagementClass classInstance =
				new ManagementClass(remoteScope, classMpath, null);

			updateStatus(("Create process " + stringCommandLine + "."));
			//Execute the method
			object[] parms = new object[]{stringCommandLine,null,null,0};  
            classInstance.InvokeMethod(observer,"Create", parms);

			// Polls every 500 ms and gives up after 11 sleeps, about 5.5 seconds.
			int iter=0;
			while (!completionHandler.IsComplete)
			{
				if (iter>10)
				{
					if(notify!=null)
						notify(true, "Create process timed out.Terminate Process Status");
					return;
				}
				Thread.Sleep(500);
				iter++;
			}

			if (iter!=10)
			{
				// A returnValue of "0" from Create means the process was started.
				if (completionHandler.ReturnObject.Properties["returnValue"].Value.ToString() == "0")
				{
					if(notify!=null)
						notify(false, "");
				}
				else
				{
					if(notify!=null)
						notify(true, "Error creating new process. Create New Process");
				}
			}

		}

		//kill a remote process by name
		public void KillProces(string ProcessName, RemoteMachine machine, NotifyHandler notify)
		{
			//it is asynchronous so we need to know when the command
			//completes.  we do that by registering for an event so we will
			//be able to get the status of the invoked function
			ManagementObjectCollection moCol;
			ManagementOperationObserver observer = new ManagementOperationObserver();
			MyHandler completionHandler = new MyHandler();
			observer.ObjectReady += new ObjectReadyEventHandler(completionHandler.Done);
			//Create the query to terminate process
			moCol = getProcessCollection("Select * from Win32_Process Where Name = '" + EscapeWql(ProcessName) + "'",machine);

			if(moCol==null)
			{
				if(notify!=null)
					notify(true, "no process present");
				return;
			}

				//Invoke the method on the collection of ManagementObjects returned from the query
			updateStatus("Invoking terminate process");
			// Each matching process gets its own asynchronous Terminate, and all of them report to
			// the same observer.
			foreach (ManagementObject mo in moCol)
			{
				//For each process in this collection, terminate this process
				mo.InvokeMethod(observer, "Terminate", null);
			}
			// Stops after 10 sleeps of 500 ms, about 5 seconds.
			int iter=0;
			while (!completionHandler.IsComplete)
			{
				if (iter==10)
				{
					if(notify!=null)
						notify(true, "Terminate process timed out. Terminate Process Status");
					return;
				}
				Thread.Sleep(500);
				iter++;
			}
				
			if (iter!=10)
			{
				if (completionHandler.ReturnObject.Properties["returnValue"].Value.ToString() == "0")
				{
					if(notify!=null)
						notify(false, "");
				}
				else
				{
					if(notify!=null)
						notify(true, "Error terminating process. Terminate Process");
				}
			}
		}

		
		public void Shutdown(RemoteMachine machine, NotifyHandler notify)
		{
			string strHost = "";
			
			ManagementOperationObserver observer = new ManagementOperationObserver();
			MyHandler completionHandler = new MyHandler();
			observer.ObjectReady += new ObjectReadyEventHandler(completionHandler.Done);
			ConnectionOptions coOptions = new ConnectionOptions();
			
			strHost = machine.IP;
			coOptions.Username = machine.User;
			coOptions.Password = machine.Password;
			ManagementScope remoteScope = new ManagementScope("\\\\" + strHost + "\\root\\cimv2", coOptions);
			// Win32Shutdown needs the shutdown privilege, so privileges are enabled on the scope
			// before querying.
			remoteScope.Options.EnablePrivileges = true;
			
			ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
			

			ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(remoteScope,oq);
			ManagementObjectCollection moc = moSearcher.Get();

			//Shutdown found objects
			foreach (ManagementObject mo in moc)
			{
				string[] o1 = {"2","0"};
				mo.InvokeMethod("Win32Shutdown", o1);
         
			}

			
		}
	}

}
