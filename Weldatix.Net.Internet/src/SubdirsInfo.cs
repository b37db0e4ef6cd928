/*
 * Holds the names of a directory's immediate subdirectories, read from disk or from a tab-joined
 * string, for serialization and membership checks.
 */
using System;
using System.Collections;
using System.IO;
using log4net;

namespace Weldatix.Net.Internet
{

	public class SubdirsInfo
	{
		private ArrayList subdirsList;

		public SubdirsInfo(string path)	{
			subdirsList = new ArrayList();
			DirectoryInfo di = new DirectoryInfo(path);
			foreach (DirectoryInfo subdir in di.GetDirectories()) {
				subdirsList.Add(subdir.Name);
			}
		}

		public SubdirsInfo(string[] list) {
			subdirsList = new ArrayList(list);
		}

		public IEnumerator SubDirList {
			get	{ return subdirsList.GetEnumerator(); }
		} 

		public string Serialize() {
			string o = "";
			foreach (string s in subdirsList) o += s + "\t";
			// Trims the trailing tab: ["a","b"] gives "a\tb", and an empty list stays "".
			if (o.Length > 1) o = o.Substring(0, o.Length -1);
			return o;
		}

		public static SubdirsInfo FromSerial(string serial) {
			string [] ret;
			// An empty string maps to no names, since Split would return one empty name.
			if (serial != "") ret = serial.Split('\t'); else ret = new string[0];
			return new SubdirsInfo(ret);
		}

		public bool ContainsSubdir(string dirName) {
			// Uses string equality, so the match is case-sensitive.
			return subdirsList.Contains(dirName);
		}
	}

}
