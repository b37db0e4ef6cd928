/*
 * Loads an IFC file by running IfcConvert.exe from the application directory and then parsing the
 * file it writes, with the OBJ reader or, for any other configured output extension, the Assimp
 * reader. Load may take the output extension and converter arguments from ifcConfig.txt, copies
 * the input into a freshly wiped temp folder, shows a progress form and blocks until the converter
 * exits. While it runs, stdout and stderr handlers turn the converter's lines into progress
 * messages and percentages. The form's abort handler kills the process, and the shared abort flag
 * then makes Load return null.
 */
using System;
using System.Diagnostics;
using log4net;
using System.IO;
using System.Text.RegularExpressions;

namespace Weldatix.Open3D.Storage.IFC
{
    /// <summary>
    /// Reader file IFC. Converte l'IFC in OBJ.
    /// </summary>
    public class IFCReader : ObjectReader
    {
        /// <summary>
        /// Used by ReadIfcConfig and the process handlers; inside Load's try block a local logger
        /// of the same name takes its place.
        /// </summary>
        ILog log = LogManager.GetLogger("IfcReader");
        /// <summary>
        /// Holds the running converter so formProgress_Abort can kill it and the Exited handler can
        /// read its exit code.
        /// </summary>
        private Process ifcConvertProcess;
        /// <summary>
        /// True between the converter's Scanning file... and Done scanning file lines; while set,
        /// stdout lines aren't logged and are shown with a Scanning file prefix.
        /// </summary>
        private bool scanningFile = false;

        public override int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Both entries map to .ifc, and a new array is built on every read.
        /// </summary>
        public override ObjectFormat[] InputFormats
        {
            get
            {
                return new ObjectFormat[] {
					new ObjectFormat("IFC", ".ifc"),
					new ObjectFormat("Industry Foundation Classes", ".ifc")
				};
            }
        }

        public override LoadOptionsAssemblyMode DefaultAssemblyMode
        {
            get
            {
                // forzo la doppia scena
                return LoadOptionsAssemblyMode.Layers_Pure;
            }
        }

        /// <summary>
        /// Load an IFC file
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="format">Format of the file</param>
        /// <param name="options">Options for reading and writing</param>
        /// <param name="iFormReadOptions">Options per alcuni formati (rex-ReverseEngineerX) </param>
        /// <param name="stopOnError">Interrompo il caricamento in caso di errori</param>
        /// <returns>A bunch of scenes read from the ObjectMesh</returns>
        public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
        {
            ObjectMesh objectMesh;
            string tmpFileExtension = ".obj";
            string ifcConvertOptions = "--use-world-coords";
            // The defaults are OBJ output in world coordinates; the config is read before the
            // paths are built because tmpOutFilePath depends on the extension.
            ReadIfcConfig(ref tmpFileExtension, ref ifcConvertOptions);

            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            string tmpFolder = Path.Combine(StorageManager.TmpPath, "ifcImporter");
            string tmpFilePath = Path.Combine(tmpFolder, "ifcImporter_input" + Path.GetExtension(filePath));
            string tmpOutFilePath = Path.Combine(tmpFolder, "ifcImporter_output" + tmpFileExtension);

            // The folder is deleted and recreated on every load, so the File.Exists check below
            // can only find output written by this run's converter.
            if (Directory.Exists(tmpFolder))
            {
                Directory.Delete(tmpFolder, true);
            }
            Directory.CreateDirectory(tmpFolder);

            ShowProgressForm(new EventHandler(formProgress_Abort));
            try
            {
                // This local shadows the field, so the three Debug lines below go to the logger
                // named fbx.
                log4net.ILog log = log4net.LogManager.GetLogger("fbx");
                // Workaround per bug in ifcConvert (non legge files in caratteri accentati, italiani, cinesi, ...)
                File.Copy(filePath, tmpFilePath);
                log.Debug(filePath);
                log.Debug(tmpFilePath);
                log.Debug(tmpOutFilePath);

                // ConvertIfc blocks until the converter exits and returns true whenever it
                // returns, so the missing-output check below is what reports a failed conversion.
                bool res = ConvertIfc(tmpFilePath, tmpOutFilePath, ifcConvertOptions);
                // Set by formProgress_Abort after it kills the converter, so an aborted load ends
                // with null instead of an exception.
                if (abort)
                {
                    CloseProgressForm();
                    return null;
                }
                if (res && !File.Exists(tmpOutFilePath))
                {
                    throw new Exception("Error importing IFC. Tmp file not exists");
                }
                if (!res)
                {
                    throw new Exception("Error IFC conversion");
                }

                // OBJ output is read with inverted axes; any other extension goes to AssimpReader.
                // Progress goes back to 0 because the converter's bar lines may already have
                // pushed it up.
                if (tmpFileExtension == ".obj")
                {
                    Wavefront.ObjReader objReader = new Wavefront.ObjReader();
                    objReader.InvertAxes = true;
                    objReader.FormProgress = FormProgress;
                    if (formProgress != null)
                        formProgress.SetProgress(0);
                    objectMesh = objReader.Load(tmpOutFilePath, format, options, iFormReadOptions, stopOnError);
                }
                else
                {
                    AssimpReader assimpReader = new AssimpReader();
                    objectMesh = assimpReader.Load(tmpOutFilePath, format, options, iFormReadOptions, stopOnError);
                }


            }
            finally
            {
                // Runs on success, failure and abort alike, so the form is closed even when an
                // exception propagates.
                CloseProgressForm();
            }
            return objectMesh;
        }

