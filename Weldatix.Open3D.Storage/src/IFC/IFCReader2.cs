/*
 * Loads an IFC file by running Ifc2o3d.exe from an Ifc2o3d subfolder of the application directory
 * and reading the .o3d file it writes with O3dReader. Load wipes the temp folder, shows a progress
 * form and blocks until the converter exits; unlike IFCReader it passes the original path directly
 * and reads no config file. Stdout and stderr handlers feed the progress form, and the abort
 * handler kills the process and sets the abort flag that makes Load return null.
 */
using System;
using System.Diagnostics;
using log4net;
using System.IO;
using System.Text.RegularExpressions;

namespace Weldatix.Open3D.Storage.IFC
{
    /// <summary>
    /// Reader file IFC. Converte l'IFC in O3D.
    /// </summary>
    public class IFCReader2 : ObjectReader
    {
        ILog log = LogManager.GetLogger("IfcReader2");
        private Process ifcConvertProcess;
        /// <summary>
        /// True between the Scanning file... and Done scanning file lines; while set, stdout lines
        /// aren't logged and are shown with a Scanning file prefix.
        /// </summary>
        private bool scanningFile = false;

        public override int Version
        {
            get { return 1; }
        }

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
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            ObjectMesh objectMesh;
            string tmpFolder = Path.Combine(StorageManager.TmpPath, "ifcImporter");
            string tmpOutFilePath = Path.Combine(tmpFolder, "ifcImporter_output.o3d");

            // Deleted and recreated on every load, so the File.Exists check below only finds
            // output written by this run.
            if (Directory.Exists(tmpFolder))
            {
                Directory.Delete(tmpFolder, true);
            }
            Directory.CreateDirectory(tmpFolder);

            ShowProgressForm(new EventHandler(formProgress_Abort));
            try
            {
                log.Debug(filePath);
                log.Debug(tmpOutFilePath);

                // The original path is passed with empty options, so the argument string starts
                // with a space. ConvertIfc returns true whenever it returns, so a missing output
                // file is the failure signal.
                bool res = ConvertIfc(filePath, tmpOutFilePath, "");
                // Set by formProgress_Abort after the kill, so an aborted load returns null
                // instead of throwing.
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

                {
                    // Progress is reset because the converter's bar lines may already have moved
                    // it before O3dReader starts reporting.
                    O3D.O3dReader objReader = new O3D.O3dReader();
                    objReader.FormProgress = FormProgress;
                    if (formProgress != null)
                        formProgress.SetProgress(0);
                    objectMesh = objReader.Load(tmpOutFilePath, format, options, iFormReadOptions, stopOnError);
                }
            }
            finally
            {
                // Closes the form whether Load returns, aborts or throws.
                CloseProgressForm();
            }
            return objectMesh;
        }

        /// <summary>
        /// The flag is set before the kill, so Load sees it as soon as WaitForExit returns.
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
            // Each path has embedded double quotes escaped with a backslash and is then wrapped in
            // quotes.
            string ifcConvertPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ifc2o3d"), "Ifc2o3d.exe");
            ProcessStartInfo ifcConvertStartInfo = new ProcessStartInfo(ifcConvertPath);
            ifcConvertStartInfo.Arguments = options + " \"" + ifcFilePath.Replace("\"", "\\\"") + "\" \"" + tmpFilePath.Replace("\"", "\\\"") + "\"";
            ifcConvertStartInfo.CreateNoWindow = true;
            ifcConvertStartInfo.UseShellExecute = false;
            ifcConvertStartInfo.RedirectStandardOutput = true;
            ifcConvertStartInfo.RedirectStandardError = true;

            ifcConvertProcess = Process.Start(ifcConvertStartInfo);
            ifcConvertProcess.EnableRaisingEvents = true;
            ifcConvertProcess.OutputDataReceived += new DataReceivedEventHandler(ifcConvertProcess_OutputDataReceived);
            ifcConvertProcess.ErrorDataReceived += new DataReceivedEventHandler(ifcConvertProcess_ErrorDataReceived);
            ifcConvertProcess.Exited += new EventHandler(ifcConvertProcess_Exited);
            // Reading starts only after the handlers are attached; WaitForExit then blocks Load
            // until the process ends.
            ifcConvertProcess.BeginOutputReadLine();
            ifcConvertProcess.BeginErrorReadLine();
            ifcConvertProcess.WaitForExit();
            return true;
        }

        #region Handling of process's event.


        /// <summary>
        /// Only logs a non-zero exit code; Load relies on the output file instead.
        /// </summary>
        private void ifcConvertProcess_Exited(object sender, EventArgs e)
        {
            if (ifcConvertProcess.ExitCode != 0)
            {
                log.Error("Error running Ifc2o3d. ExitCode: " + ifcConvertProcess.ExitCode);
            }
        }

        /// <summary>
        /// Same matching as IFCReader: title, scan markers, bar lines in which each # adds 2 (ten #
        /// give 20), the done line, then plain messages. Lines are logged before the form check,
        /// except while scanning.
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
        /// Stderr lines are logged and shown but don't fail the load.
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
