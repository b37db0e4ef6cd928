/*
 * Exports Rhino geometry to an Open3D file. WriteToFile first picks a factor from the model unit
 * to metres, asking the user through FormGetScale for units without a fixed factor. It then loads
 * meshing settings from a config file, meshes the selected objects (or all of them, if the user
 * agrees), and passes the meshes to ObjectFactory before saving through StorageManager. Meshing
 * settings are written back only after meshing succeeds. WriteLog appends diagnostic lines to a
 * file when its Path is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.DocObjects.Tables;
using System.Linq;

namespace Weldatix.SynolinForRhino.RhinoToO3dExporter
{
    public static class WriteLog
    {
        /// <summary>
        /// Logging is off while this is null. Each Write opens the file in append mode, adds a
        /// timestamped line and closes it, so no handle stays open between calls.
        /// </summary>
        public static string Path;
        public static void Write(string message)
        {
            if (Path == null)
                return;
            StreamWriter strgWriter = new StreamWriter(Path, true);
            strgWriter.WriteLine(DateTime.Now.ToString() + " " + message);
            strgWriter.Close();
        }
    }
    public class WriteFile
    {
        /// <summary>
        /// Settings are kept in AppData under VelmeTro\o3dRhinoExport\meshParams.txt. If the
        /// folders cannot be created, configPath is null. File.Exists(null) is false, so nothing is
        /// loaded, and the save attempt throws inside its catch.
        /// </summary>
        public bool WriteToFile(string path, RhinoDoc doc, bool exportUV, bool invertNormalsForMirroredObjects)
        {
           
            string configPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            try
            {
                WriteLog.Write("kuku");
                configPath = Path.Combine(configPath, "VelmeTro");
                if (!Directory.Exists(configPath))
                    Directory.CreateDirectory(configPath);
                configPath = Path.Combine(configPath, "o3dRhinoExport");
                if (!Directory.Exists(configPath))
                    Directory.CreateDirectory(configPath);
                configPath = Path.Combine(configPath, "meshParams.txt");
            }
            catch(Exception e)
            {
                configPath = null;
                WriteLog.Write(e.ToString());
            }


            return WriteToFile(path, doc, configPath, exportUV, invertNormalsForMirroredObjects);
        }
        /// <summary>
        /// Returns false and writes nothing unless meshing succeeds. Each unit case gives metres
        /// per model unit, e.g. Inches sets 0.0254, so 10 inches become 0.254.
        /// </summary>
        public bool WriteToFile(string path, RhinoDoc doc,  string configPath, bool exportUV, bool invertNormalsForMirroredObjects)
        {
            ObjectFactory objFact = new ObjectFactory();
            objFact.ExportUV = exportUV;
            UnitSystem unit = doc.ModelUnitSystem;
            WriteLog.Write(unit.ToString());
           
            switch (unit)
            {
                case UnitSystem.Centimeters:
                    objFact.Scale = 0.01f;
                    break;
                case UnitSystem.Decimeters:
                    objFact.Scale = 0.1f;
                    break;
                case UnitSystem.Dekameters:
                    objFact.Scale = 10;
                    break;
                case UnitSystem.Feet:
                    objFact.Scale = 0.3048f;
                    break;
                case UnitSystem.Hectometers:
                    objFact.Scale = 100;
                    break;
                case UnitSystem.Inches:
                    objFact.Scale = 0.0254f;
                    break;
                case UnitSystem.Kilometers:
                    objFact.Scale = 1000;
                    break;
                case UnitSystem.Meters:
                    objFact.Scale = 1;
                    break;
                case UnitSystem.Miles:
                    objFact.Scale = 1609.344f;
                    break;
                case UnitSystem.Millimeters:
                    objFact.Scale = 0.001f;
                    break;
                case UnitSystem.Yards:
                    objFact.Scale = 0.9144f;
                    break;
                // Any other unit asks the user, and the factor is read from the dialog's scale
                // field after it closes, which starts at 1.
                default:
                    FormGetScale formGetScale = new FormGetScale();
                    formGetScale.Unit = unit;
                    formGetScale.ShowDialog();
                    objFact.Scale = formGetScale.scale;
                    break;
            }


            MeshingParameters meshParam = new MeshingParameters();
            int ui_style = 0;
            // The defaults from a new MeshingParameters and a ui_style of 0 stay in effect when no
            // config file exists or reading it fails.
            LoadParametrs(meshParam, ref ui_style, configPath);
            


            // Only selected objects are exported; with none selected, the user is offered every
            // object in the document.
            IEnumerable<RhinoObject> oEnum = doc.Objects.GetSelectedObjects(false, false);
            if (!oEnum.GetEnumerator().MoveNext())
            {

                if (System.Windows.Forms.MessageBox.Show("No object selected. Select all?", "Warn", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    oEnum = doc.Objects.GetObjectList(ObjectType.AnyObject);
                }


            }
            else
            {
                oEnum.GetEnumerator().Reset();
            }

            List<RhinoObject> objects = oEnum.ToList();
            List<RhinoObject> objectsRecursie = new List<RhinoObject>();
            // With this flag set, instance references are flattened by RecursieAdd into their leaf
            // sub-objects, which are meshed in place of the references.
            if (invertNormalsForMirroredObjects)
            {
                foreach (var x in objects)
                {
                    RecursieAdd(x, ref objectsRecursie);
                }
                
            }

            Result result;
          

            Mesh[] meshes;
            ObjectAttributes[] attributes;
            if (invertNormalsForMirroredObjects)
                result = RhinoObject.MeshObjects(objectsRecursie, ref meshParam, ref ui_style, Transform.Identity, out meshes, out attributes);
            else
                result = RhinoObject.MeshObjects(objects, ref meshParam, ref ui_style, Transform.Identity, out meshes, out attributes);
            // The settings from a successful meshing run are saved before export, so the next
            // export starts from them.
            if (result == Result.Success)
            {
                SaveParametrs(meshParam, ui_style, configPath);

                Open3D.Storage.ObjectMesh mesh=objFact.CreateMeshFromDoc(doc, meshes, attributes);
                Rhino.RhinoApp.WriteLine("Saving file...");
                Open3D.Storage.StorageManager.Singleton.Save(mesh, path);
                Rhino.RhinoApp.WriteLine("Done");
                return true;

            }else
                return false;

            
            
        }
        /// <summary>
        /// Besides printing the instance tree, this sets the user string synolinIsMirrored to "7" on
        /// every sub-object and commits it to the document.
        /// </summary>
        public void Dump(RhinoObject obj, int level = 0)
        {

            // Each nesting level adds one tab of indentation.
            RhinoApp.WriteLine(new String('\t', level) + obj.GetType().Name + " " + obj.Id.ToString());

            if (obj is InstanceObject)
            {
                RhinoObject[] subObjs = (obj as InstanceObject).GetSubObjects();
                foreach (var x in subObjs)
                {
                    RhinoApp.WriteLine(new String('\t', level) + x.Attributes.GetUserString("synolinIsMirrored"));
                    x.Attributes.SetUserString("synolinIsMirrored", "7");
                    x.CommitChanges();
                    Dump(x, level + 1);
                    
                }
            }



        }

        /// <summary>
        /// Depth-first: an instance object is replaced by its sub-objects, recursively, and only
        /// non-instance objects are appended. A block holding a block that holds a curve
        /// contributes just the curve.
        /// </summary>
        public void RecursieAdd(RhinoObject obj,  ref List<RhinoObject> objects)
        {
            if (obj is InstanceObject)
            {
                RhinoObject[] subObjs = (obj as InstanceObject).GetSubObjects();
                foreach (var x in subObjs)
                {
                    RecursieAdd(x, ref objects);
                }
            }
            else
            {
                objects.Add(obj);
            }
        }
        /// <summary>
        /// An instance counts as mirrored when its transform's determinant is negative, as with a
        /// scale of -1 on one axis. Non-instance objects give false.
        /// </summary>
        public bool IsMirrored(RhinoObject obj)
        {
            if(obj is InstanceObject)
            {
                return (obj as InstanceObject).InstanceXform.Determinant < 0;
                
            }
            return false;
        }
        /// <summary>
        /// Writes one value per line in the fixed order LoadParametrs reads back by position: a
        /// format line, ui_style, then the meshing fields, with GridMinCount at two positions.
        /// Values use current-culture ToString, matching the culture-dependent Parse used when
        /// loading.
        /// </summary>
        public void SaveParametrs(MeshingParameters m, int ui_style, string configPath)
        {
            try
            {
                using (System.IO.StreamWriter writer = new StreamWriter(configPath,false))
                {
                    //write format version
                    String format = "1";
                    writer.WriteLine(format);
                    
                    writer.WriteLine(ui_style.ToString());
                    writer.WriteLine(m.GridAngle.ToString());
                    writer.WriteLine(m.GridAspectRatio.ToString());
                    writer.WriteLine(m.MinimumEdgeLength.ToString());
                    writer.WriteLine(m.MaximumEdgeLength.ToString());
                    writer.WriteLine(m.Tolerance.ToString());
                    writer.WriteLine(m.GridMinCount.ToString());
                    writer.WriteLine(m.SimplePlanes.ToString());
                    writer.WriteLine(m.RefineGrid.ToString());
                    writer.WriteLine(m.RefineAngle.ToString());
                    writer.WriteLine(m.JaggedSeams.ToString());
                    writer.WriteLine(m.ComputeCurvature.ToString());
                    writer.WriteLine(m.ClosedObjectPostProcess.ToString());
                    writer.WriteLine(m.GridAmplification.ToString());
                    writer.WriteLine(m.GridMinCount.ToString());
                    writer.WriteLine(m.GridMaxCount.ToString());
                    writer.WriteLine(m.MinimumTolerance.ToString());
                    writer.WriteLine(m.RelativeTolerance.ToString());
                    writer.WriteLine(m.TextureRange.ToString());


                }


            }
            catch(Exception e)
            {
                WriteLog.Write(e.ToString());
            }

        }
        /// <summary>
        /// Reads lines in the order SaveParametrs writes them. A missing file leaves m and ui_style
        /// untouched. If a line fails to parse, fields assigned before it keep their new values,
        /// and the error is only logged.
        /// </summary>
        public void LoadParametrs(MeshingParameters m, ref int ui_style, string configPath)
        {
            if (!File.Exists(configPath))
                return;

            try
            {
                // The false argument turns off encoding detection from byte-order marks.
                using (System.IO.StreamReader reader = new StreamReader(configPath, false))
                {
                    int iFormat = int.Parse(reader.ReadLine());
                    ui_style = int.Parse(reader.ReadLine());
                    m.GridAngle = double.Parse(reader.ReadLine());
                    m.GridAspectRatio = double.Parse(reader.ReadLine());
                    m.MinimumEdgeLength = double.Parse(reader.ReadLine());
                    m.MaximumEdgeLength = double.Parse(reader.ReadLine());
                    m.Tolerance = double.Parse(reader.ReadLine());
                    m.GridMinCount = int.Parse(reader.ReadLine());
                    m.SimplePlanes = bool.Parse(reader.ReadLine());
                    m.RefineGrid = bool.Parse(reader.ReadLine());
                    m.RefineAngle = double.Parse(reader.ReadLine());
                    m.JaggedSeams = bool.Parse(reader.ReadLine());
                    m.ComputeCurvature = bool.Parse(reader.ReadLine());
                    m.ClosedObjectPostProcess = bool.Parse(reader.ReadLine());
                    m.GridAmplification = double.Parse(reader.ReadLine());
                    m.GridMinCount = int.Parse(reader.ReadLine());
                    m.GridMaxCount = int.Parse(reader.ReadLine());
                    m.MinimumTolerance = double.Parse(reader.ReadLine());
                    m.RelativeTolerance = double.Parse(reader.ReadLine());
                    m.TextureRange = (MeshingParameterTextureRange)Enum.Parse(typeof(MeshingParameterTextureRange), reader.ReadLine());


                }


            }
            catch (Exception e)
            {
                WriteLog.Write(e.ToString());
            }



        }


    }
}
