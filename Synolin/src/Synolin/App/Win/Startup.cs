/*
 * Starts the application either directly or through an update cycle. With "-develop" among the
 * arguments the main form opens at once. Otherwise the installer must sit in the base directory
 * and the "update" folder must be writable; the installer then runs in a separate shadow-copying
 * application domain, and its exit code decides whether Update copies in the staged files before
 * Start opens the main form.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Weldatix;

namespace Synolin.App.Win
{
    public class Startup
    {
        private static AppDomain loadingAppDomain;
        #region Entry point/ Update

        public static string AppName
        {
            get { return "Synolin"; }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            object o = System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Text);
            bool developPlugin = args.Contains("-develop");
            if (developPlugin)
            {
                Start(args);
            }
            else
            {
                bool updaterFound = false;
                // The installer is found by exact, case-sensitive file name among the base
                // directory's files.
                foreach (var fi in new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).GetFiles())
                {
                    if (fi.Name == "Weldatix.Installer.exe")
                        updaterFound = true;
                }
                if (!updaterFound)
                {
                    System.Windows.Forms.MessageBox.Show("Cannot find Weldatix.Installer.exe!!", "Error");
                    return;
                }

                try
                {
                    //check if the bulk directory exists!
                    var w = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "update");
                    if (!Directory.Exists(w))
                        Directory.CreateDirectory(w);
                    // If the folder still does not exist, the throw lands in the catch below,
                    // which reports a permission problem and ends startup.
                    if (!Directory.Exists(w))
                        throw new Exception("");
                    // Writing one byte to a probe file proves the folder is writable. Every file
                    // in it, the probe included, is then deleted so the installer starts from an
                    // empty folder.
                    using (var bulk = File.OpenWrite(Path.Combine(w, "bulkFile")))
                    {
                        bulk.WriteByte(0x01);
                    }
                    foreach (var fi in new DirectoryInfo(w).GetFiles())
                    {
                        File.Delete(fi.FullName);
                    }

                }
                catch
                {
                    string msg = "Startup error !!! Cannot write on \"" + System.AppDomain.CurrentDomain.BaseDirectory + "\" folder.\nPlease check your disk permissions! Windows often restricts your access to Program Files folder. I you have installed " + AppName + " in Program files, please reinstall it directly on c:\\ or any other directory on which you have full read/write permissions.";
                    System.Windows.Forms.MessageBox.Show(msg, "Error");
                    return;
                }


                var currentDomainSetup = new AppDomainSetup();
                currentDomainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                currentDomainSetup.ApplicationName = AppName + "Installer";
                // Shadow copying makes the installer domain load copies of the base directory's
                // assemblies, leaving those files unlocked so Update can overwrite them.
                currentDomainSetup.ShadowCopyFiles = "true";
                currentDomainSetup.ShadowCopyDirectories = AppDomain.CurrentDomain.BaseDirectory;
                var evidence = AppDomain.CurrentDomain.Evidence;
                var domainevidence = new System.Security.Policy.Evidence(evidence);
                loadingAppDomain = AppDomain.CreateDomain(AppName + "Installer", domainevidence, currentDomainSetup);
                string assemblyLocation = AppDomain.CurrentDomain.BaseDirectory + "Weldatix.Installer.exe";

                int e = loadingAppDomain.ExecuteAssembly(assemblyLocation, args);

                try
                {
                    // Exit code -1 skips the one-second pause and the update. 255 pauses and
                    // unloads but skips the update. Any other code pauses, unloads, applies the
                    // staged files and starts the main form.
                    if (e != -1)
                    {
                        Thread.Sleep(1000);
                    }
                    AppDomain.Unload(loadingAppDomain);
                    if (!(e == -1) && !(e == 255))
                    {
                        //Update
                        Update();
                        //Restart
                        Start(args);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[STDOUT]: " + ex.ToString());
                    System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error");
                }
            }

        }
        /// <summary>
        /// Moves each file from "update" into the base directory, overwriting files with the same
        /// name; subfolders are not visited. The first failing copy or delete ends the loop, and
        /// the error is shown.
        /// </summary>
        public static void Update()
        {
            try
            {
                foreach (var fi in new DirectoryInfo(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "update")).GetFiles())
                {
                    File.Copy(fi.FullName, Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(fi.FullName)), true);
                    File.Delete(fi.FullName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[STDOUT]: " + ex.ToString());
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error");
            }
        }
        /// <summary>
        /// Runs the message loop on the calling thread until the main form closes; an exception
        /// that escapes it is shown in a message box.
        /// </summary>
        public static void Start(string[] args)
        {


            try
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    Weldatix.Debug.ResourcesManager.Singleton.SynolinViewerPresset();
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                System.Windows.Forms.Application.Run(new MainForm(args));
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString(), "Error");
            }
        }
        #endregion
    }
}
