using System.IO;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage;
using Weldatix.Open3D.Storage.O3D;
using Xunit;

namespace Weldatix.Tests.Storage
{
    public class O3dTests
    {
        [Fact]
        public void O3dSaveAndOpenKeepsLayersMatrixMaterialGeometryBuilderAndDarts()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.o3d");
            ObjectMesh mesh = StorageTestData.TwoSquares();
            ObjectLayer roof = mesh.Layers[1];
            Matrix4 m = Matrix4.Identity;
            m.m03 = 5;
            roof.Transform = m;
            roof.Normals = GeomUtils.ComputeVertexNormals(roof.Vertices, roof.Faces, false);
            roof.TextureBuilder = new TxtMapperStorage(roof.NumFaces);
            roof.TextureBuilder.Set(1, Quaternion.FromAngleAxis(0.5f, new Vector3(0, 0, 1)), new Vector3(1, 2, 3));
            roof.TxtFaces = (int[])roof.Faces.Clone();
            roof.ScatteringDarts = new ScatteringDarts(new float[] { 0.5f, 0.5f, 2 }, new float[] { 0, 0, 1 }, new float[] { 3 }, new int[] { 7 });

            StorageManager.Singleton.Save(mesh, path);
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(new[] { "Floor", "Roof" }, new[] { back.Layers[0].Name, back.Layers[1].Name });
            ObjectLayer r = back.Layers[1];
            Assert.Equal(5f, r.Transform.m03);
            Assert.Equal(0.5f, r.Material.DiffuseColor.green);
            Assert.Equal(0.5f, r.Material.AmbientColor.blue);
            Assert.Equal(roof.Vertices, r.Vertices);
            Assert.Equal(roof.Faces, r.Faces);
            Assert.Equal(roof.Normals, r.Normals);
            Assert.Equal(roof.Textures, r.Textures);
            Assert.Equal(roof.Faces, r.TxtFaces);
            Assert.Null(back.Layers[0].Normals);
            Assert.Equal(1, r.TextureBuilder.Count);
            Assert.Equal(new Vector3(1, 2, 3), r.TextureBuilder.IndexToOperation[1].Origin);
            Assert.Null(r.TextureBuilder.IndexToOperation[0]);
            Assert.Equal(new float[] { 0.5f, 0.5f, 2 }, r.ScatteringDarts.Vertices);
            Assert.Equal(new[] { 7 }, r.ScatteringDarts.SetIndices);
            Assert.Equal(2f, r.MaxZ);
        }
            [Fact]
        public void StarPathSavesAndOpensOneFilePerLayer()
        {
            string dir = StorageTestData.NewDir();
            ObjectMesh mesh = StorageTestData.TwoSquares();
            mesh.Layers[0].Id = 3;
            mesh.Layers[1].Id = 8;

            StorageManager.Singleton.Save(mesh, Path.Combine(dir, "part_*.o3d"));
            ObjectMesh back = StorageTestData.Open(Path.Combine(dir, "part_*.o3d"));

            Assert.True(File.Exists(Path.Combine(dir, "part_8.o3d")));
            Assert.Equal(2, back.Layers.Count);
            Assert.Equal(8, back.Layers[back.Layers.IndexOf("Roof")].Id);
        }

        [Fact]
        public void StarPathSaveNeedsLayerIds()
        {
            string dir = StorageTestData.NewDir();
            Assert.Throws<System.Exception>(() => StorageManager.Singleton.Save(StorageTestData.TwoSquares(), Path.Combine(dir, "part_*.o3d")));
        }

        [Fact]
        public void SavingOnlyModifiedLayersKeepsTheOtherLayersFiles()
        {
            string mask = Path.Combine(StorageTestData.NewDir(), "part_*.o3d");
            ObjectMesh mesh = StorageTestData.ThreeLayers();
            for (int i = 0; i < 3; i++)
                mesh.Layers[i].Id = i;
            StorageManager.Singleton.Save(mesh, mask);
            string err;

            mesh.Layers[1].Modified = true;
            StorageManager.Singleton.Save(mesh, mask, true);
            Assert.Equal(3, StorageTestData.Open(mask).Layers.Count);
            mesh.Layers[2].Modified = true;
            Assert.True(StorageManager.Singleton.SafeSave(mesh, mask, true, out err));
            Assert.Equal(3, StorageTestData.Open(mask).Layers.Count);
        }

        [Fact]
        public void SafeSaveReplacesTheFileAndReportsErrors()
        {
            string dir = StorageTestData.NewDir();
            string path = Path.Combine(dir, "model.o3d");
            File.WriteAllText(path, "old");
            string err;

            Assert.True(StorageManager.Singleton.SafeSave(StorageTestData.TwoSquares(), path, false, out err));
            Assert.Null(err);
            Assert.Equal(2, StorageTestData.Open(path).Layers.Count);
            Assert.False(StorageManager.Singleton.SafeSave(StorageTestData.TwoSquares(), Path.Combine(dir, "model.xyz"), false, out err));
            Assert.Contains("Unknow extension", err);
            Assert.Equal(new[] { path }, Directory.GetFiles(dir));
        }

