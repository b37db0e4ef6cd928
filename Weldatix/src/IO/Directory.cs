using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Weldatix.IO
{
    public class Directory
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger("Directory");

        public static void Move(string sourceDir, string destinationDir) {
            try
            {
                // Directory.Move throws IOException when it cannot move in place, such as across
                // volumes; only then is the copy-and-delete fallback below used, and other
                // exceptions pass to the caller.
                System.IO.Directory.Move(sourceDir, destinationDir);
            }
            catch (IOException)
            {
                // if destination exists -> error
                if (System.IO.Directory.Exists(destinationDir))
                    throw new IOException("Output directory exists");
                // if destination was a file -> remove that file
                if (System.IO.File.Exists(destinationDir))
                    System.IO.File.Delete(destinationDir);
                // copy sourceDir to destinationDir RECURSIVELY
                if (!Copy(sourceDir, destinationDir, true))
                    throw new IOException("Directory copy incomplete, source kept: " + sourceDir);
                // delete the source recursivelly
                System.IO.Directory.Delete(sourceDir, true);
            }
        }

        /// <summary>
        /// Creates the directory and any missing ancestors; an existing directory is left as it is.
        /// </summary>
        public static void CreateRecursiv(string dir)
        {
            DirectoryInfo d = new DirectoryInfo(dir);
            CreateRecursiv(d);
        }

        public static void CreateRecursiv(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                // Ancestors are created first, outermost first, stopping at the first one that
                // exists.
                CreateRecursiv(dir.Parent);
                dir.Create();
            }
        }

        public static bool Copy(string sourceDir, string destinationDir, bool recursive)
        {
            return Copy(sourceDir, destinationDir, recursive, false);
        }

        public static bool Copy(string sourceDir, string destinationDir, bool recursive, bool overwrite)
        {
            return Copy(sourceDir, destinationDir, recursive, overwrite, false);
        }

        /// <summary>
        /// Returns true only when every file here, and in every subdirectory when recursive, was
        /// copied or skipped. A file that fails is logged and the rest are still tried.
        /// </summary>
        public static bool Copy(string sourceDir, string destinationDir, bool recursive, bool overwrite, bool docheck)
        {
            bool failed = false;
            DirectoryInfo dir;
            FileInfo[] files;
            DirectoryInfo[] dirs;

            string destpath = "";

            // If the destination directory doesn't exist, create it.
            if (!System.IO.Directory.Exists(destinationDir))
            {
                // The destination is created before the source is checked, so a missing source
                // still leaves an empty destination behind.
                System.IO.Directory.CreateDirectory(destinationDir);
            }
            dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                throw new ArgumentException("source dir doesn't exist -> " + sourceDir);
            }

            // Get the files in the directory and copy them to the new location.
            files = dir.GetFiles();
            // destfile = destdir + fname
            foreach (FileInfo file in files)
            {
                try
                {
                    destpath = Path.Combine(destinationDir, file.Name);
                    // if overwrite == FALSE check if file exists -> docheck        // check if destination file already exists ( cannot overwrite and dont care if it works already )
                    if (!overwrite & docheck)
                        if (File.Exists(destpath))
                            continue;
                    // With overwrite false and no docheck, an existing destination file makes
                    // CopyTo throw, which is logged and marks the copy failed.
                    file.CopyTo(destpath, overwrite);
                }
                catch (Exception e)
                {
                    failed = true;
                    log.Error("Error copying file " + file.FullName + " to " + destpath + " " + e.ToString());
                }
            }
            files = null;       // help GarbageCollector
            
            // if recursive == false exit recursion
            if (!recursive)
                return !failed;

            // Get the directories of the specified directory 
            dirs = dir.GetDirectories();

            // for each directory found in the source location
             // calculcate target directory path = destdir + destsubdir
             // copy subdirectory recursively
             // if errors occured -> failed = true
            foreach (DirectoryInfo subdir in dirs)
            {
                destpath = Path.Combine(destinationDir, subdir.Name);

                // Copy the subdirectories.
                bool result = Directory.Copy(subdir.FullName, destpath, recursive, overwrite, docheck);
                // keep status
                if (!result)
                    failed = true;
            }

            dirs = null;
            dir = null;

            return !failed;
        }

        /// <summary>
        /// Up to three attempts with 5 s between them; the third failure is rethrown.
        /// </summary>
        public static void SafeCreate(string path)
        {
            int i = 0;
            while (i < 3)
            {
                try
                {
                    // Checked on every attempt, so a directory that appeared after a failed
                    // attempt ends the loop without error.
                    if (System.IO.Directory.Exists(path)) return;

                    System.IO.Directory.CreateDirectory(path);

                    break;
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    if (i == 2) throw e;
                    Thread.Sleep(5000);
                }
                i++;
            }
        }

        public static void CreateIfNotExists(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path)) return;
                SafeCreate(path);
            }
            catch (Exception e)
            {
                // Failures inside SafeCreate are already logged per attempt, so one error can show
                // up several times.
                log.Error("Error creating dir: " + path + " " + e.ToString());
                throw e;
            }
        }

        public static void SafeFileCopy(string srcFilePath, string dstFilePath, bool overwrite)
        {
            // When overwrite is false and the destination exists, this copy throws IOException and
            // the method ends before the retry loop.
            if (!overwrite && System.IO.File.Exists(dstFilePath)) System.IO.File.Copy(srcFilePath, dstFilePath, false);
            // if force copy check if it returns an error -> try 3 times waiting 5sec every error
            int i = 0;
            while (i < 3)
            {
                try
                {
                    DateTime start = DateTime.Now;
                    System.IO.File.Copy(srcFilePath, dstFilePath, true);
                    // Wall-clock time; a slow copy is only warned about, never rejected.
                    if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                        log.Warn("Slow file copy (" + (DateTime.Now - start) + "): " + srcFilePath + " -> " + dstFilePath);
                    // check length... File::Copy seem doesn't return any error if out of disk space...
                    FileInfo fis = new FileInfo(srcFilePath);
                    FileInfo fid = new FileInfo(dstFilePath);
                    // A size mismatch is thrown into the catch below, so it counts as a failed
                    // attempt and the copy is retried.
                    if (fis.Length != fid.Length) throw new Exception("File size differ: " + dstFilePath);
                    break;
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    if (i == 2) throw e;
                    Thread.Sleep(5000);
                }
                i++;
            }
        }

        /// <summary>
        /// Calculate the size of a folder
        /// </summary>
        /// <param name="folder">The path to a folder</param>
        /// <returns>Return the size in bytem or zero if a folder does not exist, if the access to it is denied or if security exception was raised</returns>
        public static long GetDirSize(string folder)
        {
            // Each subdirectory call catches its own errors, so a denied or unsupported subfolder
            // adds zero or a partial size and the walk goes on.
            long size = 0;
            try
            {

                if (!System.IO.Directory.Exists(folder))
                    return size;

                try
                {
                    foreach (string file in System.IO.Directory.GetFiles(folder))
                    {
                        // Evaluate the size if the file exists
                        if (System.IO.File.Exists(file))
                        {
                            FileInfo finfo = new FileInfo(file);
                            size += finfo.Length;
                        }
                    }

                    foreach (string directory in System.IO.Directory.GetDirectories(folder))
                        size += GetDirSize(directory);
                }
                catch (System.NotSupportedException e)
                {
                    Console.WriteLine("Unable to calculate folder size: {0}", e.Message);
                }

            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("Unable to calculate folder size: {0}", e.Message);
            }
            return size;
        }
    }
}
