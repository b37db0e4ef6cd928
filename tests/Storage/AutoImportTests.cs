using System.IO;
using Weldatix.Open3D.Storage;
using Xunit;

namespace Weldatix.Tests.Storage
{
    public class AutoImportTests
    {
        // As the 3ds Max exporter does: Init, Export*, save the mesh to O3dPath, Save, Dispose.
        static SynolinAutoImport Export(string synolin, string file, bool geometry)
        {
            SynolinAutoImport.Init(synolin, "MAX");
            if (geometry)
                SynolinAutoImport.Singleton.ExportGeometry(file);
            else
                SynolinAutoImport.Singleton.ExportObject(file);
            SynolinAutoImport ai = SynolinAutoImport.Singleton;
            StorageManager.Singleton.Save(StorageTestData.TwoSquares(), ai.O3dPath);
            ai.Save();
            ai.Dispose();
            return ai;
        }

        [Fact]
        public void ExportGeometryAndObjectGiveNumberedFoldersWithFileMapAndInfo()
        {
            string synolin = StorageTestData.NewDir();
            string geo = Path.Combine(synolin, "AutoImport", "MAX", "Geometry");

            SynolinAutoImport first = Export(synolin, "/work/house.max", true);
            SynolinAutoImport second = Export(synolin, "/work/shed.max", true);
            SynolinAutoImport again = Export(synolin, "/work/house.max", true);
            SynolinAutoImport obj = Export(synolin, "/work/chair.max", false);

            Assert.Equal(Path.Combine(geo, "1", "house.o3d"), first.O3dPath);
            Assert.True(first.IsNew);
            Assert.Equal(Path.Combine(geo, "2", "shed.o3d"), second.O3dPath);
            Assert.False(again.IsNew);
            Assert.Equal(first.O3dPath, again.O3dPath);
            Assert.Equal(Path.Combine(synolin, "AutoImport", "MAX", "Object", "1", "chair.o3d"), obj.O3dPath);
            Assert.Equal(2, StorageTestData.Open(again.O3dPath).Layers.Count);
            Assert.Equal(new[] { "/work/shed.max", "2" }, File.ReadAllLines(Path.Combine(geo, "2", "geometryInfo.txt")));
            Assert.Equal(new[] { "/work/house.max", "1", "/work/shed.max", "2", "/work/house.max", "1" }, File.ReadAllLines(Path.Combine(geo, "fileMap.txt")));
            Assert.Throws<System.Exception>(() => SynolinAutoImport.Singleton);
        }

        [Fact]
        public void BrokenFileMapIsRebuiltFromTheGeometryInfoFiles()
        {
            string synolin = StorageTestData.NewDir();
            Export(synolin, "/work/house.max", true);
            Export(synolin, "/work/shed.max", true);
            string map = Path.Combine(synolin, "AutoImport", "MAX", "Geometry", "fileMap.txt");
            File.WriteAllText(map, "/work/house.max\nnot a number\n");
            string error = null;

            SynolinAutoImport ai = new SynolinAutoImport(synolin, "MAX");
            ai.OnError += delegate (string message) { error = message; };
            ai.ExportGeometry("/work/shed.max");

            Assert.Equal("Broken fileMap file. It will be recreated", error);
            Assert.False(ai.IsNew);
            Assert.EndsWith(Path.Combine("2", "shed.o3d"), ai.O3dPath);
            Assert.Equal(4, File.ReadAllLines(map).Length);
        }
    }
}
