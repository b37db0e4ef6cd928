using System;
using System.Windows.Forms;
using System.IO;

namespace Weldatix.Open3D.Storage
{
	using i32 = Int32;

	/// <summary>
	/// Automates storing exported files to export directory, depending of current filename.
	/// </summary>
	public class SynolinAutoImport
	{
		#region Events
		/// <summary>
		/// Event is firing on error
		/// </summary>
		public event LogMessageHandler OnError;
		#endregion
		#region Properties
		/// <summary>
		/// Check is export is new. Used to define mesh quality before exporting
		/// </summary>
		public bool IsNew
		{
			get { return isNew; }
		}
		/// <summary>
		/// Export directory
		/// </summary>
		public string ExportDir
		{
			get { return exportDir; }
		}
		/// <summary>
		/// Path to o3d file
		/// </summary>
		public string O3dPath
		{
			get { return o3dPath; }
		}
		/// <summary>
		/// Path to settings used to create mesh (read on repeat mesh creation)
		/// </summary>
		public string ExportSettingsPath
		{
			get { return exportSettingsPath; }
		}
		#endregion

		/// <summary>
		/// Get singleton
		/// </summary>
		public static SynolinAutoImport Singleton
		{
			get
			{
				// Init must be called first, and Dispose clears the instance again.
				if (singleton == null)
				{
					throw new System.Exception("Class not initialized. Use Init");
				}
				return singleton;
			}
		}
		/// <summary>
		/// Init singleton with the specific paramters, should be done before continuing operation
		/// </summary>
		/// <param name="synolinPath">Synolin root directory</param>
		/// <param name="programName">Program name</param>
		public static void Init(string synolinPath, string programName)
		{
			singleton = new SynolinAutoImport(synolinPath, programName);
		}
		/// <summary>
		/// Constructor with required paramters
		/// </summary>
		/// <param name="synolinPath">Synolin root directory</param>
		/// <param name="programName">Program name</param>
		public SynolinAutoImport(string synolinPath, string programName)
		{
			this.synolinPath = synolinPath;
			this.programName = programName;
		}
		/// <summary>
		/// Export mesh for geometry to specific folder and return flags wheter the geometry
		/// is new and wheter the base version of degom was exported
		/// </summary>
		/// <param name="currentFilePath">Path of file opened in progam (for identification), filepath for working with files</param>
		public void ExportGeometry(string currentFilePath)
		{
			// An empty path would give an empty o3d name and could not be matched in the file map.
			if (currentFilePath == null || currentFilePath == "")
			{
				throw new Exception("currentFilePath can not be empty");
			}
			this.currentFilePath = currentFilePath;
			mainExportDir = GetGeometryDirPaths(synolinPath, programName, out programExportDir);
			SetAllParams(currentFilePath);
		}
		/// <summary>
		/// Export mesh for object to specific folder and return flags wheter the geometry
		/// is new and wheter the base version of degom was exported
		/// </summary>
		/// <param name="currentFilePath">Path of file opened in progam (for identification), filepath for working with files</param>
		public void ExportObject(string currentFilePath)
		{
			if (currentFilePath == null || currentFilePath == "")
			{
				throw new Exception("currentFilePath can not be empty");
			}
			this.currentFilePath = currentFilePath;
			mainExportDir = GetObjectDirPath(synolinPath, programName, out programExportDir);
			SetAllParams(currentFilePath);
		}
		/// <summary>
		/// Save fileMap.txt and geometryInfo.txt file types
		/// </summary>
		public void Save()
		{
			// Save must follow ExportGeometry or ExportObject, since it uses the id, folder and
			// map path that they set.
			SaveGeometryInfo(exportDir, currentFilePath, id);
			// The map is opened for appending, so each call adds another path/id pair even if this
			// file was already listed.
			SaveFileMap(fileMapPath, currentFilePath, id);
		}
		/// <summary>
		/// Dispose this instance
		/// </summary>
		public void Dispose()
		{
			singleton = null;
		}
		private void SetAllParams(string currentFilePath)
		{
			this.fileMapPath = Path.Combine(mainExportDir, "fileMap.txt");
			// GetFileId returns a positive id when the file is already mapped, and otherwise zero
			// or the negated highest id in use, so the sign carries the "new" flag.
			this.id = GetFileId(this.fileMapPath, currentFilePath);
			this.isNew = false;
			if (this.id <= 0)
			{
				this.isNew = true;
				// Example: existing ids 1..4 give -4, which becomes 5; an empty map gives 0, which
				// becomes 1, so ids start at 1.
				this.id *= -1;
				this.id++;
			}
			// The export folder is named by the bare id number, which is also how the map is
			// rebuilt from per-folder info files.
			this.exportDir = Path.Combine(mainExportDir, this.id.ToString());
			if (!Directory.Exists(this.exportDir))
			{
				Directory.CreateDirectory(this.exportDir);
			}
			// The o3d file takes the source file's name without its extension, inside the numbered
			// folder.
			this.o3dPath = Path.Combine(this.exportDir, Path.GetFileNameWithoutExtension(currentFilePath) + ".o3d");
			this.exportSettingsPath = Path.Combine(this.exportDir, "meshParams.txt");
		}

