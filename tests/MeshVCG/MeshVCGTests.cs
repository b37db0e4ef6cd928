using System;
using System.Linq;
using Weldatix.Open3D.MeshVCG;
using Xunit;

namespace Weldatix.Tests.MeshVCG
{
    public class MeshVCGTests
    {
        // An n x n grid of quads on z = 0 (bumpy when wave is set), two triangles per quad.
        internal static void Grid(int n, float size, bool wave, out float[] v, out int[] f)
        {
            v = new float[(n + 1) * (n + 1) * 3];
            f = new int[n * n * 6];
            for (int y = 0, i = 0; y <= n; y++)
                for (int x = 0; x <= n; x++, i += 3)
                {
                    v[i] = x * size / n; v[i + 1] = y * size / n;
                    v[i + 2] = wave ? (float)(Math.Sin(x * 0.7) * Math.Cos(y * 0.9)) : 0;
                }
            for (int y = 0, i = 0; y < n; y++)
                for (int x = 0; x < n; x++, i += 6)
                {
                    int a = y * (n + 1) + x, b = a + 1, c = a + n + 1, d = c + 1;
                    new[] { a, b, d, a, d, c }.CopyTo(f, i);
                }
        }

        static float Dist(float[] p, int i, int j) =>
            (float)Math.Sqrt(Enumerable.Range(0, 3).Sum(k => (p[i * 3 + k] - p[j * 3 + k]) * (p[i * 3 + k] - p[j * 3 + k])));

        [Fact]
        public void BuildLODReducesTowardsPercent()
        {
            Grid(20, 10, true, out float[] v, out int[] f);
            var mesh = new Mesh(MeshType.MeshType_DecimatorV);
            mesh.ConcatGeometry(v, null, f);
            var setup = new LOD_Setup();
            setup.SetDefaultParams();
            setup.PercentSize = 0.25f;
            Assert.Equal(0, MeshLODBuilder.BuildLOD(mesh, setup));
            float[] n = new float[v.Length];
            mesh.LoadRealSize(ref v, ref n, ref f);
            Assert.InRange(f.Length / 3, 100, 200);
            Assert.True(f.All(i => i >= 0 && i < v.Length / 3));
        }

        [Fact]
        public void PoissonDartsDoNotOverlap()
        {
            Grid(1, 10, false, out float[] v, out int[] f);
            var mesh = new Mesh();
            mesh.ConcatGeometry(v, new float[v.Length], f);
            var dl = new MeshSamplerDartList();
            Assert.True(new PoissonMeshSampler(mesh).SamplePoissonDisk(new Poison_setup(0.5f, 0), ref dl, 1000));
            int count = dl.vertices.Length / 3;
            Assert.InRange(count, 30, 200);
            for (int i = 0; i < count; i++)
                for (int j = i + 1; j < count; j++)
                    Assert.True(Dist(dl.vertices, i, j) >= 0.5f);
        }

        [Fact]
        public void RaySetMapsIslandAndOtherClassesBack()
        {
            Grid(1, 10, false, out float[] v, out int[] f);
            var mesh = new Mesh();
            mesh.ConcatGeometry(v, new float[v.Length], f);
            var setup = new Poison_setup(0.5f, 0) { mode = Poison_Mode.RaySet };
            setup.AddRay(0.3f, 0.4f, false, 1);
            setup.AddRay(1f, 1f, true, 1);
            var dl = new MeshSamplerDartList();
            new PoissonMeshSampler(mesh).SamplePoissonDisk(setup, ref dl, 1000);
            for (int i = 0; i < dl.rays.Length; i++)
                Assert.InRange(dl.rays[i], dl.setIndices[i] == 1 ? 1f : 0.3f, dl.setIndices[i] == 1 ? 1f : 0.4f);
            Assert.Contains(0, dl.setIndices);
            Assert.Contains(1, dl.setIndices);
        }

        [Fact]
        public void RaySetLeavesTheCallersClassesForTheNextRun()
        {
            Grid(1, 10, false, out float[] v, out int[] f);
            var mesh = new Mesh();
            mesh.ConcatGeometry(v, new float[v.Length], f);
            var setup = new Poison_setup(0.5f, 0) { mode = Poison_Mode.RaySet };
            setup.AddRay(1f, 1f, true, 1);
            setup.AddRay(0.3f, 0.4f, false, 1);
            var dl = new MeshSamplerDartList();
            new PoissonMeshSampler(mesh).SamplePoissonDisk(setup, ref dl, 1000);
            Assert.Equal(new[] { 1f, 0.3f }, setup.min_radiusList.Take(2));
            Assert.Equal(new[] { 1, 0 }, setup.isIslandList.Take(2));
        }

        [Fact]
        public void PointsMeshAndReduce()
        {
            Grid(4, 4, false, out float[] pts, out int[] unused);
            new PointSampler().BuildMesh(pts, out float[] v, out float[] n, out int[] f);
            float area = 0;
            for (int i = 0; i < f.Length; i += 3)
            {
                float ax = v[f[i + 1] * 3] - v[f[i] * 3], ay = v[f[i + 1] * 3 + 1] - v[f[i] * 3 + 1];
                float bx = v[f[i + 2] * 3] - v[f[i] * 3], by = v[f[i + 2] * 3 + 1] - v[f[i] * 3 + 1];
                area += (ax * by - ay * bx) / 2;
            }
            Assert.Equal(16f, area, 3);
            Assert.All(Enumerable.Range(0, 25), i => Assert.Equal(1f, n[i * 3 + 2], 3));

            float[] twice = pts.Concat(pts.Select(c => c + 0.01f)).ToArray();
            new PointSampler().SimplifyPoints(ref twice);
            Assert.Equal(pts, twice);
        }
    }
}
