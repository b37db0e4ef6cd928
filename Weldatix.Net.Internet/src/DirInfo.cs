/*
 * Keeps a sorted index of the files in one directory, keyed by file name and cached in a
 * "file.info" file inside that directory. The constructor runs Load, which reads the cached lines,
 * then scans the directory and updates, adds or drops entries against what is on disk. It rewrites
 * file.info only when that scan changed something. Serialize and FromSerial carry the same line
 * format as text, so an index can be rebuilt without disk access.
 */
using System;
using System.Collections;
using System.IO;
using log4net;
using Weldatix.IO;

namespace Weldatix.Net.Internet
{
	public class DirInfo : IEnumerable
	{
		protected static ILog log = LogManager.GetLogger("DirInfo");

		/// <summary>
		/// Values are DirInfoFile objects; SortedList keeps keys ordered, so Save and the
		/// enumerator both follow name order.
		/// </summary>
		private SortedList dirContent = new SortedList();

		private string dirPath; 
		private string filter;
		private string excludeFilter;

		/// <summary>
		/// Set by Load whenever the disk differs from the cached index; the constructor reads it to
		/// decide whether to call Save.
		/// </summary>
		private bool modified = false;

		/// <summary>
		/// Used by FromSerial: no path and no disk access, so DirPath stays null.
		/// </summary>
		public DirInfo() {}

		public DirInfo (string dirPath, string filter,  string excludeFilter) 
		{
			this.dirPath = dirPath;
			this.filter = filter;
			this.excludeFilter = excludeFilter;
			modified = false;
			Load();
			// An unchanged directory leaves file.info untouched.
			if (modified) Save();
		}

		public string DirPath {
			get	{ return dirPath; }
		}

		public int Count	{
			get { return dirContent.Count; }
		}

		/// <summary>
		/// The non-generic SortedList returns null for an unknown key, so this returns null rather
		/// than throwing.
		/// </summary>
		public DirInfoFile this[string Name]
		{
			get
			{
				return (DirInfoFile) dirContent[Name];
			}
		}

		public bool Contains(string name)	{
			return dirContent.Contains(name);
		}

		private void Load()	{

			dirContent.Clear();

			//file.info gia' presente
			if (File.Exists(Path.Combine(dirPath, "file.info"))) {
				FileStream fileStream = null;
				StreamReader sr = null;
				try	{
					fileStream = FileSync.Open(Path.Combine(dirPath, "file.info"), FileMode.Open, FileAccess.Read);
					sr = new StreamReader(fileStream);
					string serialString = sr.ReadLine();
					// Cached lines are parsed only after the exact header that Save writes;
					// otherwise the cache is ignored and every scanned file counts as new.
					if (serialString == "SynolinV1.0")	{
						do
						{
							serialString = sr.ReadLine();
							if (serialString!=null) {
								// Each line is name, a long, DateTime ticks and a string,
								// separated by tabs: "a.txt\t120\t0\tff" gives name a.txt, 120,
								// DateTime(0) and "ff". A later line with the same name overwrites
								// the earlier one.
								string[] sub = serialString.Split('\t');
								dirContent[sub[0]]= new DirInfoFile(sub[0],Convert.ToInt64(sub[1]), new DateTime(Convert.ToInt64(sub[2])), sub[3]);
							}
						}
						while (serialString!=null);
					}
				}
				catch(Exception ex)	{
					// A bad line or read error is only logged; entries parsed so far stay and the
					// scan below still runs.
					log.Error(ex.ToString());
				}
				finally	{
					if (sr != null)	sr.Close();
					FileSync.Close(Path.Combine(dirPath, "file.info"),fileStream);
				}
			}

			//controlla tutti i file della directory
			DirectoryInfo di = new DirectoryInfo(dirPath);
			foreach (FileInfo fi in di.GetFiles(filter)) {
				if (fi.Name == "file.info") continue;
				// The exclude filter is a name suffix, and an empty string disables it: ".tmp"
				// skips "x.tmp".
				if (excludeFilter != "" && fi.Name.EndsWith(excludeFilter)) {
					continue;
				}
				if ((fi.Attributes & FileAttributes.Hidden) != 0 || (fi.Attributes & FileAttributes.System) != 0) {
					log.Debug("SKIP!!!: " + fi.Name);
					continue;
				}
				if (dirContent.ContainsKey(fi.Name))	{
					//controlla con le info gia' nel file.info
					DirInfoFile dif = (DirInfoFile) dirContent[fi.Name];
					// CheckAndChange reports whether the cached entry differed from the file on
					// disk.
					if (dif.CheckAndChange(fi))
						modified = true;
				} else {
					//lo aggiunge alla lista
					modified = true;
					dirContent[fi.Name] = new DirInfoFile(fi);
				}
			}
			// Names are collected first because removing from a SortedList while enumerating its
			// Values throws.
			ArrayList toRemove = new ArrayList();
			foreach (object o in dirContent.Values)	{
				DirInfoFile dif = (DirInfoFile) o;
				// Entries whose isPresent is still false after the scan are dropped.
				if (!dif.isPresent) toRemove.Add(dif.Name);
			}
			foreach (string name in toRemove) {
				modified = true;
				dirContent.Remove(name);
			}
		}

