/*
 * Sends the open document's geometry into a drop folder and gives each source file its own
 * numbered subfolder that stays the same between exports. ExportGeometry asks GetFileId for the
 * number. GetFileId reads fileMap.txt in the export folder, which holds path/id line pairs. When
 * that file is missing or unreadable, GetFileId rebuilds it from the geometryInfo.txt that each
 * numbered subfolder holds. A new file gets one more than the highest known id, and its map entry
 * and geometryInfo are written only after the write succeeds. SelectSynolinPath and
 * VeriffySynolinPath share the plug-in's static SynolinPath, which the export commands check
 * before exporting.
 */
using System;
using System.IO;
using RMA.UI;
using RMA.Rhino;
using System.Windows.Forms;
using Weldatix.Export;

namespace SynolinMenu
{
    class ExportCommon
    {
        /// <summary>
        /// Used by the export commands when no folder is stored yet, so the quiet default check
        /// applies.
        /// </summary>
        public static void SelectSynolinPath()
        {
            SelectSynolinPath(false);
        }

        /// <summary>
        /// Without force, an existing Synolin.exe in the default folder is taken silently with no
        /// dialog.
        /// </summary>
        public static void SelectSynolinPath(bool force)
        {
            string defaultSynolinPath = "c:\\VelmeTro\\Synolin";
            if (File.Exists(Path.Combine(defaultSynolinPath, "Synolin.exe")) && !force)
            {
                SynolinMenuPlugIn.SynolinPath = defaultSynolinPath;
                return;
            }

            // Reached when forced or when the default folder lacks the executable; the dialog
            // opens at the stored folder. On cancel SynolinPath stays as it was, so callers still
            // run VeriffySynolinPath.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = SynolinMenuPlugIn.SynolinPath;
            folderBrowserDialog.Description = "Please select SYNOLIN directory (place where Synolin.exe is located)";
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                SynolinMenuPlugIn.SynolinPath = folderBrowserDialog.SelectedPath;
                // A chosen folder without the executable is rejected here, which leaves
                // SynolinPath empty.
                VeriffySynolinPath();
            }
        }

