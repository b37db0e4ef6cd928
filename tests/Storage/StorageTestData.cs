using System;
using System.IO;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage;

namespace Weldatix.Tests.Storage
{
    // Meshes and folders the Storage tests build.
    static class StorageTestData
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wx-storage-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A unit square (two triangles) at height z, with per-triangle UVs.
        public static ObjectLayer Square(string name, float z, float r, float g, float b)
        {
            ObjectLayer layer = new ObjectLayer();
            layer.Name = name;
            layer.Vertices = new float[] { 0, 0, z, 1, 0, z, 1, 1, z, 0, 1, z };
            layer.Faces = new int[] { 0, 1, 2, 0, 2, 3 };
            layer.Textures = new float[] { 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1 };
            layer.Material = new MaterialStorage();
            layer.Material.Name = name;
            layer.Material.DiffuseColor = new RGBColor(r, g, b);
            layer.Material.AmbientColor = new RGBColor(r / 2, g / 2, b / 2);
            layer.BuildBound();
            return layer;
        }

        public static ObjectMesh TwoSquares()
        {
            ObjectMesh mesh = new ObjectMesh();
            mesh.Layers.Add(Square("Floor", 0, 1, 0, 0));
            mesh.Layers.Add(Square("Roof", 2, 0, 0.5f, 1));
            return mesh;
        }

        // Floor, Step (one triangle) and Roof: runs of different length, which ObjReader does
        // not take for a duplicated export.
        public static ObjectMesh ThreeLayers()
        {
            ObjectMesh mesh = new ObjectMesh();
            ObjectLayer step = Square("Step", 1, 0, 1, 0);
            step.Faces = new int[] { 0, 1, 2 };
            step.Textures = new float[] { 0, 0, 0.5f, 0, 0.5f, 0.5f };
            mesh.Layers.Add(Square("Floor", 0, 1, 0, 0));
            mesh.Layers.Add(step);
            mesh.Layers.Add(Square("Roof", 2, 0, 0.5f, 1));
            return mesh;
        }

        // A plain OBJ of two groups: Floor (two triangles) and Roof (four).
        public const string TwoGroupObj = "v 0 0 0\nv 4 0 0\nv 4 4 0\nv 0 4 0\nv 2 2 3\ng Floor\nf 1 2 3\nf 1 3 4\n" +
            "g Roof\nf 1 2 5\nf 2 3 5\nf 3 4 5\nf 4 1 5\n";

        public static ObjectMesh Open(string path)
        {
            return StorageManager.Singleton.Open(path, new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
        }
    }
}
