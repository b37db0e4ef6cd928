/*
 * Wraps native point routines: SimplifyPoints thins a flat xyz array, and BuildMesh turns points
 * into a mesh in two calls, first getting a handle and counts, then filling arrays sized from
 * those counts.
 */
using System;
using System.Runtime.InteropServices;

namespace Weldatix.Open3D.MeshVCG
{
    public class PointSampler
    {
        [DllImport("Weldatix.Open3D.MeshVCG.unmanaged.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr point_toMesh([MarshalAs(UnmanagedType.LPArray)] float[] samples_points, int nb_samp, ref int nb_vertices, ref int nb_tris);

        [DllImport("Weldatix.Open3D.MeshVCG.unmanaged.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr point_load(IntPtr meshPtr, [MarshalAs(UnmanagedType.LPArray)] float[] vertexList, [MarshalAs(UnmanagedType.LPArray)] float[] normalList, int vertexList_length, [MarshalAs(UnmanagedType.LPArray)] int[] triList, int triList_length);

        [DllImport("Weldatix.Open3D.MeshVCG.unmanaged.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void point_reduce([MarshalAs(UnmanagedType.LPArray)] float[] vertexList, ref int num_points);
        //Allows to remove points that are too close within a Poisson.

        public void SimplifyPoints(ref float[] in_point)
        {
            // Each point is three floats, so 9 floats give 3 points; a trailing partial point is
            // dropped by integer division.
            int in_len = in_point.Length / 3;
            point_reduce(in_point, ref in_len);
            // Trims the array to in_len*3 floats using the count written back by point_reduce,
            // e.g. 2 kept points leave 6 floats.
            Array.Resize(ref in_point, in_len * 3);
        }

        public void BuildMesh(float[] in_points, out float[] vertexList, out float[] normalList, out int[] triList)
        {
            vertexList = null;
            normalList = null;
            triList = null;
            int num_vertex = 0;
            int num_tris = 0;

            IntPtr mesh_ptr = point_toMesh(in_points, in_points.Length / 3, ref num_vertex, ref num_tris);

            // Sizes the buffers from the counts returned by point_toMesh: three floats per vertex
            // and three ints per triangle.
            vertexList = new float[num_vertex * 3];
            normalList = new float[num_vertex * 3];
            triList = new int[num_tris * 3];
            point_load(mesh_ptr, vertexList, normalList, num_vertex, triList, num_tris);
        }
    }
}
