using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Storage;
using Weldatix.Open3D.Storage.O3D;
using Weldatix.Open3D.Storage.Wavefront;
using Xunit;

namespace Weldatix.Tests.Storage
{
    public class ToolsTests
    {
        // Compares expected with actual from offset on; without an offset, the whole array.
        static void Near(float[] expected, float[] actual, int offset = -1)
        {
            if (offset < 0)
                Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[System.Math.Max(offset, 0) + i], 4);
        }

        [Fact]
        public void TxtMapperProjectsBoxUVsOnTheDominantPlaneWithTheFaceRotation()
        {
            ObjectLayer floor = StorageTestData.Square("Floor", 0, 1, 1, 1);
            floor.TextureBuilder = new TxtMapperStorage(floor.NumFaces);
            floor.TextureBuilder.Set(1, Quaternion.FromAngleAxis((float)Math.PI / 2, new Vector3(0, 0, 1)), Vector3.Zero);

            TxtMapper.ProjectCubic(floor, new Vector3(2, 2, 2));
            float[] lw = TxtMapper.ProjectLW(floor, new Vector3(2, 2, 2));

            Near(new float[] { 0, 0, 0.5f, 0, 0.5f, -0.5f, 0, 0, -0.5f, -0.5f, -0.5f, 0 }, floor.Textures);
            Near(new float[] { 0, 0, 0, 0.5f, -0.5f, 0.5f }, lw, 0);
        }

        [Fact]
        public void IndexRangeListCountsAnIndexAddedTwiceOnce()
        {
            IndexRangeList list = new IndexRangeList();
            list.Add(3);
            list.Add(4);
            list.Add(3);

            Assert.Equal("(2) [3-4] ", list.ToString());
        }

        [Fact]
        public void OperationIndexRangeListSkipsAnEmptyRange()
        {
            OperationIndexRangeList op = new OperationIndexRangeList(Quaternion.Identity, Vector3.Zero);
            op.Add(0, 1);
            op.Add(5, 4);
            op.Add(3, 3);

            Assert.Equal(new[] { 0, 1, 3 }, op.Cast<int>().Take(4));
        }

        [Fact]
        public void BlockTxtBuilderGivesNoUVsToANurbsOperationAfterAUVOne()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Two triangles, texture size 1: a 'U' operation with its UVs on triangle 0, then an
            // 'N' operation without UVs on triangle 1, both with no splines.
            w.Write(2); w.Write(1f); w.Write(1f); w.Write(1f); w.Write(2);
            w.Write('U'); w.Write((short)0); w.Write((short)0); w.Write(6);
            for (int i = 0; i < 6; i++) w.Write(0.5f);
            w.Write(1); w.Write(0); w.Write(0);
            w.Write('N'); w.Write((short)0); w.Write((short)0);
            w.Write(1); w.Write(1); w.Write(1);
            ms.Position = 0;
            BlockTxtBuilder block = new BlockTxtBuilder(4);

            block.OnRead(new BinaryReader(ms), true);