        [Fact]
        public void GeometryHashFollowsTheGeometry()
        {
            string dir = StorageTestData.NewDir();
            string a = Path.Combine(dir, "a.o3d"), b = Path.Combine(dir, "b.o3d"), c = Path.Combine(dir, "c.o3d");
            ObjectMesh mesh = StorageTestData.TwoSquares();
            StorageManager.Singleton.Save(mesh, a);
            StorageManager.Singleton.Save(mesh, b);
            mesh.Layers[1].Vertices[0] = 0.25f;
            StorageManager.Singleton.Save(mesh, c);

            byte[] ha = StorageManager.Singleton.GeometryHash(a, new ReadOptions());
            Assert.Equal(20, ha.Length);
            Assert.Equal(ha, StorageManager.Singleton.GeometryHash(b, new ReadOptions()));
            Assert.NotEqual(ha, StorageManager.Singleton.GeometryHash(c, new ReadOptions()));
            Assert.Throws<System.Exception>(() => StorageManager.Singleton.GeometryHash(Path.Combine(dir, "a.lwo"), new ReadOptions()));
        }

        [Fact]
        public void MeshUpdaterReplacesOneBlockOfOneLayer()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.o3d");
            ObjectMesh mesh = StorageTestData.TwoSquares();
            mesh.Layers[1].ScatteringDarts = new ScatteringDarts(2);
            StorageManager.Singleton.Save(mesh, path);
            float[] moved = { 0, 0, 9, 1, 0, 9, 1, 1, 9, 0, 1, 9 };

            MeshUpdater.Update(path, "Roof", new BlockVertex(moved));
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(moved, back.Layers[1].Vertices);
            Assert.Equal(StorageTestData.Square("Floor", 0, 0, 0, 0).Vertices, back.Layers[0].Vertices);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, back.Layers[1].Faces);
            Assert.Equal(2, back.Layers[1].ScatteringDarts.Count);
        }

        [Fact]
        public void MeshUpdaterCopiesALayerWithAnAccentedName()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "model.o3d");
            ObjectMesh mesh = StorageTestData.TwoSquares();
            mesh.Layers[0].Name = "Piano terr\u00e0";
            StorageManager.Singleton.Save(mesh, path);
            float[] moved = { 0, 0, 9, 1, 0, 9, 1, 1, 9, 0, 1, 9 };

            MeshUpdater.Update(path, "Roof", new BlockVertex(moved));
            ObjectMesh back = StorageTestData.Open(path);

            Assert.Equal(new[] { "Piano terr\u00e0", "Roof" }, new[] { back.Layers[0].Name, back.Layers[1].Name });
            Assert.Equal(moved, back.Layers[1].Vertices);
        }

        [Fact]
        public void LayerMergedThenAddedKeepsAllItsVerticesAndFaces()
        {
            ObjectLayer layer = StorageTestData.Square("Floor", 0, 1, 0, 0);
            layer.Merge(StorageTestData.Square("Roof", 2, 0, 0.5f, 1));
            layer.Add(StorageTestData.Square("Step", 1, 0, 1, 0));

            Assert.Equal(12, layer.NumVertices);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 8, 9, 10, 8, 10, 11 }, layer.Faces);
        }

        [Fact]
        public void AddingALayerWithoutUVsGivesItsCornersZeroUVs()
        {
            ObjectLayer layer = StorageTestData.Square("Floor", 0, 1, 0, 0);
            ObjectLayer bare = StorageTestData.Square("Roof", 2, 0, 0.5f, 1);
            bare.Textures = null;
            layer.Add(bare);

            Assert.Equal(new float[] { 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, layer.Textures);
            Assert.Equal(12, layer.NumTextures);
        }

        [Fact]
        public void TransformedNormalsStayNormalToTheFace()
        {
            ObjectLayer layer = new ObjectLayer();
            layer.Vertices = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 1 };
            layer.Faces = new int[] { 0, 1, 2 };
            layer.Normals = GeomUtils.ComputeFaceNormals(layer.Vertices, layer.Faces, false);
            Matrix4 m = Matrix4.Identity;
            m.m11 = 2;
            m.m03 = 5;

            layer.TrasformVertices(m);

            // The face (5,0,0), (6,0,0), (5,2,1) has the normal (0,-1,2)/sqrt(5).
            float s = (float)System.Math.Sqrt(5);
            Assert.Equal(0, layer.Normals[0], 4);
            Assert.Equal(-1 / s, layer.Normals[1], 4);
            Assert.Equal(2 / s, layer.Normals[2], 4);
        }
    }
}
