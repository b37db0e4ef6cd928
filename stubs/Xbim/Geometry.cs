// Stand-in for the xBIM toolkit: the geometry context. It triangulates the explicit faceted geometry of
// each product (IfcFacetedBrep of IfcPolyLoop faces), places it in world coordinates through the chain
// of IfcLocalPlacement / IfcAxis2Placement3D, and finds each item's IfcSurfaceStyle through IfcStyledItem.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.IO;
using Xbim.Ifc2x3.Kernel;
using Xbim.XbimExtensions;
using XbimGeometry.Interfaces;

namespace Xbim.Common.Geometry
{
    public struct XbimPoint3D
    {
        public double X, Y, Z;
        public XbimPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public class XbimColour
    {
        public static readonly XbimColour Default = new XbimColour();
    }

    public enum XbimGeometryRepresentationType
    {
        OpeningsAndAdditionsIncluded,
        OpeningsAndAdditionsOnly
    }

    public class XbimShapeGeometry
    {
        public int ShapeLabel;
        internal XbimGeometry.XbimMeshGeometry3D Mesh;
    }

    public class XbimShapeInstance
    {
        public XbimGeometryRepresentationType RepresentationType;
        public int ShapeGeometryLabel;
        public int StyleLabel;
    }
}

namespace XbimGeometry.Interfaces
{
    public enum XbimGeometryType
    {
        byTrianglesNoNormals
    }

    public interface IXbimMeshGeometry3D
    {
        int PositionCount { get; }
        int TriangleIndexCount { get; }
        IEnumerable<XbimPoint3D> Positions { get; }
        IList<int> TriangleIndices { get; }
    }
}

namespace XbimGeometry
{
    public class XbimMeshGeometry3D : IXbimMeshGeometry3D
    {
        internal readonly List<XbimPoint3D> PositionList = new List<XbimPoint3D>();
        internal readonly List<int> Indices = new List<int>();

        public int PositionCount { get { return PositionList.Count; } }
        public int TriangleIndexCount { get { return Indices.Count; } }
        public IEnumerable<XbimPoint3D> Positions { get { return PositionList; } }
        public IList<int> TriangleIndices { get { return Indices; } }
    }
}

namespace Xbim.ModelGeometry.Scene
{
    public class Xbim3DModelContext
    {
        private readonly XbimModel model;
        private readonly string contextIdentifier;
        private readonly Dictionary<int, List<XbimShapeInstance>> instances = new Dictionary<int, List<XbimShapeInstance>>();
        private readonly Dictionary<int, XbimShapeGeometry> geometries = new Dictionary<int, XbimShapeGeometry>();

        public Xbim3DModelContext(XbimModel model, string contextType, string requiredContextIdentifier)
        {
            this.model = model;
            contextIdentifier = requiredContextIdentifier;
        }

        private StepFile File { get { return model.File; } }

