// Does the Rhino host's part for the RhinoCommon plug-ins (on the stand-in stubs/RhinoCommon): makes a
// document with meshes on two layers, loads each plug-in, runs each command by its name and the .o3d file
// export. The dialogs get the answers a user would give. Needs an X display (e.g. Xvfb).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;

class Program
{
    static void Main()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string dir = Path.Combine(Path.GetTempPath(), "RhinoHostExample");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        // An installed Synolin, and Synolin's toolbar file in Rhino's UI folder, as their setups leave them.
        string synolin = Directory.CreateDirectory(Path.Combine(dir, "Synolin")).FullName;
        File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");
        string ui = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "5.0", "UI");
        Directory.CreateDirectory(ui);
        File.Copy(Path.Combine(bin, "SynolinToolbars.rui"), Path.Combine(ui, "SynolinToolbars.rui"), true);

        RhinoDoc doc = RhinoDoc.Create(null);
        doc.Path = Path.Combine(dir, "house.3dm");
        doc.ModelUnitSystem = UnitSystem.Millimeters;
        Mesh wall = new Mesh();
        wall.Vertices.Add(0, 0, 0);
        wall.Vertices.Add(4000, 0, 0);
        wall.Vertices.Add(4000, 0, 2500);
        wall.Vertices.Add(0, 0, 2500);
        wall.Faces.AddFace(0, 1, 2, 3);
        wall.TextureCoordinates.Add(0, 0);
        wall.TextureCoordinates.Add(1, 0);
        wall.TextureCoordinates.Add(1, 1);
        wall.TextureCoordinates.Add(0, 1);
        doc.Objects.AddMesh(wall, new ObjectAttributes { LayerIndex = doc.Layers.Add("Walls", Color.Gray) });
        Mesh roof = new Mesh();
        roof.Vertices.Add(0, 0, 2500);
        roof.Vertices.Add(4000, 0, 2500);
        roof.Vertices.Add(2000, 0, 4000);
        roof.Faces.AddFace(0, 1, 2);
        doc.Objects.AddMesh(roof, new ObjectAttributes { LayerIndex = doc.Layers.Add("Roof", Color.Red) });

        foreach (string plugIn in new[] { "SynolinCommandPackPlugIn.dll", "O3dFileExportPlugIn.dll", "CytaTro.dll" })
        {
            Guid id;
            Console.WriteLine("Load " + plugIn + ": " + PlugIn.LoadPlugIn(Path.Combine(bin, plugIn), out id));
        }
        Console.WriteLine("Toolbar group SynolinExportToolbar visible: "
            + RhinoApp.ToolbarFiles.FindByPath(Path.Combine(ui, "SynolinToolbars.rui")).GetGroup("SynolinExportToolbar").Visible);

        // Nothing is selected, so each export asks "Select all?" (titled "Warn"): Yes.
        UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
        UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
        Run("SynolinSceneExport");
        UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
        Run("SynolinObjectExport");
        UserAnswers.Add("Synolin Settings", UserAnswers.Check(new Dictionary<string, bool> { { "checkBox1", true } }, "OK"));
        Run("SynolinSettings");
        UserAnswers.Add("Save As", UserAnswers.SaveAs(Path.Combine(dir, "house.o3d")));
        UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
        Run("SynolinO3dExport");

        foreach (RhinoObject obj in doc.Objects)
            doc.Objects.Select(obj.Id);
        Console.WriteLine("Export house-export.o3d: " + doc.Export(Path.Combine(dir, "house-export.o3d")));
        RhinoApp.Exit();

        foreach (string file in Directory.GetFiles(dir, "*.o3d", SearchOption.AllDirectories))
            Console.WriteLine("Written: " + file);
    }

    static void Run(string command)
    {
        RhinoApp.RunScript(command, true);
        Console.WriteLine(command + ": " + Command.LastCommandResult);
    }
}
