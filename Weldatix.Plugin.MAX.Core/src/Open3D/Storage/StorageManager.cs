/*
 * Keeps a registry of mesh reader and writer types and sends Open and Save calls to a new instance
 * of the matching type, built through its public parameterless constructor. The lazily created
 * singleton makes the temp directory and registers the O3D reader and writer first. Extensions are
 * upper-cased and mapped to the first registered type that claims them. Each Open overload ends in
 * one of two methods, for one file or for a file list. These take the format from the extension
 * when none is given and retry the load up to retryNr extra times. Save picks a writer by
 * extension or by format, and SafeSave writes under a "_"-prefixed name before replacing the
 * destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Weldatix.Open3D.Storage {
  public class StorageManager {
    /// <summary>
    /// Set on the first read of Singleton and reused after that.
    /// </summary>
    static StorageManager singleton = null;
    /// <summary>
    /// Reader types in registration order; every format scan in Open walks this list, so the
    /// earliest type claiming a format does the load.
    /// </summary>
    private ArrayList            inTypeList;
    private ArrayList            outTypeList;
    /// <summary>
    /// Upper-cased extension mapped to a StorageManagerEntry holding the reader type and its
    /// format; only the first registration of an extension is stored.
    /// </summary>
    private Hashtable            inExtToType;
    private Hashtable            outExtToType;

    static new log4net.ILog log = log4net.LogManager.GetLogger("StorageManager");

    /// <summary>
    /// Uses the enum's integer value as an index into dotNetCodifyName, so any value outside 0..6
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static string GetDotNetDecodingModeName(TextDecodingMode decMode) {
      return dotNetCodifyName[(int)decMode];
    }

    static string[]               dotNetCodifyName      = new string[] { "", "shift-jis", "windows-1250", "windows-1251", "windows-1252", "iso-8859-1", "iso-8859-2" };

    public static string TmpPath {
      get { return tmpPath; }
      set { tmpPath = value; }
    }
    /// <summary>
    /// Only the constructor creates this directory, so a path assigned after the singleton exists
    /// is not created here.
    /// </summary>
    static string tmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp");

    /// <summary>
    /// Each read builds a new instance of every registered reader and sorts all their formats with
    /// FilterSorter; formats declared by several readers all appear.
    /// </summary>
    public ObjectFormat[] InputFilters {
      get {
        ArrayList inputFormats = new ArrayList();
        foreach (Type objReaderType in inTypeList) {
          ObjectReader objReader = (ObjectReader)objReaderType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
          foreach (ObjectFormat format in objReader.InputFormats)
            inputFormats.Add(format);
        }
        inputFormats.Sort(new FilterSorter());
        return (ObjectFormat[])inputFormats.ToArray(typeof(ObjectFormat));
      }
    }

    public ObjectFormat[] OutputFilters {
      get {
        ArrayList outputFormats = new ArrayList();
        foreach (Type objWriterType in outTypeList) {
          ObjectWriter objWriter = (ObjectWriter)objWriterType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
          foreach (ObjectFormat format in objWriter.OutputFormats) 
            outputFormats.Add(format);
        }
        outputFormats.Sort(new FilterSorter());
        return (ObjectFormat[])outputFormats.ToArray(typeof(ObjectFormat));
      }
    }

    public static StorageManager Singleton {
      get {
        if (singleton == null)
          singleton = new StorageManager();
        return singleton;
      }
    }

    /// <summary>
    /// A failure to create the temp directory is only logged, so the registries below are still
    /// built.
    /// </summary>
    private StorageManager() {
      try {
        if (!Directory.Exists(TmpPath))
          Directory.CreateDirectory(TmpPath);
      }
      catch (Exception x) {
        log.Error(x.ToString());
      }

      inTypeList    = new ArrayList();
      outTypeList   = new ArrayList();
      inExtToType   = new Hashtable();
      outExtToType  = new Hashtable();
      // Registered before any AddReader or AddWriter call from outside, so the O3D types keep
      // every extension they declare.
      AddReader(typeof(Weldatix.Open3D.Storage.O3D.O3dReader));
      AddWriter(typeof(Weldatix.Open3D.Storage.O3D.O3dWriter));
    }

    /// <summary>
    /// The type must derive from ObjectReader and have a public parameterless constructor,
    /// otherwise the cast or Invoke throws.
    /// </summary>
    public void AddReader(Type objReaderType) {
      inTypeList.Add( objReaderType );
      ObjectReader objReader = (ObjectReader)objReaderType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
      foreach (ObjectFormat format in objReader.InputFormats) {
        foreach (string ext in format.Formats) {
          // Keys are upper-cased, so ".obj" and ".OBJ" find the same entry; a later reader
          // claiming a taken extension is reachable only by passing its format explicitly.
          if (inExtToType[ext.ToUpper()] == null)
            inExtToType[ext.ToUpper()] = new StorageManagerEntry(objReaderType, format);
        }
      }
    }

    public void AddWriter(Type objWriterType) {
      outTypeList.Add( objWriterType ); 
      ObjectWriter objWriter = (ObjectWriter)objWriterType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
      foreach (ObjectFormat format in objWriter.OutputFormats) {
        foreach (string ext in format.Formats) {
          if (outExtToType[ext.ToUpper()] == null)
            outExtToType[ext.ToUpper()] = new StorageManagerEntry(objWriterType, format);
        }
      }
    }

    /// <summary>
    /// Returns null when no reader claims the extension; callers turn that into an "Unknow
    /// extension" exception.
    /// </summary>
    internal StorageManagerEntry GetInputFileStorageEntry(ReadOptions options, string _ext) {
      string ext = _ext.ToUpper();
      return (StorageManagerEntry)inExtToType[ext];      
    }
    internal StorageManagerEntry GetOutputFileStorageEntry(bool animatedMesh, string _ext) {
      string ext = _ext.ToUpper();
      return (StorageManagerEntry)outExtToType[ext];
    }
    /// <summary>
    /// An extension no writer claims gives a null entry, and reading its format then throws
    /// NullReferenceException.
    /// </summary>
    public ObjectFormat GetOutputFileFormat(bool animatedMesh, string _ext) {
      string ext = _ext.ToUpper();
      return ((StorageManagerEntry)outExtToType[ext] ).format;
    }


    /// <summary>
    /// Uses default ReadOptions, stopOnError false and retryNr 0, so the load is tried once.
    /// </summary>
    public ObjectMesh Open(string filePath) {
      StorageManagerEntry storageEntry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePath).ToUpper()];
      if (storageEntry != null) {
        return Open(filePath, storageEntry.format, new ReadOptions(), false, 0);
      }
      else
        throw new Exception("Unknow extension for file: " + filePath);
    }

    public ObjectMesh Open(string filePath, ReadOptions options, int retryNr) {
      return Open(filePath, options, false, retryNr);
    }
    public ObjectMesh Open(string filePath, ReadOptions options, bool stopOnError, int retryNr) {
       StorageManagerEntry storageEntry = GetInputFileStorageEntry(options, Path.GetExtension(filePath).ToUpper());
      if (storageEntry != null) {
        return Open(filePath, storageEntry.format, options, stopOnError, retryNr);
      }
      else
        throw new Exception("Unknow extension for file: " + filePath);
    }

    /// <summary>
    /// The format comes from the first path's extension only, and an empty array throws here before
    /// the "Empty file list" check runs.
    /// </summary>
    public ObjectMesh Open(string[] filePaths, ReadOptions options, bool stopOnError, int retryNr) {
      StorageManagerEntry storageEntry = GetInputFileStorageEntry(options, Path.GetExtension(filePaths[0]).ToUpper());
      if (storageEntry != null) {
        return Open(filePaths, storageEntry.format, options, stopOnError, retryNr);
      }
      else
        throw new Exception("Unknow extension for file: " + filePaths[0]);
    }
    
    public ObjectMesh Open(string filePath, ObjectFormat format, bool stopOnError, int retryNr) {
      return Open(filePath, format, new ReadOptions(), stopOnError, retryNr);
    }

    public ObjectMesh Open(string filePath, ObjectFormat format, ReadOptions options, bool stopOnError, int retryNr) {
      return Open(filePath, format, options, (IFormReadOptions)null, (IFormImportExportProgress)null, stopOnError, retryNr);
    }
    
    public ObjectMesh Open(string[] filePaths, ObjectFormat format, ReadOptions options, bool stopOnError, int retryNr) {
      return Open(filePaths, format, options, (IFormReadOptions)null, stopOnError, retryNr);
    }

    /// <summary>
    /// Makes retryNr + 1 attempts. With retryNr 2, attempts 0 and 1 pass stopOnError true to Load,
    /// and only attempt 2 passes the caller's value.
    /// </summary>
    public ObjectMesh Open(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, IFormImportExportProgress iFormImportProgress, bool stopOnError, int retryNr) {

      int tentativo = 0;
      while (tentativo <= retryNr) {
        try {
          DateTime start = DateTime.Now;
          // Goes through FileExists, so a "*" layer pattern counts as present when at least one
          // matching file not ending in "~" exists.
          if (!FileExists(filePath))
            throw new Exception("file \"" + filePath + "\" not found");

          // A given format with at least one extension is used as is; otherwise it is looked up
          // from the file's extension.
          if (format == null || format.Formats.Length == 0) {
            StorageManagerEntry storageEntry = null;            
            {
              storageEntry = GetInputFileStorageEntry(options, Path.GetExtension(filePath).ToUpper());
              if (storageEntry != null) 
                format = storageEntry.format;
            }
          }
          if (format == null)
            new Exception("Unknow extension for 3d file: " + Path.GetExtension(filePath));


          foreach (Type objReaderType in inTypeList) {
            ObjectReader objReader = (ObjectReader)objReaderType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
            // The progress form is given to each reader instance before any Load call on it.
            objReader.FormProgress = iFormImportProgress;
            foreach (ObjectFormat currFormat in objReader.InputFormats) {
              if (currFormat.Equals(format)) {
                ObjectMesh result = objReader.Load(filePath, format, options, iFormReadOptions, tentativo == retryNr ? stopOnError : true);
                // An O3D load that yields no vertices is run once more on a new O3dReader, and
                // that second result is used.
                if (result.NumVertices == 0 && objReader is Weldatix.Open3D.Storage.O3D.O3dReader) {
                  objReader = new Weldatix.Open3D.Storage.O3D.O3dReader();
                  result = objReader.Load(filePath, format, options, iFormReadOptions, tentativo == retryNr ? stopOnError : true);
                }
                // A load over one minute is only logged as a warning; the mesh is still returned.
                if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                  log.Warn("Slow obj load (" + (DateTime.Now - start) + "): " + filePath);
                // Polygon reduction runs only when options lists at least one reduction entry.
                if (options.polygonRecduction != null && options.polygonRecduction.Count > 0) {
                  log.Debug("Starting polygon reduction");
                  DoPolygonReduction(result, options);
                }
                return result;
              }
            }
          }
          // Reached when no registered reader declares a format equal to the resolved one.
          return null;
        }
        catch(WrongPasswordException pex) {
          throw pex;
        }
        catch (Exception x) {
          // The attempt counter goes into the message. With retryNr 1, a first failure logs and
          // loops, and a second failure throws "Error loading file (1/1): path message".
          Exception y =new Exception( "Error loading file (" + tentativo + "/" + retryNr + "): " + filePath + " " + x.Message);
          log.Error(x.ToString());
          if (tentativo == retryNr)
            throw y;
        }
        tentativo++;
      }
      // Reached only when retryNr is negative, so the loop body never runs.
      return null;
    }

    private static void DoPolygonReduction(ObjectMesh mesh, ReadOptions options) {
    }
    /// <summary>
    /// Follows the single-file retry scheme, but has no progress form, no special handling of wrong
    /// passwords, no second O3D load and no polygon reduction.
    /// </summary>
    public ObjectMesh Open(string[] filePaths, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError, int retryNr) {
      if (filePaths.Length == 0)
        throw new Exception("Empty file list");
      int tentativo = 0;
      while (tentativo <= retryNr) {
        try {
          DateTime start = DateTime.Now;
          // Every path must exist before any reader is tried.
          foreach (string filePath in filePaths)
            if (!FileExists(filePath))
              throw new Exception("file \"" + filePath + "\" not found");

          if (format == null || format.Formats.Length == 0) {
            StorageManagerEntry storageEntry = (StorageManagerEntry)inExtToType[Path.GetExtension(filePaths[0]).ToUpper()];
            if (storageEntry != null)               
              format = storageEntry.format;
          }
          if (format == null)
            new Exception("Unknow extension for 3d file: " + Path.GetExtension(filePaths[0]));
          foreach (Type objReaderType in inTypeList) {
            ObjectReader objReader = (ObjectReader)objReaderType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
            foreach (ObjectFormat currFormat in objReader.InputFormats) {
              if (currFormat.Equals(format)) {
                ObjectMesh result = objReader.Load(filePaths, format, options, iFormReadOptions, tentativo == retryNr ? stopOnError : true);

                if (DateTime.Now - start > TimeSpan.FromMinutes(1)) {
                  string files = "";
                  foreach (string filePath in filePaths)
                    files += filePath + "; ";
                  log.Warn("Slow obj load (" + (DateTime.Now - start) + "): " + files);
                }
                return result;
              }
            }
          }
          return null;
        }
        catch (Exception x) {
          // Joins all paths as "a; b; " for the log and exception text.
          string files = "";
          foreach (string filePath in filePaths)
            files += filePath + "; ";
          Exception y = new Exception( "Error loading file (" + tentativo + "/" + retryNr + "): " + files + " " + x.Message);
          log.Error(x.ToString());
          if (tentativo == retryNr)
            throw y;
        }
        tentativo++;
      }
      return null;    
    }

    /// <summary>
    /// The writer is chosen by extension, with saveOnlyModified false and no password.
    /// </summary>
    public void Save(ObjectMesh obj, string filePath) {
      Save( obj, filePath, false, null );
    }

    public void Save(ObjectMesh obj, string filePath, bool saveOnlyModified, String password) {      
      DateTime start = DateTime.Now;
      StorageManagerEntry storageEntry = null;
      storageEntry = (StorageManagerEntry)outExtToType[Path.GetExtension(filePath).ToUpper()];
      if (storageEntry != null) {
        ObjectWriter objWriter = (ObjectWriter)storageEntry.objIOType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
        objWriter.Save(obj, filePath, storageEntry.format, saveOnlyModified, password );
      }
      else
        throw new Exception("Unknow extension for file: " + filePath);
      // The timing covers the writer lookup as well as the write.
      if (DateTime.Now - start > TimeSpan.FromMinutes(1))
        log.Warn("Slow obj save (" + (DateTime.Now - start) + "): " + filePath);
    }

    public void Save(ObjectMesh obj, string filePath, ObjectFormat format) {
      Save(obj, filePath, format, null);
    }

    public void Save(ObjectMesh obj, string filePath, ObjectFormat format, String password) {
      // With no format, the writer is chosen by the file's extension.
      if (format == null) {
        Save(obj, filePath);
      }
      else {
        DateTime start = DateTime.Now;
        // The first writer in registration order that declares an equal format writes the file,
        // always with saveOnlyModified false.
        foreach (Type objWriterType in outTypeList) {
          ObjectWriter objWriter = (ObjectWriter)objWriterType.GetConstructor(new Type[] { }).Invoke(new Type[] { });
          foreach (ObjectFormat currFormat in objWriter.OutputFormats) {
            if (currFormat.Equals(format)) {
              objWriter.Save(obj, filePath, format, false, password);
              if (DateTime.Now - start > TimeSpan.FromMinutes(1))
                log.Warn("Slow obj save (" + (DateTime.Now - start) + "): " + filePath);
              return;
            }
          }
        }
        throw new Exception("Unknow extension for file: " + filePath);
      }
    }

    /// <summary>
    /// Returns false and sets errMessage instead of throwing. The mesh is written under a
    /// "_"-prefixed name in the same directory first, so for "dir/part.o3d" the temp file is
    /// "dir/_part.o3d".
    /// </summary>
    public bool SafeSave(ObjectMesh obj, string destPath, bool saveOnlyModified, out string errMessage) {
      string destDir = System.IO.Path.GetDirectoryName(destPath);
      string destFile = System.IO.Path.GetFileName(destPath);
      string tmpFile = destDir + "/_" + destFile;
      
      try {

        // A "*" pattern means one file per layer. The writer produces "_"-prefixed layer files,
        // the old matching files (except names ending "~" and those of the layers not saved, taken
        // before Save clears the Modified flags) are deleted, and the new files are then renamed.
        if (destFile.Contains("*")) {
          List<string> kept = EachLayerAsSeparateFile_GetKeptFiles(obj, destPath, saveOnlyModified);
          Singleton.Save(obj, tmpFile, saveOnlyModified, null);
                    
          foreach (string file in Directory.GetFiles(destDir, destFile)) {
            if (!file.EndsWith("~") && !kept.Contains(Path.GetFileName(file))) {
              File.SetAttributes(file, FileAttributes.Normal);
              Weldatix.IO.FileSync.Delete(file);
            }
          }

          // The temp name keeps the "*", so this pattern finds the layer files just written, for
          // example "_part_3.o3d".
          foreach (string file in StorageManager.EachLayerAsSeparateFile_GetFiles(tmpFile)) {
            // Substring(1) drops the "_" prefix, so "_part_3.o3d" is moved to "dir/part_3.o3d".
            Weldatix.IO.FileSync.Move(file, Path.Combine(destDir, Path.GetFileName(file).Substring(1)));
          }
        }
        else {
          Singleton.Save(obj, tmpFile);
          // Clears attributes such as read-only, so the old destination can be deleted before the
          // temp file is moved into its place.
          File.SetAttributes(destPath, FileAttributes.Normal);
          Weldatix.IO.FileSync.Delete(destPath);
          Weldatix.IO.FileSync.Move(tmpFile, destPath);
        }

        errMessage = null;
        return true;
      }
      catch (Exception x) {
        log.Error(x.ToString());
        // Removes the temp file left by a failed save, so a later attempt starts clean.
        if (File.Exists(tmpFile))
          File.Delete(tmpFile);
        errMessage = x.Message;
        return false;
      }
    }

    public byte[] GeometryHash(string filePath, ReadOptions options) {
      // The match is case-sensitive, so only names ending in lower-case ".o3d" are hashed.
      if (filePath.EndsWith(".o3d")) {
        Weldatix.Open3D.Storage.O3D.O3dReader objReader = new Weldatix.Open3D.Storage.O3D.O3dReader();
        return objReader.GetGeometryHash(filePath);
      }
      else
        throw new Exception("Unknow extension for file: " + filePath);
    }

    /// <summary>
    /// The file name is used as a Directory.GetFiles search pattern, so a "*" in it matches every
    /// layer file; names ending in "~" are dropped.
    /// </summary>
    public static string[] EachLayerAsSeparateFile_GetFiles(string filePath) {
      string directoryPath = Path.GetDirectoryName(filePath);
      string fileName = Path.GetFileName(filePath);      
      string[] files = Directory.GetFiles(directoryPath, fileName);
      List<string> validFiles = new List<string>();
      foreach (string file in files) {
        if (!file.EndsWith("~"))
          validFiles.Add(file);
      }
      return validFiles.ToArray();
    }

    /// <summary>
    /// Replaces every "*" with the id, so "part_*.o3d" and 3 give "part_3.o3d".
    /// </summary>
    public static string EachLayerAsSeparateFile_GetLayerFile(string filePath, int layerId) {
      return filePath.Replace("*", layerId.ToString());
    }

    /// <summary>
    /// The file names of the layers that a save with saveOnlyModified leaves as they are.
    /// </summary>
    internal static List<string> EachLayerAsSeparateFile_GetKeptFiles(ObjectMesh obj, string filePath, bool saveOnlyModified) {
      List<string> kept = new List<string>();
      foreach (ObjectLayer layer in obj.Layers)
        if (saveOnlyModified && !layer.Modified)
          kept.Add(Path.GetFileName(EachLayerAsSeparateFile_GetLayerFile(filePath, layer.Id)));
      return kept;
    }
   
    /// <summary>
    /// Parses the text after the last underscore of the name without extension, so "part_12.o3d"
    /// gives 12. With no underscore the whole name is parsed after the error is logged, and
    /// int.Parse throws FormatException on non-digits.
    /// </summary>
    public static int EachLayerAsSeparateFile_GetLayerId(string filePath) {
      string fileName = Path.GetFileNameWithoutExtension(filePath);
      int lastUnderscore = fileName.LastIndexOf('_');
      if (lastUnderscore == -1) 
        log.Error("Trying to get layer Id from ordinary file: " + filePath);
      return int.Parse(fileName.Substring(lastUnderscore +1, fileName.Length-lastUnderscore-1));
    }

    /// <summary>
    /// A "*" path is treated as one file per layer and exists when any layer file does.
    /// </summary>
    public static bool FileExists(string filePath) {
      if (filePath.Contains("*")) {
        string[] files = StorageManager.EachLayerAsSeparateFile_GetFiles(filePath);
        if (files.Length == 0)
          return false;
        else {
          return true;
        }
      }
      else
        return File.Exists(filePath);
    }

  }
}