        /// <summary>
        /// Sets the inherited abort flag before the kill, so when WaitForExit in ConvertIfc
        /// returns, Load already sees abort and returns null.
        /// </summary>
        private void formProgress_Abort(object sender, EventArgs e)
        {
            abort = true;
            if (ifcConvertProcess != null && !ifcConvertProcess.HasExited)
            {
                ifcConvertProcess.Kill();
            }
        }


        private bool ConvertIfc(string ifcFilePath, string tmpFilePath, string options)
        {
            // The arguments are the options, then the input path, then the output path; double
            // quotes inside a path are escaped with a backslash before it is wrapped in quotes.
            string ifcConvertPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IfcConvert.exe");
            ProcessStartInfo ifcConvertStartInfo = new ProcessStartInfo(ifcConvertPath);
            ifcConvertStartInfo.Arguments = options + " \"" + ifcFilePath.Replace("\"", "\\\"") + "\" \"" + tmpFilePath.Replace("\"", "\\\"");
            ifcConvertStartInfo.CreateNoWindow = true;
            ifcConvertStartInfo.UseShellExecute = false;
            ifcConvertStartInfo.RedirectStandardOutput = true;
            ifcConvertStartInfo.RedirectStandardError = true;

            ifcConvertProcess = Process.Start(ifcConvertStartInfo);
            ifcConvertProcess.EnableRaisingEvents = true;
            ifcConvertProcess.OutputDataReceived += new DataReceivedEventHandler(ifcConvertProcess_OutputDataReceived);
            ifcConvertProcess.ErrorDataReceived += new DataReceivedEventHandler(ifcConvertProcess_ErrorDataReceived);
            ifcConvertProcess.Exited += new EventHandler(ifcConvertProcess_Exited);
            // Asynchronous reading starts only after the handlers are attached, and WaitForExit
            // blocks the caller while the handlers update the form.
            ifcConvertProcess.BeginOutputReadLine();
            ifcConvertProcess.BeginErrorReadLine();
            ifcConvertProcess.WaitForExit();
            return true;
        }

        #region Handling of process's event.


        /// <summary>
        /// Only logs a non-zero exit code; it has no effect on what Load does.
        /// </summary>
        private void ifcConvertProcess_Exited(object sender, EventArgs e)
        {
            if (ifcConvertProcess.ExitCode != 0)
            {
                log.Error("Error running ifcConvert. ExitCode: " + ifcConvertProcess.ExitCode);
            }
        }

        /// <summary>
        /// If ifcConfig.txt exists, its first line replaces the output extension and its second
        /// line the converter options. A missing line sets that value to null, since ReadLine
        /// returns null at end of stream. Read errors are logged, and values not yet read keep
        /// their defaults.
        /// </summary>
        private void ReadIfcConfig(ref string tmpFileExtension, ref string ifcConvertOptions)
        {
            try
            {
                string ifcConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ifcConfig.txt");
                if (File.Exists(ifcConfigFile))
                {
                    log.Debug("Reading IFC config file");
                    using (StreamReader sr = new StreamReader(ifcConfigFile))
                    {
                        tmpFileExtension = sr.ReadLine();
                        ifcConvertOptions = sr.ReadLine();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error reading ifc config file: " + ex.ToString());
            }
        }

        /// <summary>
        /// Lines are matched in order: the Creating geometry title, scan start and end, a progress
        /// bar, Done creating geometry, then anything else as a plain message. A bar is a line
        /// containing [, some #, spaces and ]; each # in the line adds 2, so [##########          ]
        /// sets progress to 20 and 50 # would give 100.
        /// </summary>
        private void ifcConvertProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Data))
            {
                return;
            }
            if (!scanningFile)
            {
                log.Debug("IfcConvert: " + e.Data);
            }

            // Logging happens above this check, so lines are still logged when no form is shown.
            if (formProgress == null)
            {
                return;
            }

            if (e.Data.StartsWith("Creating geometry..."))
            {
                formProgress.SetProgessTitle("Creating geometry: ");
                return;
            }
            else if (e.Data.StartsWith("Scanning file..."))
            {
                scanningFile = true;
                formProgress.SetMessage(e.Data);
                return;
            }
            else if (e.Data.StartsWith("Done scanning file"))
            {
                scanningFile = false;
                formProgress.SetMessage(e.Data);
                return;
            }
            else if (Regex.IsMatch(e.Data, @"\[#* *\]"))
            {
                int n = 0;
                for (int i = 0; i < e.Data.Length; i++)
                {
                    if (e.Data[i] == '#') n += 2;
                }
                formProgress.SetProgress(n);
                return;
            }
            else if (e.Data.StartsWith("Done creating geometry"))
            {
                formProgress.SetProgress(100);
                formProgress.SetMessage(e.Data);
                return;
            }
            else if (scanningFile)
            {
                formProgress.SetMessage("Scanning file:\n" + e.Data);
            }
            else
            {
                formProgress.SetMessage(e.Data);
            }
        }

        /// <summary>
        /// Stderr lines are logged as errors and shown on the form, but they don't make the load
        /// fail.
        /// </summary>
        private void ifcConvertProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                log.Error("IfcConvert STDERR:" + e.Data);
                if (formProgress != null)
                {
                    formProgress.SetMessage(e.Data);
                }
            }
        }

        #endregion
    }
}
