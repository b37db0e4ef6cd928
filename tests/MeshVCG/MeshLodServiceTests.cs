using System.Linq;
using Weldatix.Open3D.MeshVCG;
using Weldatix.Open3D.Storage;
using Xunit;

namespace Weldatix.Tests.MeshVCG
{
    public class MeshLodServiceTests
    {
        static ObjectLayer Layer(string name, float shift)
        {
            MeshVCGTests.Grid(20, 10, true, out float[] v, out int[] f);
            for (int i = 0; i < v.Length; i += 3)
                v[i] += shift;
            return new ObjectLayer { Name = name, Vertices = v, Faces = f, Material = new MaterialStorage() };
        }

        [Fact]
        public void DecimateMeshMergesLayersAndTagsEachTriangleWithItsLayer()
        {
            ObjectMesh mesh = new ObjectMesh();
            mesh.Layers.Add(Layer("A", 0));
            mesh.Layers.Add(Layer("B", 20));
            LOD_Setup setup = new LOD_Setup();
            setup.SetDefaultParams();
            ObjectMesh lod = MeshLodService.DecimateMesh(mesh, setup, 200);
            ObjectLayer layer = lod.Layers[0];
            Assert.Equal(new[] { "A", "B" }, layer.FaceSublayersNames);
            Assert.InRange(layer.Faces.Length / 3, 100, 300);
            Assert.Equal(layer.Faces.Length / 3, layer.FaceSublayers.Length);
            // Layer B lies 20 units along X: every triangle tagged B has its first corner there.
            for (int t = 0; t < layer.FaceSublayers.Length; t++)
                Assert.Equal(layer.Vertices[layer.Faces[t * 3] * 3] >= 20 ? 1 : 0, layer.FaceSublayers[t]);
            Assert.Equal(new[] { 0, 1 }, layer.FaceSublayers.Distinct().OrderBy(i => i));
        }

        [Fact]
        public void DecimateMeshPerLayerKeepsOneNormalPerReducedVertex()
        {
            ObjectMesh mesh = new ObjectMesh();
            ObjectLayer layer = Layer("A", 0);
            layer.Normals = new float[layer.Vertices.Length];
            for (int i = 2; i < layer.Normals.Length; i += 3)
                layer.Normals[i] = 1;
            mesh.Layers.Add(layer);
            LOD_Setup setup = new LOD_Setup();
            setup.SetDefaultParams();
            MeshLodService.DecimateMesh(mesh, setup, MeshLodService_MeshType.MeshVN, new[] { 0.25f });
            Assert.InRange(layer.Faces.Length / 3, 100, 400);
            Assert.Equal(layer.Vertices.Length, layer.Normals.Length);
            Assert.Equal(1, layer.Normals[2]);
        }
    }
}
