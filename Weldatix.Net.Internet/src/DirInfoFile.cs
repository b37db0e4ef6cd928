/*
 * Holds one file's name, size, last-write time and content hash, plus whether it was found.
 * Entries come from a serialized line, from a FileInfo (hashing the content), or from the matching
 * row of a directory's file.info listing. Write and Serialize emit the same tab-separated Name,
 * Size, Ticks, HashCode layout that FromSerial and the file.info reader split.
 */
using System;
using Weldatix.Net.Internet;
using System.IO;

namespace Weldatix.Net.Internet
{
    public class DirInfoFile
    {
    	protected static log4net.ILog log=log4net.LogManager.GetLogger("DirInfo");
        /// <summary>
        /// True for entries built from a FileInfo, refreshed by CheckAndChange or found in
        /// file.info; false for serialized entries and failed lookups.
        /// </summary>
        public bool isPresent;
        public string Name;
        public long Size;
        public DateTime Modified;
        public string HashCode;

        public DirInfoFile(string name, long size, DateTime modified, string hashCode)
        {
            isPresent = false;
            Name = name;
            Size = size;
            Modified = modified;
            HashCode = hashCode;
        }

        public DirInfoFile(FileInfo finfo)
        {
            isPresent = true;
            Name = finfo.Name;
            Size = finfo.Length;
            Modified = finfo.LastWriteTime;
            HashCode = Weldatix.Net.Internet.Hasher.FileHasher.Singleton.GetHashInNumberList(finfo.FullName);
        }

        /// <summary>
        /// Reads filePath/file.info. If that file is missing, its header differs or no row matches,
        /// every field keeps its default, so Name and HashCode are null and isPresent is false.
        /// </summary>
        public DirInfoFile(string filePath, string fileName)
        {

            if (File.Exists(Path.Combine(filePath, "file.info")))
            {
                FileStream fs=null;
                StreamReader read=null;
                try
                {
                    fs = Weldatix.IO.FileSync.Open(Path.Combine(filePath, "file.info"),FileMode.Open,FileAccess.Read);
                    read = new StreamReader(fs);
                    string line;
                    line = read.ReadLine();
                    isPresent = false;
                    if (line == "SynolinV1.0")
                        do
                        {
                            line = read.ReadLine();
                            if (line != null)
                            {

                                string[] temp = line.Split(new char[] { '\t' });
                                // CompareTo is culture-sensitive, so a match means equal under the
                                // current culture rather than byte for byte.
                                if (temp[0].CompareTo(fileName) == 0)
                                {
                                    isPresent = true;
                                    Name = temp[0];
                                    Size = Convert.ToInt64(temp[1]);
                                    Modified = new DateTime(Convert.ToInt64(temp[2]));
                                    HashCode = temp[3];
                                    break;
                                }
                            }

                        }
                        while (line != null);
                }
                catch (Exception tmp)
                {
                    // Short rows or non-numeric values throw and are only logged, leaving the
                    // fields as filled so far.
                    log.Error(tmp.ToString());
                }
                finally
                {
                    if (read != null)
                        read.Close();
                    Weldatix.IO.FileSync.Close(Path.Combine(filePath, "file.info"), fs);
                }
            }
        }
        /// <summary>
        /// Test if new info are more recent
        /// </summary>
        /// <param name="finfo"></param>
        /// <returns>true if file is changed</returns>
        public bool CheckAndChange(FileInfo finfo)
        {

            isPresent = true;
            bool isChanged = false;
            if (Size != finfo.Length)
            {
                isChanged = true;
                Size = finfo.Length;
            }
            if (Modified != finfo.LastWriteTime)
            {
                isChanged = true;
                Modified = finfo.LastWriteTime;
            }
            // The hash is recomputed only when size or time differ; a rewrite that keeps both
            // leaves the old hash in place.
            if(isChanged)
            {
                HashCode = Weldatix.Net.Internet.Hasher.FileHasher.Singleton.GetHashInNumberList(finfo.FullName);
            }
            return isChanged;
        }

        /// <summary>
        /// Compares only HashCode; size and time play no part.
        /// </summary>
        public bool RemoteEquals(DirInfoFile file)
        {
            if (HashCode != file.HashCode)
            {
                return false;
            }
            return true;
        }
        public void Write(StreamWriter writer)
        {
            writer.WriteLine(Name + "\t" + Size + "\t" + Modified.Ticks + "\t" + HashCode);
        }

        /// <summary>
        /// Gets serial info for network transfert.
        /// </summary>
        /// <returns>The serialized file info.</returns>
        public string Serialize()
        {
            return(Name + "\t" + Size + "\t" + Modified.Ticks + "\t" + HashCode);
        }

        /// <summary>
        /// Needs at least four tab-separated fields, with numeric size and ticks. For
        /// "a.txt\t12\t100\tabc" it gives Size 12, Modified of 100 ticks and HashCode "abc", with
        /// isPresent false.
        /// </summary>
        public static DirInfoFile FromSerial(string serial)
        {

            string[] temp = serial.Split(new char[] { '\t' });
            return new DirInfoFile(temp[0], Convert.ToInt64(temp[1]), new DateTime(Convert.ToInt64(temp[2])), temp[3]);

        }

      
    }
}