        public void CreateContext(XbimGeometryType geomStorageType, ReportProgressDelegate progDelegate, bool adjustWcs)
        {
            Dictionary<int, int> styleOfItem = new Dictionary<int, int>();
            foreach (StepEntity styled in File.Entities.Values.Where(e => e.Type == "IFCSTYLEDITEM" && e.Args[0] != null))
                foreach (int style in SurfaceStyles(styled.Args[1]))
                    styleOfItem[((StepRef)styled.Args[0]).Label] = style;

            foreach (IfcProduct product in model.Instances.OfType<IfcProduct>())
            {
                List<XbimShapeInstance> shapes = new List<XbimShapeInstance>();
                instances[product.EntityLabel] = shapes;
                StepEntity shape = File.Get(product.Entity.Args[6]);
                if (shape == null)
                    continue;
                double[] placement = Placement(File.Get(product.Entity.Args[5]));
                XbimGeometryRepresentationType type = product.Entity.Type == "IFCOPENINGELEMENT"
                    ? XbimGeometryRepresentationType.OpeningsAndAdditionsOnly
                    : XbimGeometryRepresentationType.OpeningsAndAdditionsIncluded;
                foreach (StepEntity representation in Entities(shape.Args[2]))
                {
                    string identifier = representation.Args[1] as string;
                    if (identifier != null && !string.Equals(identifier, contextIdentifier, StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (StepEntity item in Entities(representation.Args[3]).Where(i => i.Type == "IFCFACETEDBREP"))
                    {
                        XbimShapeGeometry geometry = new XbimShapeGeometry { ShapeLabel = item.Label, Mesh = Triangulate(item, placement) };
                        geometries[item.Label] = geometry;
                        int style;
                        styleOfItem.TryGetValue(item.Label, out style);
                        shapes.Add(new XbimShapeInstance { RepresentationType = type, ShapeGeometryLabel = item.Label, StyleLabel = style });
                    }
                }
            }
            if (progDelegate != null)
                progDelegate(100, null);
        }

        public IEnumerable<XbimShapeInstance> ShapeInstancesOf(IfcProduct product)
        {
            List<XbimShapeInstance> shapes;
            return instances.TryGetValue(product.EntityLabel, out shapes) ? shapes : new List<XbimShapeInstance>();
        }

        public XbimShapeGeometry ShapeGeometry(int shapeGeometryLabel)
        {
            return geometries[shapeGeometryLabel];
        }

        public IXbimMeshGeometry3D ShapeGeometryMeshOf(XbimShapeInstance shapeInstance)
        {
            return geometries[shapeInstance.ShapeGeometryLabel].Mesh;
        }

        private IEnumerable<StepEntity> Entities(object list)
        {
            return ((List<object>)list ?? new List<object>()).Select(File.Get).Where(e => e != null);
        }

        // Styles of an IfcStyledItem: IfcSurfaceStyle directly (IFC4) or inside an IfcPresentationStyleAssignment.
        private IEnumerable<int> SurfaceStyles(object styles)
        {
            foreach (StepEntity style in Entities(styles))
            {
                if (style.Type == "IFCSURFACESTYLE")
                    yield return style.Label;
                else if (style.Type == "IFCPRESENTATIONSTYLEASSIGNMENT")
                    foreach (int inner in SurfaceStyles(style.Args[0]))
                        yield return inner;
            }
        }

        private double[] Point(object reference)
        {
            StepEntity point = File.Get(reference);
            List<object> coordinates = (List<object>)point.Args[0];
            return new double[] { (double)coordinates[0], (double)coordinates[1], coordinates.Count > 2 ? (double)coordinates[2] : 0 };
        }

        private static double[] Normalize(double[] v)
        {
            double length = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return new double[] { v[0] / length, v[1] / length, v[2] / length };
        }

        private static double[] Cross(double[] a, double[] b)
        {
            return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        // A placement as the 3x4 matrix { X axis, Y axis, Z axis, origin } in world coordinates.
        private double[] Placement(StepEntity placement)
        {
            double[] local = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            if (placement == null || placement.Type != "IFCLOCALPLACEMENT")
                return local;
            StepEntity axes = File.Get(placement.Args[1]);
            if (axes != null && axes.Type == "IFCAXIS2PLACEMENT3D")
            {
                double[] z = axes.Args[1] != null ? Normalize(Direction(axes.Args[1])) : new double[] { 0, 0, 1 };
                double[] x = axes.Args[2] != null ? Direction(axes.Args[2]) : new double[] { 1, 0, 0 };
                double dot = x[0] * z[0] + x[1] * z[1] + x[2] * z[2];
                x = Normalize(new double[] { x[0] - dot * z[0], x[1] - dot * z[1], x[2] - dot * z[2] });
                double[] y = Cross(z, x);
                double[] origin = Point(axes.Args[0]);
                local = new double[] { x[0], x[1], x[2], y[0], y[1], y[2], z[0], z[1], z[2], origin[0], origin[1], origin[2] };
            }
            double[] parent = Placement(File.Get(placement.Args[0]));
            double[] world = new double[12];
            for (int row = 0; row < 4; row++)
            {
                double[] p = Apply(parent, local[row * 3], local[row * 3 + 1], local[row * 3 + 2], row == 3);
                Array.Copy(p, 0, world, row * 3, 3);
            }
            return world;
        }

        private double[] Direction(object reference)
        {
            List<object> ratios = (List<object>)File.Get(reference).Args[0];
            return new double[] { (double)ratios[0], (double)ratios[1], ratios.Count > 2 ? (double)ratios[2] : 0 };
        }

        private static double[] Apply(double[] m, double x, double y, double z, bool translate)
        {
            double t = translate ? 1 : 0;
            return new double[] {
                m[0] * x + m[3] * y + m[6] * z + m[9] * t,
                m[1] * x + m[4] * y + m[7] * z + m[10] * t,
                m[2] * x + m[5] * y + m[8] * z + m[11] * t };
        }

        // Each face's outer loop becomes a fan of triangles; the reversed ones (Orientation .F.) are flipped.
        private XbimGeometry.XbimMeshGeometry3D Triangulate(StepEntity brep, double[] placement)
        {
            XbimGeometry.XbimMeshGeometry3D mesh = new XbimGeometry.XbimMeshGeometry3D();
            Dictionary<int, int> indexOfPoint = new Dictionary<int, int>();
            StepEntity shell = File.Get(brep.Args[0]);
            foreach (StepEntity face in Entities(shell.Args[0]))
            {
                List<StepEntity> bounds = Entities(face.Args[0]).ToList();
                StepEntity bound = bounds.FirstOrDefault(b => b.Type == "IFCFACEOUTERBOUND") ?? bounds.FirstOrDefault();
                if (bound == null)
                    continue;
                StepEntity loop = File.Get(bound.Args[0]);
                if (loop == null || loop.Type != "IFCPOLYLOOP")
                    continue;
                List<int> corners = new List<int>();
                foreach (StepRef point in ((List<object>)loop.Args[0]).Cast<StepRef>())
                {
                    int index;
                    if (!indexOfPoint.TryGetValue(point.Label, out index))
                    {
                        double[] p = Point(point);
                        double[] w = Apply(placement, p[0], p[1], p[2], true);
                        index = mesh.PositionList.Count;
                        mesh.PositionList.Add(new XbimPoint3D(w[0], w[1], w[2]));
                        indexOfPoint[point.Label] = index;
                    }
                    corners.Add(index);
                }
                StepEnum orientation = bound.Args.Count > 1 ? bound.Args[1] as StepEnum : null;
                if (orientation != null && orientation.Value == "F")
                    corners.Reverse();
                for (int i = 1; i + 1 < corners.Count; i++)
                    mesh.Indices.AddRange(new int[] { corners[0], corners[i], corners[i + 1] });
            }
            return mesh;
        }
    }
}
