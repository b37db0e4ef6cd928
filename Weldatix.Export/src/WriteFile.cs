/*
 * Exports Rhino objects as a mesh file. The two-argument WriteToFile builds a settings path under
 * the user's application data folder and passes it to the three-argument overload. That overload
 * picks a meters-per-unit factor from the document's unit system, asking the user through
 * FormGetScale for any unit it does not list. It then restores meshing parameters saved by an
 * earlier run, meshes the chosen objects, and on success saves the parameters back and writes the
 * mesh through StorageManager. loadParametrs and saveParametrs share a one-value-per-line text
 * format, so their field order must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RMA.Rhino;
using RMA.OpenNURBS;
using System.Windows.Forms;
using System.IO;
using Weldatix.Open3D.Storage;

namespace Weldatix.Export
{
    public class WriteFile
    {
        public bool WriteToFile(string path, MRhinoDoc doc)
        {
            string config = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            try
            {
                WriteLog.Write("kuku");
                config = System.IO.Path.Combine(config, "VelmeTro");
                if (!Directory.Exists(config))
                    Directory.CreateDirectory(config);
                config = System.IO.Path.Combine(config, "o3dRhinoExport");
                if (!Directory.Exists(config))
                    Directory.CreateDirectory(config);
                config = System.IO.Path.Combine(config, "meshParams.txt");
            }
            catch (Exception ex)
            {
                // A null path makes loadParametrs return at once because File.Exists is false.
                // saveParametrs then fails inside its try and only logs, so export still proceeds
                // with the document's own mesh settings.
                config = null;
                WriteLog.Write(ex.ToString());
            }
            
            
            return WriteToFile(path,doc,config);
            
        }

        public bool WriteToFile(string path, MRhinoDoc doc, string configPath)
        {
            
            ObjectFactory factory = new ObjectFactory();

            var unit = doc.UnitSystem();
            WriteLog.Write(unit.ToString());

            // Each case stores how many meters one document unit spans, for example 0.3048 for
            // feet and 1609.344 for miles.
            switch (unit)
            { 
                case IOn.unit_system.centimeters:
                    factory.Scale = 0.01f;
                    break;
                case IOn.unit_system.decimeters:
                    factory.Scale = 0.1f;
                    break;
                case IOn.unit_system.dekameters:
                    factory.Scale = 10f;
                    break;
                    case IOn.unit_system.feet:
                    factory.Scale = 0.3048f;
                    break;
                case IOn.unit_system.hectometers:
                    factory.Scale = 100f;
                    break;
                case IOn.unit_system.inches:
                    factory.Scale = 0.0254f;
                    break;
                case IOn.unit_system.kilometers:
                    factory.Scale = 1000f;
                    break;
                case IOn.unit_system.meters:
                    factory.Scale = 1;
                    break;
                case IOn.unit_system.miles:
                    factory.Scale = 1609.344f;
                    break;
                case IOn.unit_system.millimeters:
                    factory.Scale = 0.001f;
                    break;
                case IOn.unit_system.yards:
                    factory.Scale = 0.9144f;
                    break;
                // Any other unit opens the modal dialog. Its scale field is read whatever way the
                // dialog closes, so leaving it untouched yields the initial 1.
                default:
                    Export.FormGetScale form = new FormGetScale();
                    form.Unit = unit;
                    form.ShowDialog();
                    factory.Scale = form.scale;
                    break;
            }


            // Starts from the document's render mesh settings, which a readable config file then
            // overwrites. uiStyle stays 0 when no file is loaded or its first line fails to parse.
            OnMeshParameters parameters = new OnMeshParameters(doc.Properties().RenderMeshSettings());
            int uiStyle = 0;
            loadParametrs(parameters, ref uiStyle,configPath);

            // Walks undeleted active and reference objects, skipping lights and grips, and keeps
            // only those already selected.
            MRhinoObjectIterator it = new MRhinoObjectIterator(IRhinoObjectIterator.object_state.undeleted_objects,
                IRhinoObjectIterator.object_category.active_and_reference_objects);
            it.IncludeLights(false);
            it.IncludeGrips(false);
            List<IRhinoObject> list = new List<IRhinoObject>();

            MRhinoObject obj = it.First();
            while (obj != null)
            {
                if (obj.IsSelected() > 0)
                    list.Add(obj);
                obj = it.Next();
            }

            // With nothing selected and a Yes answer, the same iterator is restarted with First,
            // and every object on a visible layer is selected and added. Answering No leaves the
            // list empty, and the meshing call still runs with it.
            if (list.Count == 0)
                if (MessageBox.Show("No object selected. Select all?", "Warn", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    MRhinoObject rhObject;
                    for (var position = it.First(); (rhObject = position) != null; position = it.Next())
                        if (rhObject.ObjectLayer().IsVisible())
                        {
                            rhObject.Select();
                            list.Add(rhObject);
                        }
                }

            ArrayMRhinoObjectMesh meshList = new ArrayMRhinoObjectMesh();

            WriteLog.Write("before: " + parameters.m_max_edge_length);
            // parameters and uiStyle go by ref, and whatever values they hold after the call are
            // what saveParametrs persists for the next export.
            var result = RhUtil.RhinoMeshObjects(list.ToArray(), ref parameters, ref uiStyle, ref meshList);
            WriteLog.Write("after: " + parameters.m_max_edge_length);
            // Only a successful meshing result saves the settings and the mesh file. Any other
            // result returns false without writing either.
            if (result == IRhinoCommand.result.success)
            {
                saveParametrs(parameters, uiStyle,configPath);
                var outMesh = factory.createMeshFromDoc(doc, meshList);
                StorageManager.Singleton.Save(outMesh, path);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Overwrites the file with ui_style followed by 18 mesh fields, one ToString value per
        /// line. This order is the contract loadParametrs reads back. Any exception, such as one
        /// from a null path, is logged, not thrown.
        /// </summary>
        public void saveParametrs(OnMeshParameters m, int ui_style, string configPath)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(configPath, false))
                {
                    sw.WriteLine(ui_style);
                    sw.WriteLine(m.m_grid_angle.ToString());
                    sw.WriteLine(m.m_grid_aspect_ratio.ToString());
                    sw.WriteLine(m.m_min_edge_length.ToString());
                    sw.WriteLine(m.m_max_edge_length.ToString());
                    sw.WriteLine(m.m_tolerance.ToString());
                    sw.WriteLine(m.m_grid_min_count.ToString());
                    sw.WriteLine(m.m_bSimplePlanes.ToString());
                    sw.WriteLine(m.m_bRefine.ToString());
                    sw.WriteLine(m.m_bJaggedSeams.ToString());
                    sw.WriteLine(m.m_bComputeCurvature.ToString());
                    sw.WriteLine(m.m_bCustomSettings.ToString());
                    sw.WriteLine(m.m_face_type.ToString());
                    sw.WriteLine(m.m_grid_amplification.ToString());
                    sw.WriteLine(m.m_grid_max_count.ToString());
                    sw.WriteLine(m.m_min_tolerance.ToString());
                    sw.WriteLine(m.m_refine_angle.ToString());
                    sw.WriteLine(m.m_relative_tolerance.ToString());
                    sw.WriteLine(m.m_texture_range.ToString());
                }
            }
            catch (Exception ex)
            {
                WriteLog.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Reads lines in the order saveParametrs writes them. A missing file or null path leaves m
        /// and ui_style untouched. A short file or an unparsable line throws at that point, keeping
        /// fields already assigned and the rest unchanged, and the exception is only logged.
        /// </summary>
        public void loadParametrs(OnMeshParameters m, ref int ui_style, string configPath)
        {
            if (!File.Exists(configPath))
                return;  
            try
            {
                // The false argument turns off byte-order-mark encoding detection.
                using (StreamReader sr = new StreamReader(configPath, false))
                {
                    ui_style = int.Parse(sr.ReadLine());
                    m.m_grid_angle = double.Parse(sr.ReadLine());
                    m.m_grid_aspect_ratio = double.Parse(sr.ReadLine());
                    m.m_min_edge_length = double.Parse(sr.ReadLine());
                    m.m_max_edge_length = double.Parse(sr.ReadLine());
                    m.m_tolerance = double.Parse(sr.ReadLine());
                    m.m_grid_min_count = int.Parse(sr.ReadLine());
                    m.m_bSimplePlanes = bool.Parse(sr.ReadLine());
                    m.m_bRefine = bool.Parse(sr.ReadLine());
                    m.m_bJaggedSeams = bool.Parse(sr.ReadLine());
                    m.m_bComputeCurvature = bool.Parse(sr.ReadLine());
                    m.m_bCustomSettings = bool.Parse(sr.ReadLine());
                    m.m_face_type = int.Parse(sr.ReadLine());
                    m.m_grid_amplification = double.Parse(sr.ReadLine());
                    m.m_grid_max_count = int.Parse(sr.ReadLine());
                    m.m_min_tolerance = double.Parse(sr.ReadLine());
                    m.m_refine_angle = double.Parse(sr.ReadLine());
                    m.m_relative_tolerance = double.Parse(sr.ReadLine());
                    m.m_texture_range = int.Parse(sr.ReadLine());
                    WriteLog.Write("Readed" + m.m_max_edge_length);
                }
            }
            catch (Exception ex)
            {
                WriteLog.Write(ex.ToString());
            }
        }
    }
}
