using System;
using System.Globalization;
using Weldatix.Open3D.MeshVCG;
using Weldatix.Open3D.Storage;

namespace Weldatix.Examples.MeshVCG
{
    // Reduces a 3D file with MeshLodService (through MeshVCG's MeshLODBuilder) to a fraction of its
    // triangles, saves the result and counts the Poisson-disk samples that PoissonMeshSampler puts
    // on it, with a disk radius of 1/20 of its bounding box diagonal.
    //   MeshVCGExample.exe model.obj 0.25 model_lod.obj
    class Program
    {
        static int Main(string[] args)
        {
            float fraction;
            if (args.Length != 3 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
            {
                Console.WriteLine("usage: MeshVCGExample <input> <fraction, e.g. 0.25> <output>");
                return 1;
            }
            ObjectMesh mesh = StorageManager.Singleton.Open(args[0], new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
            int before = mesh.NumFaces;
            LOD_Setup setup = new LOD_Setup();
            setup.SetDefaultParams();
            ObjectMesh lod = MeshLodService.DecimateMesh(mesh, setup, (int)(before * fraction));
            if (lod == null)
            {
                Console.WriteLine("reduction failed");
                return 1;
            }
            StorageManager.Singleton.Save(lod, args[2]);
            Console.WriteLine("faces: " + before + " -> " + lod.NumFaces + " (" + args[2] + ")");

            ObjectLayer layer = lod.Layers[0];
            layer.BuildBound();
            float dx = layer.MaxX - layer.MinX, dy = layer.MaxY - layer.MinY, dz = layer.MaxZ - layer.MinZ;
            float radius = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz) / 20;
            Mesh sampled = new Mesh();
            sampled.ConcatGeometry(layer.Vertices, new float[layer.Vertices.Length], layer.Faces);
            MeshSamplerDartList darts = new MeshSamplerDartList();
            new PoissonMeshSampler(sampled).SamplePoissonDisk(new Poison_setup(radius, 0), ref darts, 100000);
            Console.WriteLine("Poisson-disk samples (radius " + radius.ToString("0.###", CultureInfo.InvariantCulture) + "): " + darts.rays.Length);
            return 0;
        }
    }
}
