using System;
using System.IO;
using System.Linq;
using Autodesk.Max;
using Autodesk.Max.Wrappers;
using UiViewModels;
using Weldatix.Open3D.Storage;
using Weldatix.Plugin.MAX.Core;
using Xunit;

namespace Weldatix.Tests.Max
{
    [CollectionDefinition("Max", DisableParallelization = true)]
    public class MaxCollection { }

    /// <summary>
    /// The 3ds Max exporter on the stand-in host: a scene of Walls and Chimney (material Brick) and Roof (Tiles),
    /// in centimetres, and a room of Table (mapped) with its child Leg (unmapped), both of material Oak, and Lamp
    /// (Steel). The user's settings live under a user folder of the tests' own (XDG_CONFIG_HOME is set only while
    /// the exporter reads or writes its ini file).
    /// </summary>
    [Collection("Max")]
    public class MaxExportTests
    {
        static readonly string dir = Path.Combine(Path.GetTempPath(), "wx-max-tests");
        static readonly string user = Path.Combine(dir, "user");

        static MaxExportTests()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            string ini = Path.Combine(Environment.OSVersion.Version.Major >= 6 ? user : Path.Combine(user, "AppData"), "Autodesk");
            Directory.CreateDirectory(ini);
            File.WriteAllLines(Path.Combine(ini, "Synolin_3dsmax.ini"), new[] { "", "LayerByNode=0", "UV=0" });
        }

