using System;
using Weldatix.Open3D.Storage;

namespace Weldatix.Examples.Storage
{
    // Converts a 3D file from one format to another through StorageManager, as Ifc2o3d and the
    // exporters do: the reader and the writer are chosen by the file extensions.
    //   StorageExample.exe cube.obj cube.o3d
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: StorageExample <input> <output>");
                foreach (ObjectFormat f in StorageManager.Singleton.InputFilters)
                    Console.WriteLine("  reads  " + string.Join(" ", f.Formats));
                foreach (ObjectFormat f in StorageManager.Singleton.OutputFilters)
                    Console.WriteLine("  writes " + string.Join(" ", f.Formats));
                return 1;
            }
            ObjectMesh mesh = StorageManager.Singleton.Open(args[0], new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
            StorageManager.Singleton.Save(mesh, args[1]);
            foreach (ObjectLayer layer in mesh.Layers)
                Console.WriteLine(layer.Name + ": " + layer.NumVertices + " vertices, " + layer.NumFaces + " triangles");
            Console.WriteLine(args[0] + " -> " + args[1]);
            return 0;
        }
    }
}
