using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Weldatix.Open3D.Storage;
using Weldatix.SynolinForRhino.RhinoToO3dExporter;
using Weldatix.SynolinForRhino.SynolinCommandPackPlugIn;
using Xunit;

namespace Weldatix.Tests.Rhino
{
    // The host is one per process and the dialogs need the thread to themselves: these run alone.
    [CollectionDefinition("Rhino", DisableParallelization = true)]
    public class RhinoCollection { }

    // Needs a display (DISPLAY, e.g. Xvfb): the plug-ins open WinForms dialogs, answered by UserAnswers.
    [Collection("Rhino")]
    public class PlugInTests
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(PlugInTests).Assembly.Location);
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wx-rhino-tests", Guid.NewGuid().ToString("N"))).FullName;
        readonly RhinoDoc doc;
        readonly Guid roof;

        // A new session without stored settings; a millimetre document with a textured 4 x 2.5 m wall
        // quad on "Walls" and a roof triangle on "Roof" (besides the empty "Default" layer).
        public PlugInTests()
        {
            RhinoApp.Exit();
            UserAnswers.Clear();
            if (Directory.Exists(Path.Combine(AppData, "McNeel", "Rhinoceros", "8.0")))
                Directory.Delete(Path.Combine(AppData, "McNeel", "Rhinoceros", "8.0"), true);
            doc = RhinoDoc.Create(null);
            doc.Path = Path.Combine(dir, "house.3dm");
            AddMesh("Walls", new float[] { 0, 0, 0, 4000, 0, 0, 4000, 0, 2500, 0, 0, 2500 });
            roof = AddMesh("Roof", new float[] { 0, 0, 2500, 4000, 0, 2500, 2000, 0, 4000 });
        }

        Guid AddMesh(string layer, float[] xyz)
        {
            Mesh m = new Mesh();
            for (int i = 0; i < xyz.Length; i += 3)
            {
                m.Vertices.Add(xyz[i], xyz[i + 1], xyz[i + 2]);
                m.TextureCoordinates.Add(xyz[i] / 4000, xyz[i + 2] / 4000);
            }
            if (xyz.Length == 12)
                m.Faces.AddFace(0, 1, 2, 3);
            else
                m.Faces.AddFace(0, 1, 2);
            return doc.Objects.AddMesh(m, new ObjectAttributes { LayerIndex = doc.Layers.Add(layer, Color.White) });
        }

        static void Load(string plugIn)
        {
            Guid id;
            Assert.Equal(LoadPlugInResult.Success, PlugIn.LoadPlugIn(Path.Combine(Bin, plugIn), out id));
        }

        static Result Run(string script)
        {
            Assert.True(RhinoApp.RunScript(script, false));
            return Command.LastCommandResult;
        }

        static ObjectMesh Read(string path)
        {
            return StorageManager.Singleton.Open(path, new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
        }

        static string[] Names(ObjectMesh mesh)
        {
            return mesh.Layers.Cast<ObjectLayer>().Select(l => l.Name).ToArray();
        }

        static void AnswerSettings(bool exportUV, bool invertNormals)
        {
            UserAnswers.Add("Synolin Settings", UserAnswers.Check(new Dictionary<string, bool> { { "checkBox1", exportUV }, { "checkBox2", invertNormals } }, "OK"));
        }

        [Theory]
        [InlineData("SynolinSceneExport", "Geometry")]
        [InlineData("SynolinObjectExport", "Object")]
        public void AutoImportCommandsWriteOneLayerPerRhinoLayerInMetres(string command, string folder)
        {
            Load("SynolinCommandPackPlugIn.dll");
            string synolin = Directory.CreateDirectory(Path.Combine(dir, "Synolin")).FullName;
            File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");
            UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));

            Assert.Equal(Result.Success, Run(command));

            string export = Path.Combine(synolin, "AutoImport", "Rhino", folder);
            ObjectMesh mesh = Read(Path.Combine(export, "1", "house.o3d"));
            Assert.Equal(new[] { "Walls", "Roof" }, Names(mesh));
            Assert.Equal(4f, mesh.Layers[0].Vertices.Max());
            Assert.Equal(2, mesh.Layers[0].NumFaces);
            Assert.Equal(4f, mesh.Layers[1].Vertices.Max());
            Assert.True(mesh.Layers[0].Textures == null || mesh.Layers[0].Textures.Length == 0);
            Assert.True(File.Exists(Path.Combine(export, "fileMap.txt")));
            Assert.Equal(synolin, SynolinExportCommandsPackPlugIn.Instance.SynolinPath);
        }

        [Fact]
        public void O3dExportWritesUVsWhenAskedAndAScriptedRunReusesTheLastPath()
        {
            Load("SynolinCommandPackPlugIn.dll");
            AnswerSettings(true, true);
            Run("SynolinSettings");
            string path = Path.Combine(dir, "house.o3d");
            UserAnswers.Add("Save As", UserAnswers.SaveAs(path));
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));

            Assert.Equal(Result.Success, Run("SynolinO3dExport"));
            ObjectMesh mesh = Read(path);
            Assert.Equal(new[] { "Walls", "Roof" }, Names(mesh));
            Assert.NotEmpty(mesh.Layers[0].Textures);

            File.Delete(path);
            doc.Objects.Select(roof);
            Assert.Equal(Result.Success, Run("-SynolinO3dExport"));
            Assert.Equal(new[] { "Roof" }, Names(Read(path)));
            Assert.Equal(new[] { "Synolin Settings", "Save As", "Warn" }, UserAnswers.Shown);
        }

        [Fact]
        public void FileExportWritesUVsInMetres()
        {
            Load("O3dFileExportPlugIn.dll");
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
            string path = Path.Combine(dir, "house.o3d");

            Assert.True(doc.Export(path));
            ObjectMesh mesh = Read(path);
            Assert.Equal(new[] { "Walls", "Roof" }, Names(mesh));
            Assert.Equal(2.5f, mesh.Layers[0].Vertices.Where((v, i) => i % 3 == 2).Max());
            Assert.NotEmpty(mesh.Layers[1].Textures);
        }

        [Fact]
        public void AnUnknownUnitSystemAsksForTheScale()
        {
            doc.ModelUnitSystem = UnitSystem.Angstroms;
            Load("O3dFileExportPlugIn.dll");
            UserAnswers.Add("Get scale", UserAnswers.Type("textBox_scale", "0.5", "OK"));
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
            string path = Path.Combine(dir, "house.o3d");

            Assert.True(doc.Export(path));
            Assert.Equal(2000f, Read(path).Layers[0].Vertices.Max());
            Assert.Equal("Get scale", UserAnswers.Shown[0]);
        }

        [Fact]
        public void TheScaleDialogKeepsTheTypedMeters()
        {
            doc.ModelUnitSystem = UnitSystem.Angstroms;
            Load("O3dFileExportPlugIn.dll");
            string typed = null;
            UserAnswers.Add("Get scale", f =>
            {
                var meters = f.Controls.Find("textBox_meters", true)[0];
                meters.Text = "7";
                typed = meters.Text;
                UserAnswers.Press("OK")(f);
            });
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));

            Assert.True(doc.Export(Path.Combine(dir, "house.o3d")));
            Assert.Equal("7", typed);
        }

        [Fact]
        public void NothingSelectedAsksSelectAllAndNoWritesNothing()
        {
            Load("O3dFileExportPlugIn.dll");
            UserAnswers.Add("Warn", UserAnswers.Press("No"));
            string path = Path.Combine(dir, "house.o3d");

            Assert.False(doc.Export(path));
            Assert.False(File.Exists(path));

            doc.Objects.Select(roof);
            Assert.True(doc.Export(path));
            Assert.Equal(new[] { "Roof" }, Names(Read(path)));
            Assert.Equal(new[] { "Warn" }, UserAnswers.Shown);
        }

        // A block instance (on "Roof") of the wall (on "Walls"), 10 m along y: expanded into its
        // objects when invertNormalsForMirroredObjects is set, meshed as one object otherwise.
        [Theory]
        [InlineData(true, "Walls")]
        [InlineData(false, "Roof")]
        public void BlockInstancesAreExpandedIntoTheirObjectsWithTheFlag(bool invertNormalsForMirroredObjects, string layer)
        {
            ObjectAttributes onRoof = new ObjectAttributes { LayerIndex = doc.Objects.First(o => o.Id == roof).Attributes.LayerIndex };
            doc.Objects.Select(doc.Objects.AddInstanceObject(new[] { doc.Objects.First() }, Transform.Translation(0, 10000, 0), onRoof));
            string path = Path.Combine(dir, "block.o3d");

            Assert.True(new WriteFile().WriteToFile(path, doc, Path.Combine(dir, "meshParams.txt"), false, invertNormalsForMirroredObjects));
            ObjectMesh mesh = Read(path);
            Assert.Equal(new[] { layer }, Names(mesh));
            Assert.Equal(10f, mesh.Layers[0].Vertices.Where((v, i) => i % 3 == 1).Min());
        }

        [Fact]
        public void SynolinSettingsStoresItsOptions()
        {
            Load("SynolinCommandPackPlugIn.dll");
            Assert.False(SynolinExportCommandsPackPlugIn.Instance.ExportUV);
            Assert.True(SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects);
            AnswerSettings(true, false);

            Assert.Equal(Result.Success, Run("SynolinSettings"));
            RhinoApp.Exit();
            Load("SynolinCommandPackPlugIn.dll");

            Assert.True(SynolinExportCommandsPackPlugIn.Instance.ExportUV);
            Assert.False(SynolinExportCommandsPackPlugIn.Instance.InvertNormalsForMirroredObjects);
        }

        [Fact]
        public void CytaTroOnLoadOpensTheToolbarFileAndShowsItsGroup()
        {
            string ui = Directory.CreateDirectory(Path.Combine(AppData, "McNeel", "Rhinoceros", "5.0", "UI")).FullName;
            string rui = Path.Combine(ui, "SynolinToolbars.rui");
            File.Delete(rui);
            Load("CytaTro.dll");
            Assert.Contains("File not found: " + rui, RhinoApp.CommandHistoryWindowText);
            Assert.Equal(0, RhinoApp.ToolbarFiles.Count);

            RhinoApp.Exit();
            File.Copy(Path.Combine(Bin, "SynolinToolbars.rui"), rui);
            Load("CytaTro.dll");

            Assert.True(RhinoApp.ToolbarFiles.FindByPath(rui).GetGroup("SynolinExportToolbar").Visible);
        }
    }
}
