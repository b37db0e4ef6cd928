using System.IO;
using Weldatix.Open3D.Storage;
using Xunit;

namespace Weldatix.Tests.Storage
{
    public class FormatTests
    {
        [Theory]
        [InlineData(".lwo")]
        [InlineData(".3ds")]
        [InlineData(".obj")]
        public void SaveAndOpenKeepsLayersAndGeometry(string ext)
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model" + ext);
            ObjectMesh mesh = StorageTestData.ThreeLayers();
            mesh.Layers[2].Normals = new float[] { 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1 };
            StorageManager.Singleton.Save(mesh, path);
            ObjectMesh back = StorageTestData.Open(path);
            if (ext == ".obj") // the normals turn with the vertices: the roof's up, z, is OBJ's up, y
                Assert.Contains("vn 0 1 ", File.ReadAllText(path));

            Assert.Equal(3, back.Layers.Count);
            Assert.Equal(1, back.Layers[back.Layers.IndexOf("Step")].NumFaces);
            ObjectLayer roof = back.Layers[back.Layers.IndexOf("Roof")];
            Assert.Equal(2, roof.NumFaces);
            Assert.Equal(new[] { 0f, 0f, 2f, 1f, 1f, 2f }, new[] { roof.MinX, roof.MinY, roof.MinZ, roof.MaxX, roof.MaxY, roof.MaxZ });
            Assert.Equal("Roof", roof.Material.Name);
            if (ext != ".3ds")
                Assert.Equal(StorageTestData.Square("Roof", 2, 0, 0, 0).Textures, roof.Textures);
        }

        [Fact]
        public void ObjOfTwoGroupsOpensBothGroups()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "house.obj");
            File.WriteAllText(path, StorageTestData.TwoGroupObj);
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(2, back.Layers[back.Layers.IndexOf("Floor")].NumFaces);
            Assert.Equal(4, back.Layers[back.Layers.IndexOf("Roof")].NumFaces);
        }

        [Fact]
        public void ObjFaceWithoutTextureIndexTakesTheFirstCoordinate()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "tile.obj");
            File.WriteAllText(path, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\ng Tile\nf 1/1 2/2 3/3\nf 1 3 4\n");
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(new[] { 0f, 0f, 1f, 0f, 1f, -1f, 0f, 0f, 0f, 0f, 0f, 0f }, back.Layers[0].Textures);
        }

        [Fact]
        public void LwoPatchChunkAfterTheFacesKeepsTheFaces()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.lwo");
            StorageManager.Singleton.Save(StorageTestData.ThreeLayers(), path);
            // Appended to the last layer (Roof, tag 2): a POLS of one subdivision patch and its PTAG.
            byte[] tail = { 0x50, 0x4F, 0x4C, 0x53, 0, 0, 0, 12, 0x50, 0x54, 0x43, 0x48, 0, 3, 0, 0, 0, 1, 0, 2,
                            0x50, 0x54, 0x41, 0x47, 0, 0, 0, 8, 0x53, 0x55, 0x52, 0x46, 0, 0, 0, 2 };
            byte[] file = File.ReadAllBytes(path);
            byte[] bytes = new byte[file.Length + tail.Length];
            file.CopyTo(bytes, 0);
            tail.CopyTo(bytes, file.Length);
            bytes[6] = (byte)((bytes.Length - 8) >> 8);
            bytes[7] = (byte)(bytes.Length - 8);
            File.WriteAllBytes(path, bytes);
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(2, back.Layers[back.Layers.IndexOf("Roof")].NumFaces);
        }

        [Fact]
        public void PlySaveWritesTheFirstLayerAsAsciiPly()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.ply");
            StorageManager.Singleton.Save(StorageTestData.TwoSquares(), path);
            string[] lines = File.ReadAllLines(path);

            Assert.Equal("ply", lines[0]);
            Assert.Contains("element vertex 4", lines);
            Assert.Contains("element face 2", lines);
            Assert.Equal("1 1 0", lines[11]);
            Assert.Equal("3 0 2 3", lines[14]);
            Assert.DoesNotContain("0 0 2", lines);
        }
    }
}
