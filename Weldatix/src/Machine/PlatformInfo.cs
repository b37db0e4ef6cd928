/*
 * Detects the host operating system and caches the result in static flags. Whichever property is
 * read first runs GetOS and sets init. GetOS tests, in order, the path separator, a native uname
 * call for Darwin, and the runtime's Unix platform ID. GetOS can also be called directly for the
 * enum value.
 */
using System;
using System.Runtime.InteropServices;

namespace Weldatix.Machine{
    static public class PlatformInfo{



        public enum OS{
            Windows,
            Mac,
            Linux,
            unknown
        }

        /// <summary>
        /// Once true, later property reads return the cached flags without calling GetOS again.
        /// </summary>
        static private bool init = false;
        static private bool isWindows;
        static private bool isMac;
        static private bool isLinux;

        [DllImport("libc")]
        static extern int uname(IntPtr buf);

        static public bool IsWindows{
            get{
                if(!init){
                    GetOS();
                    init = true;
                }
                return isWindows;
            }

        }

        static public bool IsLinux
        {
            get
            {
                if (!init)
                {
                    GetOS();
                    init = true;
                }
                return isLinux;
            }
        }
        
        static public bool IsMac
        {
            get
            {
                if (!init)
                {
                    GetOS();
                    init = true;
                }
                return isMac;
            }
        }

        public static OS GetOS()
        {
            // A backslash separator means Windows; the assignment caches the flag and picks the
            // branch in one step, leaving isMac and isLinux false.
            if (isWindows = (System.IO.Path.DirectorySeparatorChar == '\\'))
                return OS.Windows;
            if (isMac = (!isWindows && PlatformInfo.IsRunningOnMac()))
                return OS.Mac;
            // Any remaining Unix platform ID is reported as Linux.
            if (!isMac && (System.Environment.OSVersion.Platform == PlatformID.Unix))
            {
                isLinux = true;
                return OS.Linux;
            }
            return OS.unknown;
        }

        private static bool IsRunningOnMac()
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The buffer receives uname's struct; its first field is the system name, which
                // PtrToStringAnsi reads up to the first null.
                ptr = Marshal.AllocHGlobal(8192);
                if (uname(ptr) == 0)
                {
                    string stringAnsi = Marshal.PtrToStringAnsi(ptr);
                    if (stringAnsi == "Darwin")
                        return true;
                }
            }
            catch
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
            }
            // Reached when uname fails, the name isn't Darwin, or the call throws (for example, if
            // libc can't load).
            return false;
        }
    }
}