            Assert.NotNull(block.TxtMapperStorage.IndexToOperation[0].UVNurbs);
            Assert.Null(block.TxtMapperStorage.IndexToOperation[1].UVNurbs);
        }

        [Fact]
        public void GeomUtilsAndNormalSmootherComputeFlatAndSmoothNormals()
        {
            // Two faces folded at 90 degrees along the edge 0-2.
            float[] v = { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            int[] f = { 0, 1, 2, 0, 2, 3 };
            float s = (float)Math.Sqrt(0.5);

            float[] faceNormals = GeomUtils.ComputeFaceNormals(v, f, false);
            Near(new float[] { 0, 0, 1, 1, 0, 0 }, faceNormals);
            Near(new float[] { 0, 0, -1, -1, 0, 0 }, GeomUtils.ComputeFaceNormals(v, f, true));
            Near(new float[] { s, 0, s, 0, 0, 1, s, 0, s, 1, 0, 0 }, GeomUtils.ComputeVertexNormals(v, f, false));

            float[] n = null; int[] nf = null;
            NormalSmoother.ComputeSmoothVertexNormals(v, faceNormals, f, ref n, ref nf, 30);
            Near(new float[] { 0, 0, 1 }, n, nf[0] * 3);
            Near(new float[] { 1, 0, 0 }, n, nf[3] * 3);
            NormalSmoother.ComputeSmoothVertexNormals(v, faceNormals, f, ref n, ref nf, 120);
            Near(new float[] { s, 0, s }, n, nf[0] * 3);
            Near(new float[] { s, 0, s }, n, nf[3] * 3);
            Near(new float[] { 0, 0, 1 }, n, nf[1] * 3);
        }

        [Fact]
        public void LWSceneReadsCameraKeyFrames()
        {
            string path = Path.Combine(StorageTestData.NewDir(), "cam.lws");
            List<string> lines = new List<string> { "FramesPerSecond 30", "ZoomFactor 2.5", "CameraMotion", "NumChannels 6" };
            for (int c = 0; c < 6; c++)
                lines.AddRange(new[] { "Channel " + c, "{ Envelope", "  2", "  Key " + (c + 1) + " 0 0", "  Key " + (10 + c) + " 0.5 0", "  Behaviors 1 1", "}" });
            File.WriteAllLines(path, lines);
            LWScene scene = new LWScene();

            Assert.Null(scene.Load(path));
            Assert.Equal(new[] { 0, 15 }, scene.FrameNumberList);
            Assert.Equal(0.03f, scene.FocalLength, 5);
            LWKeyFrame k = scene.GetKeyFrame(15);
            Assert.Equal(new Vector3(10, 11, -12), k.Position);
            Assert.Equal(new Vector3(13, -14, 15), k.Orientation);
            Assert.NotNull(new LWScene().Load(path + ".missing"));
        }

        [Fact]
        public void NatronSceneRewriterReplacesInputOutputFpsAndRange()
        {
            string dir = StorageTestData.NewDir();
            File.WriteAllLines(Path.Combine(dir, "in.ntp"), new[] {
                "<Type>InputFile</Type>", "  <Value>old.png</Value>", "<Name>lastFrame</Name>", "<Value>9</Value>",
                "<Plugin_label>Write1</Plugin_label>", "<Type>OutputFile</Type>", "  <Value>old.mov</Value>",
                "<Name>fps</Name>", "<Value>24</Value>", "<Name>frameRange</Name>", "<Value>1</Value>", "<Value>9</Value>" });
            NatronSceneRewriter rw = new NatronSceneRewriter(Path.Combine(dir, "in.ntp"));
            rw.InputFramesPath = "f/###.png";
            rw.OutputVideoPath = "out.mov";
            rw.FramesCount = 100;
            rw.Fps = 30;

            rw.WriteScene(Path.Combine(dir, "out.ntp"));

            Assert.Equal(new[] {
                "<Type>InputFile</Type>", "  <Value>f/###.png</Value>", "<Name>lastFrame</Name>", "<Value>99</Value>",
                "<Plugin_label>Write1</Plugin_label>", "<Type>OutputFile</Type>", "  <Value>out.mov</Value>",
                "<Name>fps</Name>", "<Value>30</Value>", "<Name>frameRange</Name>", "<Value>0</Value>", "<Value>99</Value>" },
                File.ReadAllLines(Path.Combine(dir, "out.ntp")));
        }

        [Fact]
        public void UVMergerPacksTheMtlTexturesAndRemapsTheUVs()
        {
            string dir = StorageTestData.NewDir();
            foreach (string name in new[] { "a", "b" })
                using (Bitmap bmp = new Bitmap(name == "a" ? 8 : 4, 8))
                    bmp.Save(Path.Combine(dir, name + ".png"), ImageFormat.Png);
            File.WriteAllLines(Path.Combine(dir, "m.mtl"), new[] { "# materials", "newmtl matA", "map_Kd a.png", "newmtl matB", "map_Kd b.png" });
            MtlReader mtl = new MtlReader();
            mtl.Read(Path.Combine(dir, "m.mtl"));
            mtl.ConvertRelativeToAbsolutePath();
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (ObjMaterial m in mtl.MaterialList)
                map[m.Name] = m.TexturePath;
            ObjectLayer layer = StorageTestData.Square("B", 0, 0, 0, 1);
            layer.Material.Name = "matB";
            layer.Textures = new float[] { 0.5f, 0.5f, 1, 1, 0, -0.25f, 0, 0, 0, 0, 0, 0 };

            UVMerger merger = new UVMerger(dir, "atlas");
            merger.Merge(new List<string> { map["matA"], map["matB"] });
            List<ObjectLayer> result = merger.UpdateGeometry(new List<ObjectLayer> { layer }, map);

            using (Image atlas = Image.FromFile(Path.Combine(dir, "atlas_0.jpg")))
                Assert.Equal(new Size(12, 8), atlas.Size);
            Assert.Equal("Terrain_0", result[0].Name);
            Assert.Same(layer.Vertices, result[0].Vertices);
            Near(new float[] { 10f / 12, 0.5f, 1, 1, 8f / 12, 0.75f }, result[0].Textures, 0);
        }
    }
}
