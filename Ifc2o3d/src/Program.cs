/*
 * Converts an IFC building model into an ObjectMesh and saves it to an output path, run as a
 * console program. Main reads an optional -d flag and two paths from the arguments, calls Convert,
 * and turns any exception into a logged message and exit code 1. Convert imports the IFC file into
 * an xBIM database beside the output and opens it. It then triangulates each product's body
 * shapes, except those that carry only openings or additions, and turns each shape mesh into an
 * ObjectLayer whose vertices are scaled by the model's metre factor. Layers are grouped by surface
 * style name, and the finished mesh is written through the StorageManager singleton.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xbim.IO;
using XbimGeometry;
using Xbim.XbimExtensions.Interfaces;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using XbimGeometry.Interfaces;
using Xbim.Ifc2x3;
using Xbim.Common.Geometry;

using Weldatix;
using Weldatix.Open3D.Storage;
using Xbim.ModelGeometry.Scene;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.PresentationAppearanceResource;
using Xbim.Ifc2x3.MeasureResource;

namespace Ifc2o3d
{
    class Program
    {
        private static void Convert(string ifcInputPath, string o3dOutuputPath)
        {
            ObjectMesh o3dObjectMesh = new ObjectMesh();

            // Stays 1 until the database is opened, then takes the model's OneMeter factor before
            // any vertex is scaled.
            double p_metersPerUnit = 1;

            // A missing input file is an error: Main logs it and returns 1.
            if (!File.Exists(ifcInputPath))
                throw new FileNotFoundException("Input file not found", ifcInputPath);
            if (File.Exists(ifcInputPath))
            {
                using (XbimModel xbimModel = new XbimModel())
                {

                    Console.WriteLine("Start reading file: {0}", ifcInputPath);

                    // The database goes next to the output with only the extension swapped, so
                    // out/house.o3d gives out/house.xBIM; CreateFrom writes it and Open below
                    // reopens it read-write.
                    string xBimOutputFile = Path.ChangeExtension(o3dOutuputPath, "xBIM");
                    xbimModel.CreateFrom(ifcInputPath, xBimOutputFile, delegate(int percentProgress, object userState)
                      {
                          Console.Write("\rReading File {0}", percentProgress);
                      }, false, false);

                    Console.WriteLine();
                    log.Debug("Converting file: " + ifcInputPath);
                    log.Debug("xBim file: " + xBimOutputFile);
                    log.Debug("output: " + o3dOutuputPath);

                    xbimModel.Open(xBimOutputFile, Xbim.XbimExtensions.XbimDBAccess.ReadWrite);
                    Console.WriteLine("File loaded");

                    p_metersPerUnit = xbimModel.ModelFactors.OneMeter;


                    // The context uses the model's "body" representations and yields triangle
                    // meshes without normals, which is all the layers store.
                    Xbim3DModelContext context = new Xbim3DModelContext(xbimModel, "model", "body");
                    context.CreateContext(XbimGeometry.Interfaces.XbimGeometryType.byTrianglesNoNormals,
                                          null, true);


                    // Surface styles are indexed by entity label so each shape's StyleLabel can be
                    // resolved to a style name with one lookup.
                    Dictionary<Int32, IfcSurfaceStyle> surfStylesDict = new Dictionary<Int32, IfcSurfaceStyle>();
                    foreach (IfcSurfaceStyle surfStyle in (xbimModel.Instances.OfType<IfcSurfaceStyle>()))
                    {
                        surfStylesDict.Add(surfStyle.EntityLabel, surfStyle);
                    }

                    //cache the default color
                    XbimColour currColour = XbimColour.Default;

                    //iterate over all geometry data in the default context

                    int geomCount = 0;
                    int prog = 0;
                    IEnumerable<IfcProduct> ifcObjects = xbimModel.Instances.OfType<IfcProduct>();
                    // The products are counted once up front; totalObj is used only as a divisor
                    // inside the loop, so a model with no products never divides by zero.
                    int totalObj = ifcObjects.Count();
                    Console.WriteLine(totalObj + " objects to convert");

                    int conversionDone = 0;
                    
                    foreach (IfcProduct ifcObject in ifcObjects)
                    {
                        // Shapes that carry only openings or additions are filtered out and never
                        // become layers.
                        IEnumerable<XbimShapeInstance> productShapes =
                          context.ShapeInstancesOf(ifcObject).
                              Where(p => p.RepresentationType != XbimGeometryRepresentationType.OpeningsAndAdditionsOnly);

                        foreach (var productShape in productShapes)
                        {
                            geomCount++;

                            XbimShapeGeometry shapegeom = context.ShapeGeometry(productShape.ShapeGeometryLabel);
                            IXbimMeshGeometry3D mesh = context.ShapeGeometryMeshOf(productShape);

                            ObjectLayer objectLayer = new ObjectLayer(mesh.PositionCount, mesh.TriangleIndexCount);
                            // Positions are flattened as x, y, z triples, so position k fills
                            // indices 3k to 3k+2. Dividing by OneMeter rescales from model units:
                            // for a millimetre model OneMeter is 1000, so X = 2500 becomes 2.5.
                            objectLayer.Vertices = new float[mesh.PositionCount * 3];
                            int i = 0;
                            foreach (var pos in mesh.Positions)
                            {
                                objectLayer.Vertices[i * 3] = (float)(pos.X / p_metersPerUnit);
                                objectLayer.Vertices[i * 3 + 1] = (float)(pos.Y / p_metersPerUnit);
                                objectLayer.Vertices[i * 3 + 2] = (float)(pos.Z / p_metersPerUnit);
                                i++;
                            }
                            objectLayer.Faces = mesh.TriangleIndices.ToArray();
                            objectLayer.Material = new MaterialStorage();

                            string tempMaterialName = "default";
                            string styleName = null;
                            // Layer and material are both named after the surface style; a shape
                            // with no matching style, or a style whose name is null or empty,
                            // falls back to "default".
                            if (surfStylesDict.ContainsKey(productShape.StyleLabel))
                            {
                                IfcLabel? styleLabel = surfStylesDict[productShape.StyleLabel].Name;
                                styleName = styleLabel.HasValue ? (string)styleLabel.Value : null;
                            }
                            if (!string.IsNullOrEmpty(styleName))
                            {
                                tempMaterialName = styleName;
                            }
                            objectLayer.Material.Name = tempMaterialName;
                            objectLayer.Name = tempMaterialName;

                            // Layers are merged by material name: when the lookup returns -1 the
                            // new layer is appended, otherwise it is added into the existing layer
                            // at that index.
                            int layerIndex = o3dObjectMesh.Layers.IndexOf(tempMaterialName);
                            if (layerIndex == -1)
                            {
                                o3dObjectMesh.Layers.Add(objectLayer);
                            }
                            else
                            {
                                o3dObjectMesh.Layers[layerIndex].Add(objectLayer);
                            }
                        }
                        ++conversionDone;
                        // The integer percentage is printed only when it rises: with 200 products,
                        // the third gives 300/200 = 1 and prints 1, and the fourth gives 2.
                        if (conversionDone * 100 / totalObj > prog)
                        {
                            prog = (conversionDone * 100 / totalObj);
                            Console.Write("\rConversion done {0}", prog);
                        }
                    }
                }
            }

            // Save failures are logged here and rethrown, so Main also prints them and returns 1.
            try
            {
                StorageManager.Singleton.Save(o3dObjectMesh, o3dOutuputPath);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// sw and debug are set only when Main sees the -d flag; sw writes debug.txt and is closed
        /// after a successful conversion.
        /// </summary>
        static StreamWriter sw = null;
        static bool debug = false;
        static ILog log = LogManager.GetLogger("Inf2o3d");
        /// <summary>
        /// Expects an optional -d followed by the IFC input path and the output path; too few
        /// arguments throw inside the try and end with exit code 1, while success returns 0.
        /// </summary>
        static int Main(string[] args)
        {
            // Logging is set up before the try so the catch can always write to the log.
            Weldatix.Basic.InitLog4net("ifc2o3d.log", true);

            try
            {
                int opt = 0;
                if (args[0] == "-d")
                {
                    debug = true;
                    ++opt;
                }
                string ifcInputPath = args[opt++];
                string lcInputPath = args[opt++];

                // In debug mode debug.txt is recreated and the input path from the arguments is
                // replaced by a fixed path, while the output path is kept.
                if (debug)
                {
                    if (File.Exists("debug.txt")) File.Delete("debug.txt");
                    sw = new StreamWriter("debug.txt");
                    ifcInputPath = @"z:\scene prove\dae\Untitled.ifc";
                }

                Convert(ifcInputPath, lcInputPath);

                if (sw != null)
                    sw.Close();

                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine();
                Console.WriteLine("ERROR: " + e.Message);
                log.Error(e.ToString());
                return 1;
            }
        }
    }
}
