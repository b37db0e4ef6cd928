/*
 * Mirrors a native parameter block for quadric edge-collapse decimation and runs it on a Mesh.
 * LOD_Setup is marshaled field by field in declaration order, with each Boolean sent as one byte.
 * BuildLOD passes the mesh's native pointer, its MeshType and the setup by reference, then returns
 * the native int result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Weldatix.Open3D.MeshVCG
{
    /// <summary>
    /// Sequential layout makes the field order the binary contract with the native struct, so
    /// fields cannot be reordered or inserted freely.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LOD_Setup
    {
        public float PercentSize;
        public float TargetError;

        /// <summary>
        /// I1 sends the Boolean as one byte; by default P/Invoke would marshal a four-byte BOOL and
        /// shift every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public Boolean PreCleaningFlag;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean PostCleaningFlag;

        public int MaxDecimTime;

        public float BoundaryWeight;

        public float CosineThr;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean FastPreserveBoundary;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean NormalCheck;

        public float NormalThrRad;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean OptimalPlacement;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean PreserveTopology;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean PreserveBoundary;

        public float QuadricEpsilon;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean QualityCheck;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean QualityQuadric;

        public float QualityThr;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean QualityWeight;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean SafeHeapUpdate;

        public float ScaleFactor;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean ScaleIndependent;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean UseArea;

        [MarshalAs(UnmanagedType.I1)]
        public Boolean UseVertexWeight;

        /// <summary>
        /// A new struct is all zeros, so call this before overriding single fields.
        /// PostCleaningFlag is not set here and keeps its prior value, which is false on a fresh
        /// struct.
        /// </summary>
        public void SetDefaultParams()
        {
            PercentSize = 1f;
            // float.MaxValue disables the error limit, so decimation is driven by PercentSize.
            TargetError = float.MaxValue;
            PreCleaningFlag = true;
            MaxDecimTime = 99999;
            BoundaryWeight = 0.5f;
            // cos(π/2) is about 6e-17 in double, so this threshold is effectively zero.
            CosineThr = (float)Math.Cos(Math.PI / 2);
            FastPreserveBoundary = false;
            NormalCheck = false;
            // π/2 as the closest float.
            NormalThrRad = 1.5707964f;
            OptimalPlacement = true;
            PreserveBoundary = false;
            PreserveTopology = false;
            QuadricEpsilon = (float)1e-11;
            QualityCheck = true;
            QualityQuadric = true;
            QualityThr = 0.3f;
            QualityWeight = false;
            SafeHeapUpdate = false;
            ScaleFactor = 1.0f;
            ScaleIndependent = true;
            UseArea = true;
            UseVertexWeight = false;
        }
    }

    public class MeshLODBuilder
    {
        [DllImport(Mesh.libName, CallingConvention = CallingConvention.Cdecl)]
        static extern int mesh_tri_edge_collapse_quadric(IntPtr meshP, int type, ref LOD_Setup setup);

        /// <summary>
        /// setup arrives by value and is then passed by ref, so any native writes to it do not
        /// reach the caller.
        /// </summary>
        public static int BuildLOD(Mesh mesh, LOD_Setup setup)
        {
            return mesh_tri_edge_collapse_quadric(mesh.NativeClassPtr, (int)mesh.type, ref setup);
        }

    }
}
