/*
 * Declares file-sync and by-reference log callbacks and byte-sized XDelta version codes.
 */
using System.IO;

namespace Weldatix.IO
{
    public delegate void FileSyncHandler(string filePath, FileAccess mode);

    delegate void XDeltaLogDelegate(ref string msg);
    
    public enum XDeltaVersion : byte { Unknown = 0, V_1 = 1, V_3 = 3 };  
}
