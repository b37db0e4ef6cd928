// Does the Rhino host's part for the Rhino 4 (RMA) plug-ins and the hybrids, on the stand-ins stubs/Rhino_DotNET
// and stubs/RhinoCommon: makes a document with meshes on two layers with their materials, loads SynolinMenu and
// ExportModel (Rhino_DotNET's loader) and SynolinForRhino and ExportModel's bridge (RhinoCommon's loader), clicks
// each item of the Synolin menu, runs SynolinForRhino's commands by name and the .o3d export of both APIs. The
// dialogs get the answers a user would give. Needs an X display (e.g. Xvfb).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RMA.OpenNURBS;
using RMA.Rhino;
using RMA.UI;

class Program
{
    static void Main()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string dir = Path.Combine(Path.GetTempPath(), "Rhino4HostExample");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        // An installed Synolin, as its setup leaves it.
        string synolin = Directory.CreateDirectory(Path.Combine(dir, "Synolin")).FullName;
        File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");

        RhinoDoc doc = RhinoDoc.Create(null);
        doc.Path = Path.Combine(dir, "house.3dm");
        doc.ModelUnitSystem = Rhino.UnitSystem.Centimeters;
        MRhinoDoc rmaDoc = MRhinoDoc.WrapNativePointer(Rhino.Runtime.Interop.NativeRhinoDocPointer(doc), false, false);
        Mesh wall = new Mesh();
        wall.Vertices.Add(0, 0, 0);
        wall.Vertices.Add(400, 0, 0);
        wall.Vertices.Add(400, 0, 250);
        wall.Vertices.Add(0, 0, 250);
        wall.Faces.AddFace(0, 1, 2, 3);
        AddOnLayer(doc, rmaDoc, wall, "Walls", new OnColor(200, 200, 200));
        Mesh roof = new Mesh();
        roof.Vertices.Add(0, 0, 250);
        roof.Vertices.Add(400, 0, 250);
        roof.Vertices.Add(200, 0, 400);
        roof.Faces.AddFace(0, 1, 2);
        AddOnLayer(doc, rmaDoc, roof, "Roof", new OnColor(180, 40, 30));

        Console.WriteLine("Load SynolinMenu.dll: " + MRhinoPlugIn.LoadPlugIn(Path.Combine(bin, "SynolinMenu.dll")));
        Console.WriteLine("Load ExportModel.dll (Rhino_DotNET): " + MRhinoPlugIn.LoadPlugIn(Path.Combine(bin, "ExportModel.dll")));
        foreach (string plugIn in new[] { "ExportModel.dll", "SynolinForRhino.dll" })
        {
            Guid id;
            Console.WriteLine("Load " + plugIn + " (RhinoCommon): " + PlugIn.LoadPlugIn(Path.Combine(bin, plugIn), out id));
        }

        // The Synolin menu. Nothing is selected, so the first export asks "Select all?" (titled "Warn"): Yes,
        // which leaves every object selected. The Synolin folder is asked for while the profile (the RhinoCommon
        // plug-in's settings) holds none; Settings asks again.
        UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
        UserAnswers.Add("Warn", UserAnswers.Press("Yes"));
        Click("SYNOLIN Scene");
        Click("SYNOLIN Object");
        UserAnswers.Add("Save As", UserAnswers.SaveAs(Path.Combine(dir, "house-menu.o3d")));
        Click("Export o3d");
        UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
        Click("Settings");
        UserAnswers.Add("", UserAnswers.Press("OK"));
        Click("Help");
        Console.WriteLine("Dialogs met: " + string.Join(", ", UserAnswers.Shown.ConvertAll(t => "\"" + t + "\"")));

        // SynolinForRhino's commands (RhinoCommon) on the same document.
        UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
        Run("SynolinSceneExport");
        Run("SynolinObjectExport");
        UserAnswers.Add("Save As", UserAnswers.SaveAs(Path.Combine(dir, "house-rhinocommon.o3d")));
        Run("SynolinO3dExport");
        UserAnswers.Add("Browse For Folder", UserAnswers.PickFolder(synolin));
        Run("SynolinSettings");

        Console.WriteLine("Export house-rma.o3d (Rhino_DotNET): " + rmaDoc.Export(Path.Combine(dir, "house-rma.o3d")));
        Console.WriteLine("Export house-bridge.o3d (RhinoCommon): " + doc.Export(Path.Combine(dir, "house-bridge.o3d")));
        RhUtil.RhinoApp().Exit();

        foreach (string file in Directory.GetFiles(dir, "*.o3d", SearchOption.AllDirectories))
            Console.WriteLine("Written: " + file);
    }

    static void AddOnLayer(RhinoDoc doc, MRhinoDoc rmaDoc, Mesh mesh, string layer, OnColor diffuse)
    {
        int index = doc.Layers.Add(layer, Color.White);
        ((MRhinoMaterial)rmaDoc.m_layer_table[index].LayerMaterial()).m_diffuse = diffuse;
        doc.Objects.AddMesh(mesh, new ObjectAttributes { LayerIndex = index });
    }

    static void Click(string item)
    {
        foreach (MRhinoPlugInMenu menu in RhUtil.RhinoApp().Menus)
            foreach (MenuItem i in menu.Menu.MenuItems)
                if (i.Text == item)
                {
                    i.PerformClick();
                    Console.WriteLine(menu.Menu.Text + " > " + item + (item == "Help" ? "" : ": " + RhUtil.RhinoApp().LastCommandResult));
                }
    }

    static void Run(string command)
    {
        Rhino.RhinoApp.RunScript(command, true);
        Console.WriteLine(command + ": " + Rhino.Commands.Command.LastCommandResult);
    }
}
