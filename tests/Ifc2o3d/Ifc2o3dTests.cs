using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Weldatix.Open3D.Storage;
using Xunit;

namespace Weldatix.Tests.Ifc2o3d
{
    public class Ifc2o3dTests
    {
        // Two products in millimetres: a square slab styled "Concrete" at the origin and a triangle styled
        // "Glass" placed 2 m along X inside the slab's placement.
        const string TwoProducts = @"ISO-10303-21;
HEADER;
FILE_SCHEMA(('IFC2X3'));
ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#2=IFCCARTESIANPOINT((0.,0.,0.));
#3=IFCAXIS2PLACEMENT3D(#2,$,$);
#4=IFCLOCALPLACEMENT($,#3);
#5=IFCCARTESIANPOINT((2000.,0.,0.));
#6=IFCAXIS2PLACEMENT3D(#5,$,$);
#7=IFCLOCALPLACEMENT(#4,#6);
#10=IFCCARTESIANPOINT((0.,0.,0.));
#11=IFCCARTESIANPOINT((1000.,0.,0.));
#12=IFCCARTESIANPOINT((1000.,1000.,0.));
#13=IFCCARTESIANPOINT((0.,1000.,0.));
#20=IFCPOLYLOOP((#10,#11,#12,#13));
#21=IFCFACEOUTERBOUND(#20,.T.);
#22=IFCFACE((#21));
#23=IFCCLOSEDSHELL((#22));
#24=IFCFACETEDBREP(#23);
#25=IFCSHAPEREPRESENTATION($,'Body','Brep',(#24));
#26=IFCPRODUCTDEFINITIONSHAPE($,$,(#25));
#27=IFCSLAB('0slab',$,'Slab',$,$,#4,#26,$,$);
#30=IFCPOLYLOOP((#10,#11,#13));
#31=IFCFACEOUTERBOUND(#30,.T.);
#32=IFCFACE((#31));
#33=IFCCLOSEDSHELL((#32));
#34=IFCFACETEDBREP(#33);
#35=IFCSHAPEREPRESENTATION($,'Body','Brep',(#34));
#36=IFCPRODUCTDEFINITIONSHAPE($,$,(#35));
#37=IFCWINDOW('0win',$,'Window',$,$,#7,#36,$,$,$);
#40=IFCSURFACESTYLE('Concrete',.BOTH.,());
#41=IFCPRESENTATIONSTYLEASSIGNMENT((#40));
#42=IFCSTYLEDITEM(#24,(#41),$);
#43=IFCSURFACESTYLE('Glass',.BOTH.,());
#44=IFCSTYLEDITEM(#34,(#43),$);
ENDSEC;
END-ISO-10303-21;
";

        static readonly string Converter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ifc2o3d", "Ifc2o3d.exe");

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ifc2o3d-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static int Run(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Converter + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static void CheckTwoProducts(ObjectMesh mesh)
        {
            Assert.Equal(new[] { "Concrete", "Glass" }, mesh.Layers.Cast<ObjectLayer>().Select(l => l.Name).OrderBy(n => n));
            ObjectLayer glass = mesh.Layers[mesh.Layers.IndexOf("Glass")];
            Assert.Equal(3, glass.Vertices.Length / 3);
            Assert.Equal(3f, glass.Vertices.Where((v, i) => i % 3 == 0).Max(), 3);
            ObjectLayer concrete = mesh.Layers[mesh.Layers.IndexOf("Concrete")];
            Assert.Equal(6, concrete.Faces.Length);
            Assert.Equal(1f, concrete.Vertices.Max(), 3);
        }

        [Fact]
        public void ConvertsOneLayerPerStyleInMetres()
        {
            string dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "two.ifc"), TwoProducts);
            Assert.Equal(0, Run(Path.Combine(dir, "two.ifc"), Path.Combine(dir, "two.o3d")));
            CheckTwoProducts(StorageManager.Singleton.Open(Path.Combine(dir, "two.o3d"), new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0));
        }

        [Fact]
        public void MissingInputGivesExitCodeOneAndALogLine()
        {
            string dir = TempDir();
            string log = Path.Combine(Path.GetDirectoryName(Converter), "ifc2o3d.log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            Assert.Equal(1, Run(Path.Combine(dir, "missing.ifc"), Path.Combine(dir, "out.o3d")));
            Assert.Contains("missing.ifc", File.ReadAllText(log).Substring((int)before));
            Assert.False(File.Exists(Path.Combine(dir, "out.o3d")));
        }

        [Fact]
        public void StorageManagerOpensIfcThroughTheConverter()
        {
            string dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "model.ifc"), TwoProducts);
            CheckTwoProducts(StorageManager.Singleton.Open(Path.Combine(dir, "model.ifc"), new ReadOptions(LoadOptionsAssemblyMode.Layers_Pure), 0));
        }
    }
}