		/// <summary>
		/// Get main directory for storing Geometry meshes
		/// </summary>
		/// <param name="synolinPath">Synolin root directory</param>
		/// <param name="programName">Program name</param>
		/// <param name="programExportDir">Program root directory</param>
		/// <returns>Main directory for storing geometries</returns>
		public static string GetGeometryDirPaths(string synolinPath, string programName, out string programExportDir)
		{
			programExportDir = Path.Combine(synolinPath, Path.Combine("AutoImport", programName));
			if (!Directory.Exists(programExportDir))
			{
				Directory.CreateDirectory(programExportDir);
			}
			string mainDir = Path.Combine(programExportDir, "Geometry");
			if (!Directory.Exists(mainDir))
			{
				Directory.CreateDirectory(mainDir);
			}
			return mainDir;
		}
		/// <summary>
		/// Get main directory for storing Object meshes
		/// </summary>
		/// <param name="synolinPath">Synolin root directory</param>
		/// <param name="programName">Program name</param>
		/// <param name="programExportDir">Program root directory</param>
		/// <returns>Main directory for storing objects</returns>
		public static string GetObjectDirPath(string synolinPath, string programName, out string programExportDir)
		{
			programExportDir = Path.Combine(synolinPath, Path.Combine("AutoImport", programName));
			if (!Directory.Exists(programExportDir))
			{
				Directory.CreateDirectory(programExportDir);
			}
			string mainDir = Path.Combine(programExportDir, "Object");
			if (!Directory.Exists(mainDir))
			{
				Directory.CreateDirectory(mainDir);
			}
			return mainDir;
		}
		/// <summary>
		/// Get ID of the next avaliable folder
		/// </summary>
		/// <param name="fileMapPath">Path to fileMap file</param>
		/// <param name="filePath">SolidWorks filepath</param>
		/// <returns>ID of the folder</returns>
		public int GetFileId(string fileMapPath, string filePath)
		{
			// Stays 0 when the map holds no entries, which the caller turns into id 1.
			i32 max = 0;
			// If no mapfile, recreate it
			if (File.Exists(fileMapPath))
			{
				try
				{
					using (StreamReader sr = new StreamReader(fileMapPath))
					{
						string line;
						// The map file alternates lines: a source path, then its id. Each loop
						// step reads both lines of a pair.
						while ((line = sr.ReadLine()) != null)
						{
							// A missing or non-numeric id line throws here and falls into the
							// catch, which deletes the map and rebuilds it.
							i32 id = Int32.Parse(sr.ReadLine());
							if (line == filePath)
							{
								return id;
							}
							else
							{
								max = Math.Max(id, max);
							}
						}
					}
					// Negated so the caller can tell "not found, highest id is max" from a found
					// positive id.
					return max *= -1;
				}
				catch
				{
					if (OnError != null)
					{
						OnError("Broken fileMap file. It will be recreated");
					}
					File.Delete(fileMapPath);
				}
			}
			// Reached when the map was missing from the start or was just deleted as broken.
			if (!File.Exists(fileMapPath))
			{
				i32 foundId = 0;
				i32 maxInfo = 0;
				// Get all directories and their settings
				DirectoryInfo rootDir = new DirectoryInfo(Path.GetDirectoryName(fileMapPath));
				foreach (DirectoryInfo subDir in rootDir.GetDirectories())
				{
					string filePathInfo;
					i32 idInfo;
					LoadGeometryInfo(subDir.FullName, out filePathInfo, out idInfo);
					// Folders without an info file report -1 and are left out of the rebuilt map.
					if (idInfo != -1)
					{
						// Appends each recovered pair, so the map is rebuilt as a side effect of
						// the lookup.
						SaveFileMap(fileMapPath, filePathInfo, idInfo);
						maxInfo = Math.Max(idInfo, maxInfo);
					}
					// If folder exists for specific file, use it's id
					if (filePathInfo == filePath)
					{
						foundId = idInfo;
					}
				}
				// Same sign rule as the map path: a positive id for a known file, otherwise minus
				// the highest id found.
				max = foundId > 0 ? foundId : -maxInfo;
			}
			return max;
		}
		/// <summary>
		/// Save file/id mapping information for faster autoImport in newer versions.
		/// If filemap is broken it wont stop the user from working, but wont be able
		/// to map on his own. In this case, GetFileId should be used to recalculate
		/// file map.
		/// If filemap is missing, GetFileId will be called by default
		/// </summary>
		/// <param name="fileMapPath">Path to map file</param>
		/// <param name="filePath">SolidWorks filepath</param>
		/// <param name="id">Folder number on own filesystem</param>
		public static void SaveFileMap(string fileMapPath, string filePath, i32 id)
		{
			// The true flag appends, and the file is created if it does not exist.
			using (StreamWriter sw = new StreamWriter(fileMapPath, true))
			{
				sw.WriteLine(filePath);
				sw.WriteLine(id.ToString());
			}
		}
		/// <summary>
		/// Save filepath and id of file in some location, if directory,
		/// where information will be stored, doesn't exist, it will be created first
		/// </summary>
		/// <param name="geometryDir">Directory to save information in</param>
		/// <param name="filePath">SolidWorks filepath</param>
		/// <param name="id">Folder number on own filesystem</param>
		public static void SaveGeometryInfo(string geometryDir, string filePath, i32 id)
		{
			string path = Path.Combine(geometryDir, "geometryInfo.txt");
			// An existing info file is never overwritten, so the first path and id written for a
			// folder are kept.
			if (File.Exists(path))
			{
				return;
			}
			using (StreamWriter sw = new StreamWriter(path))
			{
				sw.WriteLine(filePath);
				sw.WriteLine(id.ToString());
			}
		}
		/// <summary>
		/// Load filepath and id of file in some location,
		/// if geometryInfo file not exists, id is -1
		/// </summary>
		/// <param name="geometryDir">Directory to load information from</param>
		/// <param name="filePath">SolidWorks filepath</param>
		/// <param name="id">Folder number on own filesystem</param>
		public static void LoadGeometryInfo(string geometryDir, out string filePath, out i32 id)
		{
			string path = Path.Combine(geometryDir, "geometryInfo.txt");
			if (File.Exists(path))
			{
				using (StreamReader sw = new StreamReader(path))
				{
					filePath = sw.ReadLine();
					// Throws if the second line is missing or not a number, and GetFileId does not
					// catch this when rebuilding.
					id = Int32.Parse(sw.ReadLine());
				}
			}
			else
			{
				// Empty path and -1 mark "no info", and the rebuild in GetFileId relies on these
				// values.
				filePath = "";
				id = -1;
			}
		}
		/// <summary>
		/// Function for verrification of Synolin path, if not correct, it asks for correct path
		/// </summary>
		/// <param name="currentPath">Synolin current path</param>
		/// <returns>Correct synolin path</returns>
		public static string VerrifyAndAskForSynolinPath(string currentPath)
		{
			// Try the given path, then the fixed default, both quietly, before asking the user.
			if (VeriffySynolinPath(currentPath, true))
			{
				return currentPath;
			}
			string newCurrentPath = @"c:\VelmeTro\Synolin";
			if (VeriffySynolinPath(newCurrentPath, true))
			{
				return newCurrentPath;
			}
			FolderBrowserDialog folderBrowse = new FolderBrowserDialog();
			folderBrowse.SelectedPath = currentPath;
			folderBrowse.Description = "Please select SYNOLIN directory (place where Synolin.exe is located)";
			if (folderBrowse.ShowDialog() == DialogResult.OK)
			{
				// Not quiet here, so a wrong folder the user picked shows a message before the
				// empty result.
				if (VeriffySynolinPath(folderBrowse.SelectedPath, false))
				{
					return folderBrowse.SelectedPath;
				}
				else
				{
					// An empty string means no usable path, and callers must check for it.
					return "";
				}
			}
			else
			{
				VeriffySynolinPath("", true);
				return "";
			}
		}
		/// <summary>
		/// Verrifiy if Synolin path is correct (if Synolin.exe is in that place)
		/// </summary>
		/// <param name="synolinPath">Synolin part to verrify</param>
		/// <param name="quiet">Show no report to user</param>
		/// <returns>if path is correct</returns>
		public static bool VeriffySynolinPath(string synolinPath, bool quiet)
		{
			// An empty path is rejected before Path.Combine, so "" alone never counts as a valid
			// install.
			if (synolinPath == "" || !File.Exists(Path.Combine(synolinPath, "Synolin.exe")))
			{
				if (!quiet)
				{
					MessageBox.Show("Can not find Synolin.exe. Please instal SYNOLIN, and call the command one more time");
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Delegates handling messages
		/// </summary>
		/// <param name="message">message to display</param>
		public delegate void LogMessageHandler(string message);
		/// <summary>
		/// Private, static table of singleton's pointer
		/// </summary>
		private static SynolinAutoImport singleton;
		/// <summary>
		/// File type fields
		/// </summary>
		private string synolinPath;
		private string programName;
		private string programExportDir;
		private string mainExportDir;
		private string fileMapPath;
		private string currentFilePath;
		private int id;
		private bool isNew;
		private string exportDir;
		private string o3dPath;
		private string exportSettingsPath;
	}
}
