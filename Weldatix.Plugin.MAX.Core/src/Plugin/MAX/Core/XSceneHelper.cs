/*
 * Holds shared name constants and the assembly entry points. AssemblyMain caches the Max core
 * interfaces in static fields and registers the plugin's class descriptors; those fields stay null
 * until it runs.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

using Autodesk.Max;
using Autodesk.Max.Plugins;

namespace Weldatix.Plugin.MAX.Core
{
    ///<summary>
    ///Constains constant values for the application.
    ///</summary>
    public class Constants {
        public Constants()
		{
		}
        /// <summary>
        /// Serves as the UI action's text and window title. It is also the name the export actions
        /// pass to FindAction when SynolinPath equals the empty string.
        /// </summary>
        public static String actionUI = "Synolin UI";
        public static String programName = "Synolin";
        public static String defaultPath = "c:\\VelmeTro\\Synolin";
	}

    /// <summary>
    /// Static functions for use elsewhere in the Assembly.
    /// </summary>
    public static class AssemblyFunctions
    {
        /// <summary> Global interface used by the Assembly </summary>
        public static IGlobal GlobalInterface;
        public static IInterface Core;
        public static Autodesk.Max.IInterface7 Interface7;
        public static ClassDesc2 Descriptor;

        #region Functions

		public static void AssemblyMain()
		{ 
            // Assigned first because Core, Interface7 and both descriptors are obtained from it.
            GlobalInterface = Autodesk.Max.GlobalInterface.Instance;
            Core = GlobalInterface.COREInterface;
            Interface7 = GlobalInterface.COREInterface7;
            Descriptor = new Descriptor_SceneExport(GlobalInterface);
            Core.AddClass(Descriptor);
            Core.AddClass(new Max.Descriptor_UtilityObj(GlobalInterface));
		}

		public static void AssemblyShutdown()
		{
		}


        internal static async void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        }

        internal static async void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Detaches the dispatcher handler only when a WPF Application exists, since
            // Application.Current is null otherwise.
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
        }

        #endregion // Functions
	}
}
