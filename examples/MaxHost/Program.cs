// Does 3ds Max's part for the Synolin exporter plug-in (013 src/Plugin/MAX) on the stand-in stubs/Autodesk.Max:
// makes a scene of two meshes with standard materials, loads the plug-in (AssemblyMain, its actions into the
// action table) and runs the actions "Synolin Export Scene" and "Synolin Export Object" (Roof selected).
// The user's settings (Synolin folder, one layer per node) are the ini file the "Synolin UI" panel saves, under
// a user folder of the example's own. Files land in /tmp/MaxHostExample, or the folder given.
using System;
using System.IO;
using Autodesk.Max;
using Autodesk.Max.Wrappers;
using UiViewModels;
using Weldatix.Plugin.MAX.Core;

class Program
{
    static int Main(string[] args)
    {
        string dir = Path.GetFullPath(args.Length > 0 ? args[0] : "/tmp/MaxHostExample");
        string synolin = Path.Combine(dir, "Synolin");
        Directory.CreateDirectory(Path.Combine(synolin, "tmp"));
        File.WriteAllText(Path.Combine(synolin, "Synolin.exe"), "");

        // The user folder as on Windows: settings go two folders up from AppData/Roaming (one up before Windows Vista).
        string user = Path.Combine(dir, "user");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(user, "AppData", "Roaming"));
        string ini = Path.Combine(Environment.OSVersion.Version.Major >= 6 ? user : Path.Combine(user, "AppData"), "Autodesk");
        Directory.CreateDirectory(ini);
        File.WriteAllLines(Path.Combine(ini, "Synolin_3dsmax.ini"), new[] { synolin, "LayerByNode=1", "UV=0" });

        Global max = (Global)GlobalInterface.Instance;
        max.MasterScale = 0.01;  // system unit: centimetres
        max.Core.CurFileName = Path.Combine(dir, "House.max");
        Node walls = max.Core.Root.AddChild(new Node("Walls"));
        walls.ObjectRef = new TriObject(Box(400, 300, 250));
        walls.Mtl = new StdMat("Brick") { Diffuse = new Point3(0.7f, 0.3f, 0.2f) };
        Node roof = max.Core.Root.AddChild(new Node("Roof"));
        roof.TM = Matrix3.Translation(0, 0, 250);
        roof.ObjectRef = new TriObject(Pyramid(400, 300, 150));
        roof.Mtl = new StdMat("Tiles") { Diffuse = new Point3(0.5f, 0.1f, 0.1f) };
        roof.Selected = true;

        AssemblyFunctions.AssemblyMain();
        ActionManagerUtils.AddActions(typeof(AssemblyFunctions).Assembly);
        foreach (string action in new[] { "Synolin Export Scene", "Synolin Export Object" })
        {
            Console.WriteLine("== " + action);
            ActionManagerUtils.FindAction(action).Execute();
        }
        foreach (string file in Directory.GetFiles(synolin, "*.o3d", SearchOption.AllDirectories))
            Console.WriteLine(file + ": " + new FileInfo(file).Length + " bytes");
        return 0;
    }

    static Mesh Box(float x, float y, float z)
    {
        Mesh m = new Mesh();
        for (int i = 0; i < 8; i++)
            m.Verts.Add(new Point3((i & 1) * x, (i >> 1 & 1) * y, (i >> 2) * z));
        uint[] quads = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
        for (int i = 0; i < quads.Length; i += 4)
        {
            m.Faces.Add(new Face(quads[i], quads[i + 1], quads[i + 2]));
            m.Faces.Add(new Face(quads[i], quads[i + 2], quads[i + 3]));
        }
        return m;
    }

    static Mesh Pyramid(float x, float y, float z)
    {
        Mesh m = new Mesh();
        m.Verts.Add(new Point3(0, 0, 0)); m.Verts.Add(new Point3(x, 0, 0));
        m.Verts.Add(new Point3(x, y, 0)); m.Verts.Add(new Point3(0, y, 0));
        m.Verts.Add(new Point3(x / 2, y / 2, z));
        uint[] tris = { 0, 2, 1, 0, 3, 2, 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 };
        for (int i = 0; i < tris.Length; i += 3)
            m.Faces.Add(new Face(tris[i], tris[i + 1], tris[i + 2]));
        return m;
    }
}
