/*
 * Keeps a registry of mesh reader and writer types and routes file loads and saves to them. The
 * constructor registers the built-in types through AddReader and AddWriter, which map each
 * uppercase extension to the first type that claims it. The Open overloads funnel into two
 * retrying loaders, one for a single path and one for a file list. Save picks a writer by
 * extension or by format, and SafeSave writes to a sibling temp file before replacing the target.
 * The EachLayerAsSeparateFile helpers handle paths where "*" marks one file per layer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using System.IO;
using log4net;
using log4net.Appender;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage;

namespace Weldatix.Open3D.Storage
{
	public class StorageManager
	{
        // Singleton
		private static StorageManager singleton = null;

		/// <summary>
		/// Registered reader types in registration order. The loaders and InputFilters scan them in
		/// this order and build a fresh instance on each use.
		/// </summary>
		private ArrayList inTypeList;
		private ArrayList outTypeList;

		/// <summary>
		/// These map an uppercase extension to a StorageManagerEntry (type plus format) for readers
		/// and writers. Only the first registration of an extension is kept, so an earlier type
		/// wins a clash.
		/// </summary>
		private Hashtable inExtToType;
		private Hashtable outExtToType;

		private static ILog log = LogManager.GetLogger("StorageManager");

        /// <summary>
        /// Indexed by the numeric value of TextDecodingMode in GetDotNetDecodingModeName, so the
        /// entries must stay in the enum's order. A value outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static String[] dotNetCodifyName = {"", "shift-jis", "windows-1250", "windows-1251", "windows-1252", "iso-8859-1", "iso-8859-2"};

        /// <summary>
        /// Temp folder under the application base directory. The constructor creates it once, so a
        /// path set later through TmpPath is not created here.
        /// </summary>
        private static String tmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp");

        
        // Public static methods
        public static string GetDotNetDecodingModeName(TextDecodingMode decMode)
        {
            return dotNetCodifyName[(int)decMode];
        }

        public static string TmpPath{ get{return tmpPath; } set{ tmpPath = value;} }

        public ObjectFormat[] InputFilters 
        {
            get
            {
                ArrayList filetypes = new ArrayList();

                foreach (Type type in inTypeList) {
                    // Each registered type needs a public parameterless constructor, because
                    // GetConstructor returns null otherwise and the Invoke call fails. The empty
                    // array passed to Invoke is the empty argument list.
                    ObjectReader objio = (ObjectReader)type.GetConstructor(new Type[0]).Invoke(new Type[0]);
                    foreach (ObjectFormat objIOFormat in objio.InputFormats) {
                        filetypes.Add(objIOFormat);
                    }
                }
                // The formats of all readers are merged before sorting, so the result is not
                // grouped by reader.
                filetypes.Sort(new FilterSorter());
                return (ObjectFormat[]) filetypes.ToArray(typeof(ObjectFormat));
            }
        }

        public ObjectFormat[] OutputFilters
        {
            get
            {
                ArrayList filetypes = new ArrayList();

                foreach (Type type in outTypeList) {
                    // Built the same way as InputFilters, from the writer list and each writer's
                    // OutputFormats.
                    ObjectWriter objio = (ObjectWriter)type.GetConstructor(new Type[0]).Invoke(new Type[0]);
                    foreach (ObjectFormat objIOFormat in objio.OutputFormats) {
                        filetypes.Add(objIOFormat);
                    }
                }
                filetypes.Sort(new FilterSorter());
                return (ObjectFormat []) filetypes.ToArray(typeof(ObjectFormat));
            }
        }

		public static StorageManager Singleton
		{
			get
			{
				// Created lazily on first access, which also runs the temp-folder check and all
				// the built-in registrations.
				if (singleton == null) { singleton = new StorageManager(); }
				return singleton;
			}
		}

		private StorageManager()
		{
            // Cerco (e se non c'è creo) la directory per i files temporanei
            try
            {
                if (!Directory.Exists(TmpPath))
                {
                    Directory.CreateDirectory(TmpPath);
                }
            }
            catch (Exception e)
            {
                // A failure to create the folder is only logged, so construction and registration
                // still go ahead.
                log.Error(e.ToString());
            }

			inTypeList = new ArrayList();
			outTypeList = new ArrayList();

			inExtToType = new Hashtable();
			outExtToType = new Hashtable();
		
            // Models
			AddReader(typeof(O3D.O3dReader));
			AddReader(typeof(LWO.LWOReader));
			AddReader(typeof(Autodesk.AutodeskReader));
			AddReader(typeof(Wavefront.ObjReader));
            AddReader(typeof(FBX_DXF_DAE.FBXReader2));
            AddReader(typeof(AssimpReader));
            AddReader(typeof (IFC.IFCReader2));

			AddWriter(typeof(O3D.O3dWriter));
			AddWriter(typeof(LWO.Writer.LWOWriter));
			AddWriter(typeof(Autodesk.Writer.AutodeskWriter));
			AddWriter(typeof(Wavefront.ObjWriter));
			AddWriter(typeof(Wavefront.PlyWriter));
		}

		public void AddReader(Type objReaderType)
		{
			// The type is appended even if it is already registered, and an instance is built just
			// to read its formats.
			inTypeList.Add(objReaderType);

			ObjectReader objReader = (ObjectReader)objReaderType.GetConstructor(new Type[0]).Invoke(new Type[0]);

			foreach (ObjectFormat objFormat in objReader.InputFormats)
			{
				foreach (string extension in objFormat.Formats)
				{
					// Keys are uppercased, so "obj" and "OBJ" from different readers count as one
					// extension, and the first entry stays.
					if (inExtToType[extension.ToUpper()] == null)
					{
						inExtToType[extension.ToUpper()] = new StorageManagerEntry(objReaderType, objFormat);
					}
				}
			}
		}

		public void AddWriter(Type objWriterType)
		{
			outTypeList.Add(objWriterType);

			ObjectWriter objWriter = (ObjectWriter)objWriterType.GetConstructor(new Type[0]).Invoke(new Type[0]);

			foreach (ObjectFormat objFormat in objWriter.OutputFormats)
			{
				foreach (string extension in objFormat.Formats)
				{
					if (outExtToType[extension.ToUpper()] == null)
					{
						outExtToType[extension.ToUpper()] = new StorageManagerEntry(objWriterType, objFormat);
					}
				}
			}
		}

		#region Open

        public ObjectMesh Open(string filePath) {
            StorageManagerEntry entry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePath).ToUpper()];
            // Path.GetExtension keeps the leading dot, so "part.obj" looks up ".OBJ". The defaults
            // are fresh ReadOptions, stopOnError false and retryNr 0, which gives a single
            // attempt.
            if (entry != null) return Open(filePath, entry.format, new ReadOptions(), false, 0);
            else throw new Exception("Unknow extension for file: " + filePath);
        }


        public ObjectMesh Open(string filePath, ReadOptions options, int retryNr)
        {
            return Open(filePath, options, false, retryNr);
        }

        public ObjectMesh Open(string filePath, ReadOptions options, bool stopOnError, int retryNr)
		{
			StorageManagerEntry entry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePath).ToUpper()];
            if (entry != null) return Open(filePath, entry.format, options, stopOnError, retryNr);
            else throw new Exception("Unknow extension for file: " + filePath);
		}


        public ObjectMesh Open(string[] filePaths, ReadOptions options, bool stopOnError, int retryNr)
        {
            // The format is chosen from the first path's extension alone; the other paths are not
            // checked against it.
            StorageManagerEntry entry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePaths[0]).ToUpper()];
            if (entry != null) return Open(filePaths, entry.format, options, stopOnError, retryNr);
            else throw new Exception("Unknow extension for file: " + filePaths[0]);
        }


		public ObjectMesh Open(string filePath, ObjectFormat format, bool stopOnError, int retryNr)
		{
			return Open(filePath, format, new ReadOptions(), stopOnError, retryNr);
		}

        public ObjectMesh Open(string filePath, ObjectFormat format, ReadOptions options, bool stopOnError, int retryNr)
        {
            return Open(filePath, format, options, null, null, stopOnError, retryNr);
        }


        public ObjectMesh Open(string[] filePaths, ObjectFormat format, ReadOptions options, bool stopOnError, int retryNr)
        {
            return Open(filePaths, format, options, null, stopOnError, retryNr);
        }


        public ObjectMesh Open(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, IFormImportExportProgress iFormImportProgress, bool stopOnError, int retryNr)
        {
            // Per problemi di file in movimento (es. file copiati in rete), in caso di errore, ritenta caricare il file
            for (int retr = 0; retr <= retryNr; retr++)
            {
                try
                {
                    DateTime start = DateTime.Now;
                    // FileExists also accepts a "*" layer mask, which passes when at least one
                    // matching file not ending in "~" exists.
                    if (!FileExists(filePath))
                    {
                        throw new Exception("file \"" + filePath + "\" not found");
                    }

                    // A null format, or one listing no extensions, is resolved from the file's
                    // extension. The resolved value stays in the parameter for later attempts.
                    if (format == null || format.Formats.Length == 0)
                    {
                        StorageManagerEntry entry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePath).ToUpper()];
                        if (entry != null) format = entry.format;
                    }

                    if (format == null)
                    {
                        throw new Exception("Unknow extension for 3d file: " + Path.GetExtension(filePath));
                    }


                    // Readers are tried in registration order, and the first whose format Equals
                    // the requested one loads the file. If none matches, null is returned at once
                    // without a retry.
                    foreach (Type type in inTypeList)
                    {
                        ObjectReader objReader = (ObjectReader)type.GetConstructor(new Type[0]).Invoke(new Type[0]);
                        objReader.FormProgress = iFormImportProgress;
                        foreach (ObjectFormat objFormat in objReader.InputFormats)
                        {
                            if (objFormat.Equals(format))
                            {
                                // Only the last attempt passes the caller's stopOnError, and
                                // earlier ones pass true. With retryNr 2, attempts 0 and 1 pass
                                // true and attempt 2 passes stopOnError.
                                ObjectMesh mesh = objReader.Load(filePath, format, options, iFormReadOptions, retr == retryNr ? stopOnError : true);
                                if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                                    log.Warn("Slow obj load (" + (DateTime.Now - start) + "): " + filePath);
                                return mesh;
                            }
                        }
                    }

                    return null;
                }
                catch (Exception e)
                {
                    // Every failure is logged, but only the last one is rethrown. It is rethrown
                    // as a new exception whose message carries the attempt, as in "2/2", plus the
                    // original message, without the original as InnerException.
                    Exception exc = new Exception("Error loading file (" + retr + "/" + retryNr + "): " + filePath + " " + e.Message);
                    log.Error(e.ToString());
                    if (retr == retryNr) throw exc;
                }
            }
            return null;
        }


        public ObjectMesh Open(string[] filePaths, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError, int retryNr)
        {
            // Checked before the retry loop, so an empty list throws at once and is neither
            // wrapped nor retried.
            if (filePaths.Length == 0) throw new Exception("Empty file list");

            // Per problemi di file in movimento (es. file copiati in rete), in caso di errore, ritenta caricare il file
            for (int retr = 0; retr <= retryNr; retr++)
            {
                try
                {
                    DateTime start = DateTime.Now;
                    // Every listed file must exist; one missing file fails the whole attempt.
                    foreach (string filePath in filePaths)
                    {
                        if (!FileExists(filePath))
                        {
                            throw new Exception("file \"" + filePath + "\" not found");
                        }
                    }

                    if (format == null || format.Formats.Length == 0)
                    {
                        StorageManagerEntry entry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePaths[0]).ToUpper()];
                        if (entry != null) format = entry.format;
                    }

                    if (format == null)
                    {
                        throw new Exception("Unknow extension for 3d file: " + Path.GetExtension(filePaths[0]));
                    }


                    foreach (Type type in inTypeList)
                    {
                        // Unlike in the single-path loader, no progress form is handed to the
                        // reader.
                        ObjectReader objReader = (ObjectReader)type.GetConstructor(new Type[0]).Invoke(new Type[0]);
                        foreach (ObjectFormat objFormat in objReader.InputFormats)
                        {
                            if (objFormat.Equals(format))
                            {
                                ObjectMesh mesh = objReader.Load(filePaths, format, options, iFormReadOptions, retr == retryNr ? stopOnError : true);
                                if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                                {
                                    string filesList = "";
                                    foreach (string s in filePaths) {
                                        filesList += s + "; ";
                                    }
                                    log.Warn("Slow obj load (" + (DateTime.Now - start) + "): " + filesList);
                                }
                                return mesh;
                            }
                        }
                    }

                    return null;
                }
                catch (Exception e)
                {
                    string filesList = "";
                    foreach (string s in filePaths)
                    {
                        filesList += s + "; ";
                    }

                    Exception exc = new Exception("Error loading file (" + retr + "/" + retryNr + "): " + filesList + " " + e.Message);
                    log.Error(e.ToString());
                    if (retr == retryNr) throw exc;
                }
            }
            return null;
        }

		#endregion

		#region Save

        public void Save(ObjectMesh obj, string filePath)
        {
            Save(obj, filePath, false);
        }

        public void Save(ObjectMesh obj, string filePath, bool saveOnlyModified)
        {
            DateTime start = DateTime.Now;
            // The writer is found by the uppercase extension including its dot, and a new writer
            // instance does the save.
            StorageManagerEntry entry = (StorageManagerEntry)outExtToType[Path.GetExtension(filePath).ToUpper()];
            if (entry != null)
            {
                ObjectWriter objWriter = (ObjectWriter)entry.objIOType.GetConstructor(new Type[0]).Invoke(new Type[0]);
                objWriter.Save(obj, filePath, entry.format, saveOnlyModified);
            }
            else throw new Exception("Unknow extension for file: " + filePath);
            if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                log.Warn("Slow obj save (" + (DateTime.Now - start) + "): " + filePath);
        }

		public void Save(ObjectMesh obj, string filePath, ObjectFormat format)
		{
            // Without a format this falls back to the extension lookup, with saveOnlyModified
            // false.
            if (format == null)
            {
                Save(obj, filePath);
                return;
            }

            DateTime start = DateTime.Now;

			// Writers are scanned in registration order, and the first whose format Equals the
			// given one saves, always with saveOnlyModified false. If none matches, an exception
			// is thrown.
			foreach (Type type in outTypeList)
			{
				ObjectWriter objWriter = (ObjectWriter)type.GetConstructor(new Type[0]).Invoke(new Type[0]);
				foreach (ObjectFormat objFormat in objWriter.OutputFormats)
				{
					if (objFormat.Equals(format))
					{
                        objWriter.Save(obj, filePath, format, false);
                        if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                            log.Warn("Slow obj save (" + (DateTime.Now - start) + "): " + filePath);
                        return;
					}
				}
			}
            throw new Exception("Unknow extension for file: " + filePath);
		}

        /// <summary>
        /// Writes to "_" + name in the same directory first, and replaces the target only after
        /// that write succeeds. With a "*" mask, every matching non-backup file is deleted before
        /// the new layer files are moved in, but with saveOnlyModified those of the unmodified
        /// layers stay.
        /// </summary>
        public bool SafeSave(ObjectMesh obj, string destPath, bool saveOnlyModified, out string errMessage)
        {
            // This local tmpPath is the sibling file "_" plus the name, not the static TmpPath
            // folder. It is joined with "/", so C:\d\m_*.o3d gives C:\d/_m_*.o3d.
            string tmpDir = Path.GetDirectoryName(destPath);
            string tmpFile = Path.GetFileName(destPath);
            string tmpPath = tmpDir + "/_" + tmpFile;

            try
            {
                if (tmpFile.Contains("*"))
                {
                    // Taken before the save, which clears the Modified flags.
                    List<string> kept = EachLayerAsSeparateFile_GetKeptFiles(obj, tmpFile, saveOnlyModified);
                    Singleton.Save(obj, tmpPath, saveOnlyModified);
                    // Files ending in "~" and the names of kept layers survive. Attributes are set
                    // to Normal first so that read-only files can be deleted.
                    foreach (string fileName in Directory.GetFiles(tmpDir, tmpFile))
                    {
                        if (!fileName.EndsWith("~") && !kept.Contains(Path.GetFileName(fileName)))
                        {
                            File.SetAttributes(fileName, FileAttributes.Normal);
                            Weldatix.IO.FileSync.Delete(fileName);
                        }
                    }
                    foreach (string fileName in StorageManager.EachLayerAsSeparateFile_GetFiles(tmpPath))
                    {
                        // Substring(1) drops the "_" prefix, so "_m_3.o3d" moves to "m_3.o3d" in
                        // the same folder.
                        Weldatix.IO.FileSync.Move(fileName, Path.Combine(tmpDir, Path.GetFileName(fileName).Substring(1)));
                    }
                }
                else
                {
                    Singleton.Save(obj, tmpPath);
                    // The old target is deleted only after the temp save has succeeded, so a
                    // failed save leaves it in place.
                    if (File.Exists(destPath))
                    {
                        File.SetAttributes(destPath, FileAttributes.Normal);
                        Weldatix.IO.FileSync.Delete(destPath);
                    }
                    Weldatix.IO.FileSync.Move(tmpPath, destPath);
                }

                errMessage = null;
                return true;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                // Errors are reported through the return value and errMessage instead of being
                // thrown.
                if (File.Exists(tmpPath)) File.Delete(tmpPath);

                errMessage = e.Message;
                return false;
            }
        }

        public Byte[] GeometryHash(string filePath, ReadOptions options)
        {
            // EndsWith is case-sensitive here, so only names ending in lowercase ".o3d" are
            // handled and a ".O3D" name throws.
            if (filePath.EndsWith(".o3d"))
            {
                O3D.O3dReader o3dReader = new O3D.O3dReader();
                return o3dReader.GetGeometryHash(filePath);
            }
            throw new Exception("Unknow extension for file: " + filePath);

        }

		#endregion

        public static string[] EachLayerAsSeparateFile_GetFiles(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            string filesMask = Path.GetFileName(filePath);
            // Directory.GetFiles returns full paths in no guaranteed order; names ending in "~"
            // are then dropped.
            string[] fileNames = Directory.GetFiles(dir, filesMask);
            List<string> fileNamesList = new List<string>();
            foreach (string fileName in fileNames)
            {
                if (!fileName.EndsWith("~")) {
                    fileNamesList.Add(fileName);
                }
            }
            return fileNamesList.ToArray();
        }

        public static string EachLayerAsSeparateFile_GetLayerFile(string filePath, Int32 layerId) {
            // Every "*" becomes the id, so "m_*.o3d" with id 3 gives "m_3.o3d".
            return filePath.Replace("*", layerId.ToString());
        }

        /// <summary>
        /// The file names (no folder) of the layers that a save with saveOnlyModified leaves as they are.
        /// </summary>
        internal static List<string> EachLayerAsSeparateFile_GetKeptFiles(ObjectMesh obj, string filePath, bool saveOnlyModified) {
            // Empty unless saveOnlyModified is set. Names come from the given path with any folder
            // stripped.
            List<string> kept = new List<string>();
            foreach (ObjectLayer layer in obj.Layers)
                if (saveOnlyModified && layer.Modified == false)
                    kept.Add(Path.GetFileName(EachLayerAsSeparateFile_GetLayerFile(filePath, layer.Id)));
            return kept;
        }

        public static int EachLayerAsSeparateFile_GetLayerId(string filePath) {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            int lastUnderscore = fileName.LastIndexOf('_');
            if (lastUnderscore == -1) log.Error("Trying to get layer Id from ordinary file: " + filePath);
            // Parses the text after the last underscore of the name without its extension, so
            // "m_12.o3d" gives 12. With no underscore the whole name is parsed, which throws
            // FormatException unless the name is a number.
            return Int32.Parse(fileName.Substring(lastUnderscore + 1, fileName.Length - lastUnderscore - 1));
        }

        public static bool FileExists(string filePath)
        {
            if (filePath.Contains("*"))
            {
                string[] fileNames = EachLayerAsSeparateFile_GetFiles(filePath);
                if (fileNames.Length == 0) return false;
                return true;
            }
            else
                return File.Exists(filePath);
        }
    }

}
