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
            Assert.Null(back.Layers[0].Normals);
            Assert.Equal(1, r.TextureBuilder.Count);
            Assert.Equal(new Vector3(1, 2, 3), r.TextureBuilder.IndexToOperation[1].Origin);
            Assert.Null(r.TextureBuilder.IndexToOperation[0]);
            Assert.Equal(new float[] { 0.5f, 0.5f, 2 }, r.ScatteringDarts.Vertices);
            Assert.Equal(new[] { 7 }, r.ScatteringDarts.SetIndices);
            Assert.Equal(2f, r.MaxZ);
        }
    }
}
