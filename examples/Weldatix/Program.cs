using System;
using System.IO;
using System.Text;
using Weldatix.IO;

// Example of the Weldatix library as Weldatix.Net.Internet's file mirror uses it: the sender appends to a
// file through FileSync, makes the delta against the file's "~" backup with xdelta3 (FileVersionManager),
// the receiver backs up its copy and patches it with that delta, and FileHash shows both copies agree.
class Program
{
    static void Main(string[] args)
    {
        string dir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "weldatix-example");
        string sender = Path.Combine(dir, "sender", "scene.txt"), receiver = Path.Combine(dir, "receiver", "scene.txt");
        Weldatix.IO.Directory.CreateRecursiv(Path.GetDirectoryName(sender));
        Weldatix.IO.Directory.CreateRecursiv(Path.GetDirectoryName(receiver));
        File.WriteAllText(sender, "layer 1\nlayer 2\n");
        FileSync.Copy(sender, receiver);

        XDelta.Version = XDeltaVersion.V_3;
        FileVersionManager.BackupVersion(sender);
        FileStream stream = FileSync.Open(sender, FileMode.Append, FileAccess.Write, FileShare.Read);
        byte[] line = Encoding.UTF8.GetBytes("layer 3\n");
        stream.Write(line, 0, line.Length);
        FileSync.Close(sender, stream);
        FileVersionManager.ComputeVersionDelta(sender);
        string delta = sender + XDelta.DeltaFileExtension;
        Console.WriteLine("delta {0}: {1} bytes", delta, new FileInfo(delta).Length);

        FileVersionManager.BackupVersion(receiver);
        FileVersionManager.PatchFile(receiver, delta);
        Console.WriteLine("sender   {0}\nreceiver {1}", FileHash.Singleton.GetFileHash(sender), FileHash.Singleton.GetFileHash(receiver));

        FileVersionManager.ClearVersion(sender, true);
        FileVersionManager.ClearVersion(receiver, true);
    }
}