		private void Save() {
			FileStream fs = null;
			try {
				// FileMode.Create truncates the old cache; FileShare.Read lets readers open it
				// while it is written.
				fs = FileSync.Open(Path.Combine(dirPath, "file.info"), FileMode.Create, FileAccess.Write, FileShare.Read);
				Save(fs);
			}
			catch (Exception e){
				log.Error(e.ToString());
			}
			finally {
				FileSync.Close(Path.Combine(dirPath, "file.info"), fs);
				fs = null;
			}
		}

		private void Save(Stream stream) {
			StreamWriter sw = new StreamWriter(stream);
			sw.WriteLine("SynolinV1.0");
			foreach (string k in dirContent.Keys) {
				((DirInfoFile) dirContent[k]).Write(sw);
			} 
			// Closing the writer also closes the stream; for a MemoryStream, ToArray still works
			// afterwards.
			sw.Close();
		}

		/// <summary>
		/// Returns true only when all three names exist: for "a.dat" it looks up "a.dat~", "a.dat"
		/// plus the delta extension, and "a.dat". Each missing one yields "".
		/// </summary>
		public bool GetDletaFileHashes(string mainFileName, out string backupFileHash, out string deltaFileHash, out string newFileHash)	{
			bool ret = true;
			if (Contains(mainFileName + "~"))	backupFileHash = this[mainFileName + "~"].HashCode; else { backupFileHash = ""; ret = false; }
			if (Contains(mainFileName + XDelta.DeltaFileExtension)) deltaFileHash = this[mainFileName + XDelta.DeltaFileExtension].HashCode; else { deltaFileHash = ""; ret = false; }
			if (Contains(mainFileName)) newFileHash = this[mainFileName].HashCode; else { newFileHash = ""; ret = false; }
	
			return ret;
		}

		public string Serialize() {
			MemoryStream memStream = null;
			try	{
				memStream = new MemoryStream();
				Save(memStream);
				byte[] dataByte = memStream.ToArray();
				// StreamWriter writes UTF-8 without a byte order mark by default, so this decode
				// matches it.
				return System.Text.Encoding.UTF8.GetString(dataByte);
			}
			finally {
				if (memStream != null)
					memStream.Close();
				memStream = null;
			}
		}

		/// <summary>
		/// Unlike Load, nothing is caught here, so a malformed line throws to the caller.
		/// </summary>
		public static DirInfo FromSerial(string serial) {
			DirInfo di = new DirInfo();
			StringReader sr = null;
			try	{
				sr = new StringReader(serial);
				string serialString = sr.ReadLine();
				if (serialString == "SynolinV1.0")	{
					do
					{
						serialString = sr.ReadLine();
						if (serialString!=null) {
							string[] sub = serialString.Split('\t');
							di.dirContent[sub[0]]= new DirInfoFile(sub[0],Convert.ToInt64(sub[1]), new DateTime(Convert.ToInt64(sub[2])), sub[3]);
						}
					}
					while (serialString!=null);
				}
			}
			finally	{
				if (sr != null)	sr.Close();
				sr = null;
			}
		
			return di;
		}

		public IEnumerator GetEnumerator() {
			return dirContent.Values.GetEnumerator();
		}

	}
}
