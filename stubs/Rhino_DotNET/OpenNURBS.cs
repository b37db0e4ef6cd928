// Stand-in for RMA.OpenNURBS of Rhino_DotNET (the Rhino 4 host's .NET API): meshes (vertices m_V, faces m_F,
// texture coordinates m_T, mapping coordinates m_TC, surface parameters m_S), meshing parameters, colours
// and materials, and the unit and mesh-type enums. The stand-in's objects are meshes, so nothing is
// tessellated and no mesh has a brep form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RMA.OpenNURBS
{
    public static class IOn
    {
        /// <summary>The values are openNURBS's (and those of RhinoCommon's UnitSystem).</summary>
        public enum unit_system
        {
            no_unit_system = 0,
            millimeters = 2,
            centimeters = 3,
            meters = 4,
            kilometers = 5,
            inches = 8,
            feet = 9,
            miles = 10,
            angstroms = 12,
            decimeters = 14,
            dekameters = 15,
            hectometers = 16,
            yards = 19
        }

        public enum mesh_type
        {
            render_mesh = 1,
            any_mesh = 4
        }
    }

    public class OnColor
    {
        readonly int r, g, b;

        public OnColor(int red, int green, int blue)
        {
            r = red;
            g = green;
            b = blue;
        }

        public int Red() { return r; }
        public int Green() { return g; }
        public int Blue() { return b; }
    }

    public interface IOnMaterial
    {
        OnColor m_ambient { get; }
        OnColor m_diffuse { get; }
    }

    /// <summary>openNURBS's default material: black ambient, grey diffuse.</summary>
    public class OnMaterial : IOnMaterial
    {
        public OnColor m_ambient { get; set; } = new OnColor(0, 0, 0);
        public OnColor m_diffuse { get; set; } = new OnColor(128, 128, 128);
    }

    public interface IOnMeshParameters
    {
    }

    public class OnMeshParameters : IOnMeshParameters
    {
        public double m_grid_angle = Math.PI / 9;
        public double m_grid_aspect_ratio = 6;
        public double m_min_edge_length = 0.0001;
        public double m_max_edge_length;
        public double m_tolerance;
        public int m_grid_min_count = 16;
        public bool m_bSimplePlanes;
        public bool m_bRefine = true;
        public bool m_bJaggedSeams;
        public bool m_bComputeCurvature;
        public bool m_bCustomSettings;
        public int m_face_type;
        public double m_grid_amplification = 1;
        public int m_grid_max_count;
        public double m_min_tolerance;
        public double m_refine_angle = Math.PI / 9;
        public double m_relative_tolerance;
        public int m_texture_range = 2;

        public OnMeshParameters()
        {
        }

        /// <summary>A copy of every value of src.</summary>
        public OnMeshParameters(IOnMeshParameters src)
        {
            foreach (FieldInfo f in typeof(OnMeshParameters).GetFields())
                f.SetValue(this, f.GetValue(src));
        }
    }

    public interface IOnGeometry
    {
        OnBrep BrepForm();
    }

    public class OnBrep
    {
        readonly IOnMesh[] meshes = new IOnMesh[0];

        /// <summary>The meshes of the brep's faces; returns their count.</summary>
        public int GetMesh(IOn.mesh_type mt, ref IOnMesh[] meshList)
        {
            meshList = meshes;
            return meshes.Length;
        }
    }

    public interface IOnMesh : IOnGeometry
    {
    }

    public class On3fPointArray
    {
        internal readonly List<float[]> points = new List<float[]>();

        public int Count() { return points.Count; }
        public float get_X(int i) { return points[i][0]; }
        public float get_Y(int i) { return points[i][1]; }
        public float get_Z(int i) { return points[i][2]; }
    }

    public class On2fPointArray
    {
        internal readonly List<float[]> points = new List<float[]>();

        public int Count() { return points.Count; }
        public float get_X(int i) { return points[i][0]; }
        public float get_Y(int i) { return points[i][1]; }
    }

    /// <summary>A triangle repeats its third index as the fourth.</summary>
    public class OnMeshFace
    {
        readonly int[] vi;

        public OnMeshFace(int a, int b, int c, int d)
        {
            vi = new[] { a, b, c, d };
        }

        public bool IsTriangle() { return vi[2] == vi[3]; }
        public bool IsQuad() { return vi[2] != vi[3]; }
        public int get_vi(int i) { return vi[i]; }
    }

    public class ArrayOnMeshFace : IEnumerable<OnMeshFace>
    {
        internal readonly List<OnMeshFace> faces = new List<OnMeshFace>();

        public IEnumerator<OnMeshFace> GetEnumerator() { return faces.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return faces.GetEnumerator(); }
    }

    public class ArrayOnTextureCoordinates
    {
        internal readonly List<On2fPointArray> mappings = new List<On2fPointArray>();

        public int Count() { return mappings.Count; }
    }

    public class OnMesh : IOnMesh
    {
        public readonly On3fPointArray m_V = new On3fPointArray();
        public readonly ArrayOnMeshFace m_F = new ArrayOnMeshFace();
        /// <summary>Texture coordinates, one per vertex (or none).</summary>
        public readonly On2fPointArray m_T = new On2fPointArray();
        /// <summary>Texture coordinates of other mappings (the stand-in keeps none).</summary>
        public readonly ArrayOnTextureCoordinates m_TC = new ArrayOnTextureCoordinates();
        /// <summary>Surface parameters (none: the stand-in's meshes come from no surface).</summary>
        public readonly On2fPointArray m_S = new On2fPointArray();

        public int TriangleCount() { return m_F.faces.FindAll(f => f.IsTriangle()).Count; }
        public int QuadCount() { return m_F.faces.FindAll(f => f.IsQuad()).Count; }
        public bool HasTextureCoordinates() { return m_T.Count() > 0 && m_T.Count() == m_V.Count(); }

        /// <summary>A mesh has no brep form in the stand-in.</summary>
        public OnBrep BrepForm() { return null; }
    }
}