        static T AsUser<T>(Func<T> f)
        {
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(user, "AppData", "Roaming"));
            try { return f(); }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old); }
        }

        static Global House()
        {
            Global max = new Global { MasterScale = 0.01 };
            GlobalInterface.Instance = max;
            max.Core.CurFileName = Path.Combine(dir, "House.max");
            StdMat brick = new StdMat("Brick");
            AddBox(max.Core.Root, "Walls", brick, 0);
            AddBox(max.Core.Root, "Chimney", brick, 300);
            AddBox(max.Core.Root, "Roof", new StdMat("Tiles"), 0);
            return max;
        }

        static void Room()
        {
            Global max = new Global { MasterScale = 0.01 };
            GlobalInterface.Instance = max;
            max.Core.CurFileName = Path.Combine(dir, "Room.max");
            StdMat oak = new StdMat("Oak") { Diffuse = new Point3(0.6f, 0.4f, 0.2f) };
            AddBox(AddBox(max.Core.Root, "Table", oak, 0, true), "Leg", oak, 0);
            AddBox(max.Core.Root, "Lamp", new StdMat("Steel"), 300);
        }

        static Node AddBox(Node parent, string name, StdMat mtl, float x, bool mapped = false)
        {
            Mesh m = new Mesh();
            for (int i = 0; i < 8; i++)
                m.Verts.Add(new Point3((i & 1) * 100, (i >> 1 & 1) * 100, (i >> 2) * 100));
            uint[] quads = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
            for (int i = 0; i < quads.Length; i += 4)
            {
                m.Faces.Add(new Face(quads[i], quads[i + 1], quads[i + 2]));
                m.Faces.Add(new Face(quads[i], quads[i + 2], quads[i + 3]));
            }
            for (int i = 0; mapped && i < m.NumFaces; i++)
            {
                m.TVerts.Add(new Point3(i % 2, 0, 0));
                m.TvFace.Add(new TVFace((uint)i, (uint)i, (uint)i));
            }
            Node node = parent.AddChild(new Node(name) { ObjectRef = new TriObject(m), Mtl = mtl });
            node.TM = Matrix3.Translation(x, 0, 0);
            return node;
        }

        static string SynolinFolder(string name, bool layerByNode)
        {
            string synolin = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.Combine(synolin, "tmp"));
            File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");
            Exporter exporter = AsUser(() => Exporter.Instance);
            exporter.SynolinPath = synolin;
            exporter.LayerByNode = layerByNode;
            return synolin;
        }

        static ObjectMesh Read(string path)
        {
            return StorageManager.Singleton.Open(path, new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
        }

        [Fact]
        public void ExportScene_WritesOneLayerPerNode()
        {
            House();
            string synolin = SynolinFolder("scene", true);

            new SynolinExportSceneAction().Execute(null);

            ObjectMesh mesh = Read(Path.Combine(synolin, "tmp", "House.o3d"));
            Assert.Equal(new[] { "Walls", "Chimney", "Roof" }, mesh.Layers.Cast<ObjectLayer>().Select(l => l.Name));
            Assert.Equal(12, mesh.Layers[1].NumFaces);
            // World positions in metres: the chimney's box starts 300 cm along x.
            mesh.Layers[1].BuildBound();
            Assert.Equal(3f, mesh.Layers[1].MinX, 3);
            Assert.Equal(4f, mesh.Layers[1].MaxX, 3);
            Assert.Equal(3, Read(Path.Combine(synolin, "AutoImport", "MAX", "Geometry", "1", "House.o3d")).Layers.Count);
        }

        [Fact]
        public void ExportObject_WritesTheSelectedNodes_OneLayerPerMaterial()
        {
            Global max = House();
            foreach (string name in new[] { "Walls", "Chimney" })
                ((Node)Enumerable.Range(0, 3).Select(i => max.Core.Root.GetChildNode(i)).First(n => n.Name == name)).Selected = true;
            string synolin = SynolinFolder("object", false);

            new SynolinExportObjectAction().Execute(null);

            ObjectMesh mesh = Read(Path.Combine(synolin, "AutoImport", "MAX", "Object", "1", "House.o3d"));
            Assert.Equal("Brick", Assert.Single(mesh.Layers.Cast<ObjectLayer>()).Name);
            Assert.Equal(24, mesh.Layers[0].NumFaces);
            Assert.Equal(16, mesh.Layers[0].NumVertices);
            Assert.True(File.Exists(Path.Combine(synolin, "tmp", "House.o3d")));
        }

        [Fact]
        public void ExportScene_ByNode_BothNodesOfASharedMaterialCarryItsColours()
        {
            Room();
            string synolin = SynolinFolder("shared", true);

            new SynolinExportSceneAction().Execute(null);

            ObjectMesh mesh = Read(Path.Combine(synolin, "tmp", "Room.o3d"));
            Assert.Equal(new[] { "Table", "Leg", "Lamp" }, mesh.Layers.Cast<ObjectLayer>().Select(l => l.Name));
            Assert.All(mesh.Layers.Cast<ObjectLayer>().Take(2), l => Assert.Equal(new RGBColor(0.6f, 0.4f, 0.2f), l.Material.DiffuseColor));
        }

        [Fact]
        public void ExportScene_ByMaterial_JoinsAMappedAndAnUnmappedNode()
        {
            Room();
            string synolin = SynolinFolder("joined", false);

            new SynolinExportSceneAction().Execute(null);

            ObjectMesh mesh = Read(Path.Combine(synolin, "tmp", "Room.o3d"));
            Assert.Equal(new[] { "Oak", "Steel" }, mesh.Layers.Cast<ObjectLayer>().Select(l => l.Name));
            Assert.Equal(24, mesh.Layers[0].NumFaces);
        }

        [Fact]
        public void ExportScene_MapsAMeshWithFewerTextureThanPositionVertices()
        {
            Global max = new Global { MasterScale = 0.01 };
            GlobalInterface.Instance = max;
            max.Core.CurFileName = Path.Combine(dir, "Sign.max");
            Mesh m = (Mesh)((TriObject)AddBox(max.Core.Root, "Sign", new StdMat("Paint"), 0).ObjectRef).Mesh_;
            for (int i = 0; i < 3; i++)
                m.TVerts.Add(new Point3(0.5f, 0, 0));
            for (int i = 0; i < m.NumFaces; i++)
                m.TvFace.Add(new TVFace(0, 1, 2));
            string synolin = SynolinFolder("sign", true);
            AsUser(() => Exporter.Instance).UVMode = UVMode.Original;

            new SynolinExportSceneAction().Execute(null);

            float[] uv = Read(Path.Combine(synolin, "tmp", "Sign.o3d")).Layers[0].Textures;
            Assert.Equal(72, uv.Length);
            Assert.All(uv.Where((v, i) => i % 2 == 0), u => Assert.Equal(0.5f, u));
        }

        [Fact]
        public void IniFile_IsSavedAndReadBack()
        {
            GlobalInterface.Instance = new Global();
            Exporter exporter = AsUser(() => Exporter.Instance);
            exporter.SynolinPath = Path.Combine(dir, "saved");
            exporter.LayerByNode = true;
            exporter.UVMode = UVMode.Inverted;
            AsUser(() => { exporter.Save(); return 0; });

            Exporter read = AsUser(() => (Exporter)Activator.CreateInstance(typeof(Exporter), true));

            Assert.Equal(Path.Combine(dir, "saved"), read.SynolinPath);
            Assert.True(read.LayerByNode);
            Assert.Equal(UVMode.Inverted, read.UVMode);
        }

        class PanelAction : IActionItem
        {
            public int Runs;
            public void Execute() { Runs++; }
        }

        [Fact]
        public void WithoutSynolinFolder_TheActionsOpenThePanel()
        {
            Global max = House();
            AsUser(() => Exporter.Instance).SynolinPath = "";
            // The "Synolin UI" panel is WPF, which Mono cannot load: a stand-in action takes its place in the table.
            PanelAction panel = new PanelAction();
            ActionManagerUtils.AddAction(Constants.actionUI, panel);

            new SynolinExportSceneAction().Execute(null);
            new SynolinExportObjectAction().Execute(null);

            Assert.Equal(2, panel.Runs);
            Assert.DoesNotContain(max.Core.Prompts, p => p.Contains("Found node"));
        }
    }
}
