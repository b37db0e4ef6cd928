using System;
using System.IO;
using Weldatix.Open3D.Storage;
using Weldatix.Open3D.Storage.FBX_DXF_DAE;
using Xunit;

namespace Weldatix.Tests.StorageNative
{
    public class StorageNativeTests
    {
        // Small models, each a unit square (a quad, or two triangles) named Floor where the format keeps names.
        const string Stl = "solid Floor\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 1 1 0\nendloop\nendfacet\n" +
            "facet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 1 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid Floor\n";
        const string Ply = "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n" +
            "element face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n1 0 0\n1 1 0\n0 1 0\n4 0 1 2 3\n";
        const string Dae = "<?xml version=\"1.0\"?><COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">" +
            "<library_geometries><geometry id=\"Floor\" name=\"Floor\"><mesh><source id=\"p\"><float_array id=\"pa\" count=\"12\">0 0 0 1 0 0 1 1 0 0 1 0</float_array>" +
            "<technique_common><accessor source=\"#pa\" count=\"4\" stride=\"3\"><param name=\"X\" type=\"float\"/><param name=\"Y\" type=\"float\"/><param name=\"Z\" type=\"float\"/></accessor></technique_common></source>" +
            "<vertices id=\"v\"><input semantic=\"POSITION\" source=\"#p\"/></vertices><polylist count=\"1\"><input semantic=\"VERTEX\" source=\"#v\" offset=\"0\"/><vcount>4</vcount><p>0 1 2 3</p></polylist></mesh></geometry></library_geometries>" +
            "<library_visual_scenes><visual_scene id=\"s\"><node id=\"n\" name=\"Floor\"><instance_geometry url=\"#Floor\"/></node></visual_scene></library_visual_scenes><scene><instance_visual_scene url=\"#s\"/></scene></COLLADA>";
        const string Fbx = "; FBX 7.4.0 project file\nFBXHeaderExtension:  {\n FBXHeaderVersion: 1003\n FBXVersion: 7400\n}\n" +
            "Objects:  {\n Geometry: 100, \"Geometry::Quad\", \"Mesh\" {\n  Vertices: *12 {\n   a: 0,0,0,1,0,0,1,1,0,0,1,0\n  }\n" +
            "  PolygonVertexIndex: *4 {\n   a: 0,1,2,-4\n  }\n }\n Model: 200, \"Model::Floor\", \"Mesh\" {\n  Version: 232\n }\n" +
            "}\nConnections:  {\n C: \"OO\",100,200\n C: \"OO\",200,0\n}\n";

        // A 6 by 4 face at height z on a DXF layer of its own (libassimp makes a node of each layer).
        static string DxfFace(string layer, string z) => "0\n3DFACE\n8\n" + layer + "\n10\n0\n20\n0\n30\n" + z +
            "\n11\n6\n21\n0\n31\n" + z + "\n12\n6\n22\n4\n32\n" + z + "\n13\n0\n23\n4\n33\n" + z + "\n";

        static string Write(string ext, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "wx-native-" + Guid.NewGuid().ToString("N") + ext);
            File.WriteAllText(path, text);
            return path;
        }

        static ReadOptions Options() => new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure);

        [Theory]
        [InlineData(".stl", Stl)]
        [InlineData(".ply", Ply)]
        [InlineData(".dae", Dae)]
        [InlineData(".fbx", Fbx)]
        public void StorageManagerOpensIntoLayers(string ext, string text)
        {
            ObjectMesh mesh = StorageManager.Singleton.Open(Write(ext, text), Options(), 0);
            Assert.Equal(1, mesh.Layers.Count);
            Assert.Equal(4, mesh.Layers[0].NumVertices);
            Assert.Equal(2, mesh.Layers[0].NumFaces);
            if (ext != ".ply")
                Assert.StartsWith("Floor", mesh.Layers[0].Name);
        }

        [Fact]
        public void DxfSlabKeepsItsCoordinates()
        {
            string dxf = "0\nSECTION\n2\nENTITIES\n" + DxfFace("Bottom", "0") + DxfFace("Top", "1") + "0\nENDSEC\n0\nEOF\n";
            ObjectMesh mesh = StorageManager.Singleton.Open(Write(".dxf", dxf), Options(), 0);
            ObjectLayer top = mesh.Layers[mesh.Layers.IndexOf("Top")];
            Assert.Equal(new[] { 0f, 0f, 1f, 6f, 4f, 1f }, new[] { top.MinX, top.MinY, top.MinZ, top.MaxX, top.MaxY, top.MaxZ });
        }

        [Fact]
        public void DxfOnOneLayerReadsAsThatLayer()
        {
            // libassimp puts the mesh of a one-layer DXF on its root; the scene reader and FBX_convert both see layer Slab.
            string path = Write(".dxf", "0\nSECTION\n2\nENTITIES\n" + DxfFace("Slab", "3") + "0\nENDSEC\n0\nEOF\n");
            ObjectMesh direct = StorageManager.Singleton.Open(path, Options(), 0);
            ObjectMesh converted = new FBXReader().Load(path, new ObjectFormat("DXF", ".dxf"), Options(), null, true);
            foreach (ObjectMesh mesh in new[] { direct, converted })
            {
                Assert.Equal(1, mesh.Layers.Count);
                Assert.Equal("Slab", mesh.Layers[0].Name);
                Assert.Equal(2, mesh.Layers[0].NumFaces);
            }
            Assert.Equal(new[] { 3f, 3f }, new[] { direct.Layers[0].MinZ, direct.Layers[0].MaxZ });
        }

        [Fact]
        public void FbxConvertPathGivesTheSameLayers()
        {
            string path = Write(".fbx", Fbx);
            ObjectMesh direct = StorageManager.Singleton.Open(path, Options(), 0);
            ObjectMesh converted = new FBXReader().Load(path, new ObjectFormat("FBX", ".fbx"), Options(), null, true);
            Assert.Equal(direct.Layers.Count, converted.Layers.Count);
            Assert.Equal(direct.Layers[0].Name, converted.Layers[0].Name);
            Assert.Equal(direct.Layers[0].NumVertices, converted.Layers[0].NumVertices);
            Assert.Equal(direct.Layers[0].NumFaces, converted.Layers[0].NumFaces);
            Assert.Equal(direct.Layers[0].Material.Name, converted.Layers[0].Material.Name);
        }

        [Fact]
        public void FbxInAnAccentedFolderOpens()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wx-native-città-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "floor.fbx");
            File.WriteAllText(path, Fbx);
            ObjectMesh direct = StorageManager.Singleton.Open(path, Options(), 0);
            ObjectMesh converted = new FBXReader().Load(path, new ObjectFormat("FBX", ".fbx"), Options(), null, true);
            Assert.Equal(2, direct.Layers[0].NumFaces);
            Assert.Equal(2, converted.Layers[0].NumFaces);
        }

        [Fact]
        public void UnreadableFileFallsBackToTheFbxConverterAndFails()
        {
            var e = Assert.ThrowsAny<Exception>(() => StorageManager.Singleton.Open(Write(".stl", "not a model"), Options(), 0));
            Assert.Contains("FBX library", e.ToString());
        }
    }
}