        /// <summary>
        /// Shows a message and clears SynolinPath when Synolin.exe is absent, so the next run asks
        /// again.
        /// </summary>
        public static bool VeriffySynolinPath()
        {
            // Both export commands stop with failure when this returns false.
            if (SynolinMenuPlugIn.SynolinPath == "" || !File.Exists(Path.Combine(SynolinMenuPlugIn.SynolinPath, "Synolin.exe")))
            {
                MessageBox.Show("Can not find Synolin.exe. Please instal SYNOLIN, and call the command one more time");
                SynolinMenuPlugIn.SynolinPath = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a positive id when filePath is already registered, otherwise the negated highest
        /// known id (0 if none), which ExportGeometry turns into the next free id. Example: with
        /// map A→1, B→3, asking for B gives 3, asking for C gives -3, and C then gets folder 4.
        /// </summary>
        public static int GetFileId(string fileMapPath, string filePath)
        {
            int maxFileId = 0;
            if (File.Exists(fileMapPath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(fileMapPath))
                    {
                        string line;
                        // The map alternates a source path line and its id line, so each pass
                        // reads two lines; a missing or non-numeric id line throws and lands in
                        // the catch.
                        while ((line = reader.ReadLine()) != null)
                        {
                            int foundFileId = int.Parse(reader.ReadLine());
                            if (line == filePath)
                                return foundFileId;
                            maxFileId = Math.Max(foundFileId, maxFileId);
                        }
                    }
                    // No entry matched: negating the maximum marks a new file; an empty map yields
                    // 0, so the first file gets id 1.
                    return maxFileId * (-1);
                }
                catch
                {
                    // A corrupt map is reported on the command line and deleted, then rebuilt
                    // below from the subfolders.
                    RhUtil.RhinoApp().Print("ERROR! Broke fileMap file");
                    File.Delete(fileMapPath);
                    maxFileId = 0;
                }
            }

            // Also reached when no map existed. Each subfolder's geometryInfo.txt is read,
            // appended to a fresh map and compared with filePath; folders without that file give
            // id -1 and are not recorded.
            if (!File.Exists(fileMapPath))
            {
                DirectoryInfo currentDir = new DirectoryInfo(Path.GetDirectoryName(fileMapPath));

                foreach (DirectoryInfo subDir in currentDir.GetDirectories())
                {
                    string subFilePath;
                    int subId;

                    LoadGeometryInfo(subDir.FullName, out subFilePath, out subId);
                    if(subId != -1)
                        SaveFileMap(fileMapPath, subFilePath, subId);
                    // A match stores the positive id, and later folders cannot replace it because
                    // the else branch needs maxFileId <= 0. Otherwise the negated maximum grows:
                    // folders with ids 1 and 2 give -2, so a new file gets 3.
                    if (subFilePath == filePath)
                        maxFileId = subId;
                    else if (maxFileId <= 0 && subId > -maxFileId)
                        maxFileId = -subId;
                }
            }

            return maxFileId;
        }

        /// <summary>
        /// Appends one path/id pair and creates the file on first use.
        /// </summary>
        public static void SaveFileMap(string fileMapPath, string filePath, int id)
        {
            using (StreamWriter writer = new StreamWriter(fileMapPath, true))
            {
                writer.WriteLine(filePath);
                writer.WriteLine(id.ToString());
            }
        }

        /// <summary>
        /// Records which source file owns the folder so GetFileId can rebuild the map; an existing
        /// record is kept as first written.
        /// </summary>
        public static void SaveGeometryInfo(string geometryDir, string filePath, int id)
        {
            string geometryInfoPath = Path.Combine(geometryDir, "geometryInfo.txt");
            if (File.Exists(geometryInfoPath))
                return;
            
            using (StreamWriter writer = new StreamWriter(geometryInfoPath))
            {
                writer.WriteLine(filePath);
                writer.WriteLine(id.ToString());
            }
        }

        /// <summary>
        /// Reads back the pair written by SaveGeometryInfo; with no record it reports an empty path
        /// and id -1.
        /// </summary>
        public static void LoadGeometryInfo(string geometryDir, out string filePath, out int id)
        {
            string geometryInfoPath = Path.Combine(geometryDir, "geometryInfo.txt");
            if (File.Exists(geometryInfoPath))
            {
                using (StreamReader reader = new StreamReader(geometryInfoPath))
                {
                    filePath = reader.ReadLine();
                    id = int.Parse(reader.ReadLine());
                }
            }
            else
            {
                filePath = "";
                id = -1;
            }
        }

        public static IRhinoCommand.result ExportGeometry(IRhinoCommandContext context, string currentFilePath, string exportDir)
        {
            string fileMapPath = Path.Combine(exportDir, "fileMap.txt");
            int id = GetFileId(fileMapPath, currentFilePath);

            bool saveFileMap = false;
            // Zero or negative means filePath is unregistered: flip the sign and add one to get
            // the next id, and mark it for registering.
            if (id <= 0)
            {
                saveFileMap = true;
                id = id * (-1);
                id++;
            }

            // The folder is named by the id, so every later export of the same file uses the same
            // output path again.
            string exportGeometryDir = Path.Combine(exportDir, id.ToString());
            if (!Directory.Exists(exportGeometryDir))
                Directory.CreateDirectory(exportGeometryDir);

            // Output is the source file name with an .o3d extension, and the exporter also gets a
            // meshParams.txt path in the same folder.
            string exportPath = Path.Combine(exportGeometryDir, Path.GetFileNameWithoutExtension(currentFilePath) + ".o3d");
            string meshParamsPath = Path.Combine(exportGeometryDir, "meshParams.txt");

            try
            {

                WriteFile writeFile = new WriteFile();
                bool ok = writeFile.WriteToFile(exportPath, context.m_doc, meshParamsPath);
                if (ok)
                {
                    // Registering only after a successful write keeps a failed export from being
                    // recorded in the map.
                    if (saveFileMap)
                    {
                        ExportCommon.SaveGeometryInfo(exportGeometryDir, currentFilePath, id);
                        ExportCommon.SaveFileMap(fileMapPath, currentFilePath, id);
                    }
                }
                else
                {
                    return IRhinoCommand.result.failure;
                }
            }
            catch (Exception ex)
            {
                // The stack trace goes to error.txt beside the export path, and the message box
                // points the user there.
                MessageBox.Show(string.Format("Error message: {0} for stack trace check {1}", ex.Message, Path.Combine(Path.GetDirectoryName(exportPath), "error.txt")), "File saving error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(exportPath), "error.txt"), ex.Message + ex.StackTrace);
                return IRhinoCommand.result.failure;
            }
            return IRhinoCommand.result.success;
        }
    }
}
