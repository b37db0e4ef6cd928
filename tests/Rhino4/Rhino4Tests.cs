using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI;
using RMA.OpenNURBS;
using RMA.Rhino;
using RMA.UI;
using SynolinMenu;
using Weldatix.Open3D.Storage;
using SynolinForRhinoPlugIn = SynolinForRhino.SynolinExportCommandsPackPlugIn;
using Xunit;

namespace Weldatix.Tests.Rhino4
{
    // The Rhino 4 (RMA) plug-ins and the hybrids on stubs/Rhino_DotNET over stubs/RhinoCommon: one host per
    // process, so these join the Rhino tests' collection (run alone). Needs a display (DISPLAY, e.g. Xvfb).
    [Collection("Rhino")]
    public class Rhino4Tests
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(Rhino4Tests).Assembly.Location);
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wx-rhino4-tests", Guid.NewGuid().ToString("N"))).FullName;
        readonly string synolin;
        readonly RhinoDoc doc;
        readonly MRhinoDoc rmaDoc;
        readonly Guid roof;

        // A new session with an empty profile and an installed Synolin; a centimetre document with a 4 x 2.5 m
        // wall quad on "Walls" (grey) and a roof triangle on "Roof" (diffuse 255, 0, 0).
        public Rhino4Tests()
        {
            RhUtil.RhinoApp().Exit();
            UserAnswers.Clear();
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "4.0", "profile.xml"));
            synolin = Directory.CreateDirectory(Path.Combine(dir, "Synolin")).FullName;
            File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");
            SynolinMenuPlugIn.SynolinPath = synolin;
            doc = RhinoDoc.Create(null);
            doc.Path = Path.Combine(dir, "house.3dm");
            doc.ModelUnitSystem = UnitSystem.Centimeters;
            rmaDoc = MRhinoDoc.WrapNativePointer(Interop.NativeRhinoDocPointer(doc), false, false);
            AddMesh("Walls", new OnColor(128, 128, 128), 0, 0, 0, 400, 0, 0, 400, 0, 250, 0, 0, 250);
            roof = AddMesh("Roof", new OnColor(255, 0, 0), 0, 0, 250, 400, 0, 250, 200, 0, 400);
        }

        Guid AddMesh(string layer, OnColor diffuse, params float[] xyz)
        {
            Mesh m = new Mesh();
            for (int i = 0; i < xyz.Length; i += 3)
                m.Vertices.Add(xyz[i], xyz[i + 1], xyz[i + 2]);
            if (xyz.Length == 12)
                m.Faces.AddFace(0, 1, 2, 3);
            else
                m.Faces.AddFace(0, 1, 2);
            int index = doc.Layers.Add(layer, Color.White);
            ((MRhinoMaterial)rmaDoc.m_layer_table[index].LayerMaterial()).m_diffuse = diffuse;
            return doc.Objects.AddMesh(m, new ObjectAttributes { LayerIndex = index });
        }

        static void Load(string plugIn)
        {
            Assert.True(MRhinoPlugIn.LoadPlugIn(Path.Combine(Bin, plugIn)));
        }

        static void LoadRhinoCommon(string plugIn)
        {
            Guid id;
            Assert.Equal(LoadPlugInResult.Success, PlugIn.LoadPlugIn(Path.Combine(Bin, plugIn), out id));
        }

        static IRhinoCommand.result Click(string item)
        {
            MenuItem menu = RhUtil.RhinoApp().Menus.Single().Menu;
            menu.MenuItems.Cast<MenuItem>().Single(i => i.Text == item).PerformClick();
            return RhUtil.RhinoApp().LastCommandResult;
        }

        void SelectAll()
        {
            foreach (RhinoObject obj in doc.Objects)
                doc.Objects.Select(obj.Id);
        }

        // One layer per Rhino layer, named by it, with its material colours, in metres.
        static void AssertHouse(string path, params string[] layers)
        {
            ObjectMesh mesh = StorageManager.Singleton.Open(path, new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0);
            ObjectLayer[] read = mesh.Layers.Cast<ObjectLayer>().ToArray();
            Assert.Equal(layers, read.Select(l => l.Name));
            foreach (ObjectLayer l in read)
            {
                Assert.Equal(4f, l.Vertices.Max());
                RGBColor c = l.Material.DiffuseColor;
                Assert.Equal(l.Name == "Roof" ? new[] { 1f, 0f, 0f } : new[] { 128 / 255f, 128 / 255f, 128 / 255f }, new[] { c.red, c.green, c.blue });
            }
        }

        [Theory]
        [InlineData("SYNOLIN Scene", "Geometry")]
        [InlineData("SYNOLIN Object", "Object")]
        public void SynolinMenuItemsExportIntoAutoImport(string item, string folder)
        {
            Load("SynolinMenu.dll");
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));

            Assert.Equal(IRhinoCommand.result.success, Click(item));
            AssertHouse(Path.Combine(synolin, "AutoImport", "Rhino", folder, "1", "house.o3d"), "Walls", "Roof");
            Assert.Equal(new[] { "Warn" }, UserAnswers.Shown);
        }

        [Fact]
        public void AutoImportCommandsKeepTheirFileMap()
        {
            Load("SynolinMenu.dll");
            SelectAll();
            string geometry = Path.Combine(synolin, "AutoImport", "Rhino", "Geometry");
            Func<string, string> export = name =>
            {
                doc.Path = Path.Combine(dir, name);
                Assert.True(RhUtil.RhinoApp().RunScript("-SynolinSceneExport"));
                Assert.Equal(IRhinoCommand.result.success, RhUtil.RhinoApp().LastCommandResult);
                return string.Join(",", Directory.GetDirectories(geometry).Select(Path.GetFileName).OrderBy(d => d));
            };

            Assert.Equal("1", export("house.3dm"));
            Assert.Equal("1,2", export("garage.3dm"));
            Assert.Equal("1,2", export("house.3dm"));
            // A broken map is rebuilt from each folder's geometryInfo.txt.
            File.WriteAllText(Path.Combine(geometry, "fileMap.txt"), "broken");
            Assert.Equal("1,2", export("garage.3dm"));
            Assert.True(File.Exists(Path.Combine(geometry, "2", "garage.o3d")));
            Assert.Equal(4, File.ReadAllLines(Path.Combine(geometry, "fileMap.txt")).Length);
        }

        [Fact]
        public void ExportO3dMenuItemAsksForTheFileAndAScriptedRunReusesIt()
        {
            Load("SynolinMenu.dll");
            string path = Path.Combine(dir, "house.o3d");
            UserAnswers.Add("Save As", UserAnswers.SaveAs(path));
            UserAnswers.Add("Warn", UserAnswers.Press("Yes"));

            Assert.Equal(IRhinoCommand.result.success, Click("Export o3d"));
            AssertHouse(path, "Walls", "Roof");

            File.Delete(path);
            Assert.True(RhUtil.RhinoApp().RunScript("-SynolinO3dExport"));
            AssertHouse(path, "Walls", "Roof");
            Assert.Equal(new[] { "Save As", "Warn" }, UserAnswers.Shown);
        }

        [Fact]
        public void SynolinSettingsStoresTheFolderInTheProfile()
        {
            Load("SynolinMenu.dll");
            string other = Directory.CreateDirectory(Path.Combine(dir, "Synolin2")).FullName;
            File.WriteAllText(Path.Combine(other, "Synolin.exe"), "");
            UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(other));

            Assert.Equal(IRhinoCommand.result.success, Click("Settings"));
            RhUtil.RhinoApp().Exit();
            SynolinMenuPlugIn.SynolinPath = "";
            Load("SynolinMenu.dll");

            Assert.Equal(other, SynolinMenuPlugIn.SynolinPath);
        }

        // ExportModel's Rhino 4 file export and its RhinoCommon bridge write the same document.
        [Fact]
        public void FileExportOfBothApisWritesTheSelection()
        {
            Load("ExportModel.dll");
            LoadRhinoCommon("ExportModel.dll");
            SelectAll();

            Assert.True(rmaDoc.Export(Path.Combine(dir, "rma.o3d")));
            Assert.True(doc.Export(Path.Combine(dir, "bridge.o3d")));
            AssertHouse(Path.Combine(dir, "rma.o3d"), "Walls", "Roof");
            AssertHouse(Path.Combine(dir, "bridge.o3d"), "Walls", "Roof");
            Assert.Empty(UserAnswers.Shown);
        }

        [Fact]
        public void NothingSelectedAndSelectAllAnsweredNoWritesNothing()
        {
            Load("ExportModel.dll");
            UserAnswers.Add("Warn", UserAnswers.Press("No"));

            Assert.False(rmaDoc.Export(Path.Combine(dir, "house.o3d")));
            Assert.False(File.Exists(Path.Combine(dir, "house.o3d")));
            Assert.Equal(new[] { "Warn" }, UserAnswers.Shown);
        }

        [Fact]
        public void AnUnknownUnitSystemAsksForTheScale()
        {
            doc.ModelUnitSystem = UnitSystem.Angstroms;
            Load("ExportModel.dll");
            SelectAll();
            UserAnswers.Add("Get scale", UserAnswers.Type("textBox_scale", "0.5", "OK"));

            Assert.True(rmaDoc.Export(Path.Combine(dir, "house.o3d")));
            Assert.Equal(200f, StorageManager.Singleton.Open(Path.Combine(dir, "house.o3d"), new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0).Layers[0].Vertices.Max());
        }

        [Fact]
        public void TheScaleDialogKeepsTheTypedMeters()
        {
            doc.ModelUnitSystem = UnitSystem.Angstroms;
            Load("ExportModel.dll");
            SelectAll();
            string typed = null;
            UserAnswers.Add("Get scale", f =>
            {
                Control meters = f.Controls.Find("textBox_meters", true)[0];
                meters.Text = "7.";
                typed = meters.Text;
                UserAnswers.Press("OK")(f);
            });

            Assert.True(rmaDoc.Export(Path.Combine(dir, "house.o3d")));
            Assert.Equal("7.", typed);
        }

        // SynolinForRhino: RhinoCommon commands writing through 012 on the wrapped document.
        [Theory]
        [InlineData("SynolinSceneExport", "Geometry")]
        [InlineData("SynolinObjectExport", "Object")]
        public void SynolinForRhinoCommandsExportIntoAutoImport(string command, string folder)
        {
            LoadRhinoCommon("SynolinForRhino.dll");
            SynolinForRhinoPlugIn.Instance.SynolinPath = synolin;
            SelectAll();

            Assert.True(RhinoApp.RunScript(command, false));
            Assert.Equal(Result.Success, Command.LastCommandResult);
            AssertHouse(Path.Combine(synolin, "AutoImport", "Rhino", folder, "1", "house.o3d"), "Walls", "Roof");
        }

        [Fact]
        public void SynolinForRhinoRefusesAnUnsavedDocument()
        {
            LoadRhinoCommon("SynolinForRhino.dll");
            SynolinForRhinoPlugIn.Instance.SynolinPath = synolin;
            doc.Path = null;
            UserAnswers.Add("", UserAnswers.Press("OK"));

            Assert.True(RhinoApp.RunScript("SynolinSceneExport", false));
            Assert.Equal(Result.Failure, Command.LastCommandResult);
            Assert.False(Directory.Exists(Path.Combine(synolin, "AutoImport")));
        }

        [Fact]
        public void SynolinForRhinoO3dExportAsksForTheFile()
        {
            LoadRhinoCommon("SynolinForRhino.dll");
            doc.Objects.Select(roof);
            string path = Path.Combine(dir, "roof.o3d");
            UserAnswers.Add("Save As", UserAnswers.SaveAs(path));

            Assert.True(RhinoApp.RunScript("SynolinO3dExport", false));
            Assert.Equal(Result.Success, Command.LastCommandResult);
            AssertHouse(path, "Roof");
        }
    }
}
